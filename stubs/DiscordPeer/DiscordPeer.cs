// Stand-in for the Discord desktop client's local IPC endpoint (Rich Presence), the peer of the
// game's LansaFen.Discord.DiscordIPC. It listens where Discord listens: on Linux and macOS the Unix
// socket $XDG_RUNTIME_DIR (else $TMPDIR, $TMP, $TEMP, /tmp)/discord-ipc-N, on Windows the named
// pipe \\.\pipe\discord-ipc-N. It reads the IPC framing (int32 LE opcode, int32 LE length, UTF-8
// JSON), answers each handshake (op 0) at once with a DISPATCH READY frame (op 1) and records every
// frame it gets. It accepts any number of connections, one after another or together.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace StandIn.Discord
{
    /// <summary>One frame a client sent; Connection counts the accepted connections from 1.</summary>
    public sealed class DiscordFrame
    {
        public int Connection;
        public int Opcode;
        public string Json;
        public override string ToString() { return $"#{Connection} op={Opcode} {Json}"; }
    }

    public sealed class DiscordPeer : IDisposable
    {
        const string Ready = "{\"cmd\":\"DISPATCH\",\"evt\":\"READY\",\"data\":{\"v\":1,\"config\":{},\"user\":{\"id\":\"1\",\"username\":\"StandIn\",\"discriminator\":\"0\"}},\"nonce\":null}";
        readonly List<DiscordFrame> frames = new List<DiscordFrame>();
        readonly List<Stream> clients = new List<Stream>();
        readonly CancellationTokenSource stop = new CancellationTokenSource();
        Socket listener;
        int connections;

        /// <summary>The socket path (Linux, macOS) or pipe name (Windows) it listens on.</summary>
        public string Endpoint { get; }
        public event Action<DiscordFrame> FrameReceived;

        public DiscordPeer(int index = 0)
        {
            Endpoint = OperatingSystem.IsWindows() ? $"discord-ipc-{index}" : Path.Combine(RuntimeDir(), $"discord-ipc-{index}");
        }

        static string RuntimeDir()
        {
            foreach (var name in new[] { "XDG_RUNTIME_DIR", "TMPDIR", "TMP", "TEMP" })
            {
                string dir = Environment.GetEnvironmentVariable(name);
                if (!string.IsNullOrEmpty(dir)) return dir;
            }
            return "/tmp";
        }

        public DiscordFrame[] Frames { get { lock (frames) return frames.ToArray(); } }

        public DiscordPeer Start()
        {
            if (!OperatingSystem.IsWindows())
            {
                File.Delete(Endpoint);
                listener = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
                listener.Bind(new UnixDomainSocketEndPoint(Endpoint));
                listener.Listen(8);
            }
            Task.Run(AcceptLoop);
            return this;
        }

        async Task AcceptLoop()
        {
            while (!stop.IsCancellationRequested)
            {
                Stream client;
                try
                {
                    if (listener != null) client = new NetworkStream(await listener.AcceptAsync(stop.Token), true);
                    else
                    {
                        var pipe = new NamedPipeServerStream(Endpoint, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                        try { await pipe.WaitForConnectionAsync(stop.Token); } catch { pipe.Dispose(); throw; }
                        client = pipe;
                    }
                }
                catch (Exception) { return; } // stopped
                lock (clients) clients.Add(client);
                int id = Interlocked.Increment(ref connections);
                _ = Task.Run(() => Serve(client, id));
            }
        }

        async Task Serve(Stream client, int id)
        {
            var header = new byte[8];
            try
            {
                while (true)
                {
                    await client.ReadExactlyAsync(header, stop.Token);
                    var body = new byte[BinaryPrimitives.ReadInt32LittleEndian(header.AsSpan(4))];
                    await client.ReadExactlyAsync(body, stop.Token);
                    var frame = new DiscordFrame { Connection = id, Opcode = BinaryPrimitives.ReadInt32LittleEndian(header), Json = Encoding.UTF8.GetString(body) };
                    lock (frames) frames.Add(frame);
                    FrameReceived?.Invoke(frame);
                    if (frame.Opcode == 0) await Write(client, 1, Ready);
                }
            }
            catch (Exception) { } // the client closed, or the peer dropped it or stopped
            finally { Close(client); }
        }

        static async Task Write(Stream client, int opcode, string json)
        {
            var body = Encoding.UTF8.GetBytes(json);
            var packet = new byte[8 + body.Length];
            BinaryPrimitives.WriteInt32LittleEndian(packet, opcode);
            BinaryPrimitives.WriteInt32LittleEndian(packet.AsSpan(4), body.Length);
            body.CopyTo(packet, 8);
            await client.WriteAsync(packet);
            await client.FlushAsync();
        }

        void Close(Stream client)
        {
            lock (clients) clients.Remove(client);
            client.Dispose();
        }

        /// <summary>Closes every open connection, as Discord does when it restarts; it keeps listening.</summary>
        public void DropClients()
        {
            Stream[] open;
            lock (clients) open = clients.ToArray();
            foreach (var client in open) Close(client);
        }

        public void Dispose()
        {
            stop.Cancel();
            listener?.Dispose();
            DropClients();
            if (listener != null) File.Delete(Endpoint);
        }
    }
}
