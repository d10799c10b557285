// Stand-in for the Unity engine: UnityEngine.Networking. Real HTTP through HttpClient; the request's
// operation turns isDone when the answer has come, so a coroutine yielding it resumes on the next frame.
// result, responseCode, error and downloadHandler are filled as Unity fills them.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbPOST = "POST";

        static readonly HttpClient client = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

        readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>();
        /// <summary>
        /// Response headers are stored but this stub offers no GetResponseHeader or
        /// GetResponseHeaders, which Unity's UnityWebRequest provides for reading them.
        /// </summary>
        readonly Dictionary<string, string> responseHeaders = new Dictionary<string, string>();
        readonly CancellationTokenSource abort = new CancellationTokenSource();
        volatile bool done;
        bool sent;

        public string url { get; set; }
        public string method { get; set; }
        /// <summary>Seconds; 0 waits without limit.</summary>
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeUploadHandlerOnDispose { get; set; } = true;
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public Result result { get; private set; } = Result.InProgress;
        public bool isNetworkError { get { return result == Result.ConnectionError; } }
        public bool isHttpError { get { return result == Result.ProtocolError; } }
        public ulong downloadedBytes { get; private set; }

        public UnityWebRequest() : this(null, kHttpVerbGET) { }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(url, method)
        {
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var upload = new UploadHandlerRaw(formData.data) { contentType = formData.headers["Content-Type"] };
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), upload);
        }

        public void SetRequestHeader(string name, string value) { requestHeaders[name] = value; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (sent) throw new InvalidOperationException("UnityWebRequest has already been sent; cannot begin sending the request again");
            sent = true;
            var op = new UnityWebRequestAsyncOperation(this);
            Interlocked.Increment(ref inFlight);
            Task.Run(async () => { try { await Run(op); } finally { Interlocked.Decrement(ref inFlight); } });
            return op;
        }

        public void Abort() { if (!done) abort.Cancel(); }

        static int inFlight;
        /// <summary>Requests sent and not yet answered (the host waits for them when the player quits).</summary>
        public static int InFlight { get { return inFlight; } }

        async Task Run(UnityWebRequestAsyncOperation op)
        {
            bool timedOut = false;
            try
            {
                using (var msg = new HttpRequestMessage(new HttpMethod(method ?? kHttpVerbGET), url))
                using (var cts = CancellationTokenSource.CreateLinkedTokenSource(abort.Token))
                {
                    if (uploadHandler != null && uploadHandler.data != null)
                    {
                        msg.Content = new ByteArrayContent(uploadHandler.data);
                        if (!string.IsNullOrEmpty(uploadHandler.contentType)) msg.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType);
                    }
                    foreach (var h in requestHeaders)
                    {
                        if (msg.Headers.TryAddWithoutValidation(h.Key, h.Value)) continue;
                        if (msg.Content != null) { msg.Content.Headers.Remove(h.Key); msg.Content.Headers.TryAddWithoutValidation(h.Key, h.Value); }
                    }
                    if (timeout > 0) cts.CancelAfter(TimeSpan.FromSeconds(timeout));
                    try
                    {
                        using (var resp = await client.SendAsync(msg, cts.Token).ConfigureAwait(false))
                        {
                            responseCode = (long)resp.StatusCode;
                            foreach (var h in resp.Headers) responseHeaders[h.Key] = string.Join(", ", h.Value);
                            foreach (var h in resp.Content.Headers) responseHeaders[h.Key] = string.Join(", ", h.Value);
                            var body = await resp.Content.ReadAsByteArrayAsync(cts.Token).ConfigureAwait(false);
                            downloadedBytes = (ulong)body.Length;
                            if (responseCode >= 400)
                            {
                                result = Result.ProtocolError;
                                error = "HTTP/1.1 " + responseCode + " " + (resp.ReasonPhrase ?? resp.StatusCode.ToString());
                            }
                            if (downloadHandler != null)
                            {
                                string handlerError = downloadHandler.Receive(body, result == Result.InProgress);
                                if (handlerError != null && result == Result.InProgress) { result = Result.DataProcessingError; error = handlerError; }
                            }
                            if (result == Result.InProgress) result = Result.Success;
                        }
                    }
                    catch (OperationCanceledException) when (!abort.IsCancellationRequested) { timedOut = true; throw; }
                }
            }
            catch (Exception ex)
            {
                result = Result.ConnectionError;
                responseCode = 0;
                if (timedOut) error = "Request timeout";
                else if (abort.IsCancellationRequested) error = "Request aborted";
                else if (ex is HttpRequestException hre && hre.HttpRequestError == HttpRequestError.NameResolutionError) error = "Cannot resolve destination host";
                else if (ex is HttpRequestException || ex is System.IO.IOException) error = "Cannot connect to destination host";
                else error = ex.Message;
            }
            finally
            {
                done = true;
                if (downloadHandler != null) downloadHandler.isDone = true;
                op.Finish();
            }
        }

        public void Dispose()
        {
            Abort();
            if (disposeDownloadHandlerOnDispose) downloadHandler?.Dispose();
            if (disposeUploadHandlerOnDispose) uploadHandler?.Dispose();
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; private set; }
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { webRequest = request; }
        internal void Finish() { Complete(); }
    }

    public class DownloadHandler : IDisposable
    {
        /// <summary>
        /// The body can only be read as text in this stub; Unity's DownloadHandler also gives it as
        /// a data byte array.
        /// </summary>
        byte[] received;
        public bool isDone { get; internal set; }
        public string text { get { return received == null ? "" : Encoding.UTF8.GetString(received); } }
        public string error { get; protected set; }

        /// <summary>Takes the body; returns an error text when the data can't be processed.</summary>
        internal virtual string Receive(byte[] body, bool success) { received = body; return null; }
        public virtual void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        Texture2D tex;
        /// <summary>
        /// The readable flag is stored but never applied to the texture here, while Unity makes a
        /// texture requested as non-readable unreadable from script.
        /// </summary>
        readonly bool readable;
        public DownloadHandlerTexture() : this(true) { }
        public DownloadHandlerTexture(bool readable) { this.readable = readable; }
        public Texture2D texture { get { return tex; } }

        internal override string Receive(byte[] body, bool success)
        {
            base.Receive(body, success);
            if (!success) return null;
            bool png = body.Length > 8 && body[0] == 0x89 && body[1] == 0x50;
            bool jpg = body.Length > 2 && body[0] == 0xFF && body[1] == 0xD8;
            if (!png && !jpg) { error = "Failed to decode texture data"; return error; }
            // A JPEG keeps a blank placeholder texture: only PNG sizes are read here (nothing is drawn).
            tex = new Texture2D(2, 2);
            if (png) tex.LoadImage(body);
            return null;
        }

        public static Texture2D GetContent(UnityWebRequest www)
        {
            var h = www.downloadHandler as DownloadHandlerTexture;
            if (h == null) throw new InvalidOperationException("DownloadHandlerTexture.GetContent: the request has no texture download handler");
            return h.texture;
        }
    }

    public class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
        public virtual void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) { return GetTexture(uri, false); }
        public static UnityWebRequest GetTexture(string uri, bool nonReadable)
        {
            return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(!nonReadable), null);
        }
    }
}
