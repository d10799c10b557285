/*
 * Talks to a locally running Discord client over its IPC endpoint from one background thread.
 * Callers hand over activities through SetActivity or ClearActivity, which only store the latest
 * value under a lock. The worker connects over a named pipe on Windows or a Unix socket elsewhere,
 * sends the handshake, and then about once a second forwards any pending activity as a
 * SET_ACTIVITY frame. Any exception in the loop closes the stream and a later pass reconnects
 * after a backoff. Nothing is sent until Start runs, and Stop or Dispose ends the loop.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;

namespace LansaFen.Discord
{
    /// <summary>
    /// Core Discord Inter-Process Communication (IPC) client connecting directly to Discord's local pipes.
    /// </summary>
    public class DiscordIPC : IDisposable
    {
        /// <summary>
        /// Sent as client_id in the handshake, so a changed id only takes effect after
        /// reconnecting.
        /// </summary>
        private string _applicationId;
        private Stream _stream;
        private Thread _workerThread;
        /// <summary>
        /// Both flags are volatile because caller threads and the worker thread read and write
        /// them.
        /// </summary>
        private volatile bool _isRunning = false;
        private volatile bool _isConnected = false;
        /// <summary>
        /// Guards _pendingActivity and _hasPendingUpdate, which callers write and the worker
        /// consumes.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Only the latest activity is kept, so several calls between two worker passes send just
        /// the last one.
        /// </summary>
        private DiscordActivity _pendingActivity = null;
        private bool _hasPendingUpdate = false;
        /// <summary>
        /// Sent as pid in every SET_ACTIVITY frame, falling back to 1 when the process lookup
        /// throws.
        /// </summary>
        private int _processId;
        private bool _debugLogs;

        public bool IsConnected => _isConnected;

        public DiscordIPC(string applicationId, bool debugLogs = false)
        {
            _applicationId = applicationId;
            _debugLogs = debugLogs;
            try
            {
                _processId = System.Diagnostics.Process.GetCurrentProcess().Id;
            }
            catch
            {
                _processId = 1;
            }
        }

        public void Start()
        {
            if (_isRunning) return;
            _isRunning = true;
            _workerThread = new Thread(WorkerLoop)
            {
                Name = "LansaFen_DiscordIPC_Worker",
                IsBackground = true
            };
            _workerThread.Start();
        }

        /// <summary>
        /// Interrupt wakes the worker out of Thread.Sleep, whose ThreadInterruptedException ends
        /// the loop; Stop does not wait for the thread to finish.
        /// </summary>
        public void Stop()
        {
            _isRunning = false;
            _hasPendingUpdate = false;
            ClosePipe();
            if (_workerThread != null && _workerThread.IsAlive)
            {
                try { _workerThread.Interrupt(); } catch { }
            }
        }

        /// <summary>
        /// Closing the pipe clears _isConnected, so the worker's next pass reconnects and
        /// handshakes with the new id.
        /// </summary>
        public void UpdateApplicationId(string newAppId)
        {
            if (_applicationId != newAppId)
            {
                _applicationId = newAppId;
                ClosePipe();
            }
        }

        public void SetActivity(DiscordActivity activity)
        {
            lock (_lock)
            {
                _pendingActivity = activity;
                _hasPendingUpdate = true;
            }
        }

        public void ClearActivity()
        {
            lock (_lock)
            {
                _pendingActivity = null;
                _hasPendingUpdate = true;
            }
        }

        private void WorkerLoop()
        {
            while (_isRunning)
            {
                try
                {
                    // If not connected, attempt connection
                    if (!_isConnected)
                    {
                        if (TryConnect())
                        {
                            if (_debugLogs) Debug.Log("[Discord RPC] Conectado com sucesso ao Discord via IPC Pipe!");
                            SendHandshake();
                            // A new connection starts with no presence, so the latest activity is
                            // sent again (also the one whose send failed on the old connection).
                            lock (_lock) _hasPendingUpdate |= _pendingActivity != null;
                        }
                        else
                        {
                            Thread.Sleep(5000); // Retry every 5 seconds
                            continue;
                        }
                    }

                    // Check whether the pipe is still connected
                    ReadIncomingFrames();

                    // Process outgoing activity updates
                    DiscordActivity actToSend = null;
                    bool hasUpdate = false;
                    // The pending value is taken under the lock but sent outside it, so callers
                    // never wait on a pipe write.
                    lock (_lock)
                    {
                        if (_hasPendingUpdate)
                        {
                            actToSend = _pendingActivity;
                            _hasPendingUpdate = false;
                            hasUpdate = true;
                        }
                    }

                    if (hasUpdate && _isConnected)
                    {
                        SendActivityFrame(actToSend);
                    }

                    Thread.Sleep(1000); // Standard polling rate
                }
                catch (ThreadInterruptedException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    if (_debugLogs) Debug.LogWarning("[Discord RPC] Conexão resetada: " + ex.Message);
                    ClosePipe();
                    try { Thread.Sleep(4000); } // Reconnect backoff
                    catch (ThreadInterruptedException) { break; } // Stop during the backoff
                }
            }

            ClosePipe();
        }

        /// <summary>
        /// Tries endpoint indices 0 to 9 in order and keeps the first that accepts. Each Windows
        /// attempt waits at most 250 ms, so a full failed scan takes about 2.5 seconds before the
        /// caller sleeps. A failed attempt disposes its pipe or socket and moves on to the next
        /// index.
        /// </summary>
        private bool TryConnect()
        {
            ClosePipe();

            // Tenta Named Pipe oficial da Discord (Windows nativo)
            for (int i = 0; i < 10; i++)
            {
                try
                {
                    if (Environment.OSVersion.Platform == PlatformID.Unix)
                    {
                        // On Linux and macOS Discord listens on a Unix socket, not a named pipe.
                        var socket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
                        try { socket.Connect(new UnixDomainSocketEndPoint(GetUnixPipePath(i))); }
                        catch { socket.Dispose(); throw; }
                        _stream = new NetworkStream(socket, true);
                        _isConnected = true;
                        return true;
                    }
                    var pipe = new NamedPipeClientStream(".", $"discord-ipc-{i}", PipeDirection.InOut);
                    try { pipe.Connect(250); }
                    catch { pipe.Dispose(); throw; }
                    _stream = pipe;
                    _isConnected = true;
                    return true;
                }
                catch
                {
                    ClosePipe();
                }
            }

            return false;
        }

        /// <summary>
        /// Uses the first non-empty of XDG_RUNTIME_DIR, TMPDIR, TMP and TEMP, else /tmp; with
        /// XDG_RUNTIME_DIR = /run/user/1000 and index 0 the path is /run/user/1000/discord-ipc-0.
        /// </summary>
        private string GetUnixPipePath(int index)
        {
            string dir = Environment.GetEnvironmentVariable("XDG_RUNTIME_DIR");
            if (string.IsNullOrEmpty(dir)) dir = Environment.GetEnvironmentVariable("TMPDIR");
            if (string.IsNullOrEmpty(dir)) dir = Environment.GetEnvironmentVariable("TMP");
            if (string.IsNullOrEmpty(dir)) dir = Environment.GetEnvironmentVariable("TEMP");
            if (string.IsNullOrEmpty(dir)) dir = "/tmp";
            return Path.Combine(dir, $"discord-ipc-{index}");
        }

        /// <summary>
        /// Written as the first 32-bit little-endian field of every packet header; this class
        /// writes Handshake and Frame and compares replies against Frame.
        /// </summary>
        private enum Opcode
        {
            Handshake = 0,
            Frame = 1,
            Close = 2,
            Ping = 3,
            Pong = 4
        }

        /// <summary>
        /// Blocks until one reply packet arrives; a reply with another opcode is not treated as a
        /// failure, while a closed stream throws an IOException that the worker loop catches.
        /// </summary>
        private void SendHandshake()
        {
            string payload = "{\"v\":1,\"client_id\":\"" + _applicationId + "\"}";
            WritePacket(Opcode.Handshake, payload);

            var (opcode, msg) = ReadPacket();
            if (opcode == (int)Opcode.Frame)
            {
                if (_debugLogs) Debug.Log("[Discord RPC] Handshake validado: " + msg);
            }
        }

        /// <summary>
        /// A null activity is serialized as JSON null, which clears the presence, and each frame
        /// gets a fresh GUID nonce.
        /// </summary>
        private void SendActivityFrame(DiscordActivity activity)
        {
            string actJson = activity != null ? activity.ToJson() : "null";
            string nonce = Guid.NewGuid().ToString();

            string payload = $"{{\"cmd\":\"SET_ACTIVITY\",\"args\":{{\"pid\":{_processId},\"activity\":{actJson}}},\"nonce\":\"{nonce}\"}}";
            WritePacket(Opcode.Frame, payload);
        }

        /// <summary>
        /// Each packet is an 8-byte header of opcode and payload byte length, both little-endian
        /// int32, followed by the UTF-8 payload; a Frame with a 50-byte payload starts 01 00 00 00
        /// 32 00 00 00. Without a connection it returns without writing.
        /// </summary>
        private void WritePacket(Opcode opcode, string json)
        {
            if (_stream == null || !_isConnected) return;

            byte[] jsonBytes = Encoding.UTF8.GetBytes(json);
            byte[] header = new byte[8];
            int opcodeInt = (int)opcode;

            header[0] = (byte)(opcodeInt & 0xFF);
            header[1] = (byte)((opcodeInt >> 8) & 0xFF);
            header[2] = (byte)((opcodeInt >> 16) & 0xFF);
            header[3] = (byte)((opcodeInt >> 24) & 0xFF);

            int length = jsonBytes.Length;
            header[4] = (byte)(length & 0xFF);
            header[5] = (byte)((length >> 8) & 0xFF);
            header[6] = (byte)((length >> 16) & 0xFF);
            header[7] = (byte)((length >> 24) & 0xFF);

            _stream.Write(header, 0, 8);
            _stream.Write(jsonBytes, 0, jsonBytes.Length);
            _stream.Flush();
        }

        /// <summary>
        /// Reads loop because Read may return fewer bytes than asked, and a read of zero bytes
        /// means the host closed the stream. Returns (-1, null) when no stream exists and an empty
        /// string for a zero-length payload.
        /// </summary>
        private (int, string) ReadPacket()
        {
            if (_stream == null) return (-1, null);

            byte[] header = new byte[8];
            int bytesRead = 0;
            while (bytesRead < 8)
            {
                int r = _stream.Read(header, bytesRead, 8 - bytesRead);
                if (r <= 0) throw new IOException("Discord pipe fechado pelo host.");
                bytesRead += r;
            }

            int opcode = header[0] | (header[1] << 8) | (header[2] << 16) | (header[3] << 24);
            int length = header[4] | (header[5] << 8) | (header[6] << 16) | (header[7] << 24);

            if (length > 0)
            {
                byte[] data = new byte[length];
                int bytesRead2 = 0;
                while (bytesRead2 < length)
                {
                    int r = _stream.Read(data, bytesRead2, length - bytesRead2);
                    if (r <= 0) throw new IOException("Discord pipe fechado pelo host durante leitura.");
                    bytesRead2 += r;
                }
                string json = Encoding.UTF8.GetString(data);
                return (opcode, json);
            }

            return (opcode, string.Empty);
        }

        /// <summary>
        /// Reads nothing; it only checks named pipes and throws so the loop's catch resets the
        /// connection, while a dropped Unix socket is only noticed when a later stream operation
        /// throws.
        /// </summary>
        private void ReadIncomingFrames()
        {
            if (_stream is NamedPipeClientStream np && !np.IsConnected)
            {
                throw new IOException("Named pipe desconectado.");
            }
        }

        /// <summary>
        /// Called from both caller threads and the worker; errors from Dispose are swallowed, and
        /// clearing _isConnected makes WritePacket stop writing.
        /// </summary>
        private void ClosePipe()
        {
            _isConnected = false;
            if (_stream != null)
            {
                try { _stream.Dispose(); } catch { }
                _stream = null;
            }
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
