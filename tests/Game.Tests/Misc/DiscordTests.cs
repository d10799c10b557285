/*
 * Runs the game's Discord IPC client against a local peer that records every frame it receives.
 * The tests cover the handshake, the SET_ACTIVITY payload, clearing the activity, switching the
 * application id, recovery after the peer drops the connection, and stopping. Each test gets a
 * temporary folder set as XDG_RUNTIME_DIR before the peer starts, so client and peer look in the
 * same place; the previous value is restored on dispose. Tests poll the peer's recorded frames
 * through Await, because the client works on its own worker thread.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using LansaFen.Discord;
using Newtonsoft.Json.Linq;
using StandIn.Discord;
using Xunit;

namespace Game.Tests.Misc
{
    /// <summary>The game's Discord client against the stand-in Discord peer, in a socket folder of its own.</summary>
    public class DiscordTests : IDisposable
    {
        /// <summary>
        /// Eight characters of a fresh GUID give each test instance a separate folder.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "discord-" + Guid.NewGuid().ToString("N").Substring(0, 8));
        readonly string runtimeDir = Environment.GetEnvironmentVariable("XDG_RUNTIME_DIR");
        readonly DiscordPeer peer;
        readonly DiscordIPC ipc = new DiscordIPC("123456789012345678");

        public DiscordTests()
        {
            Directory.CreateDirectory(dir);
            // The variable is set before the peer starts and before the client is started, so both
            // read the same folder.
            Environment.SetEnvironmentVariable("XDG_RUNTIME_DIR", dir);
            peer = new DiscordPeer().Start();
        }

        public void Dispose()
        {
            ipc.Stop();
            peer.Dispose();
            Environment.SetEnvironmentVariable("XDG_RUNTIME_DIR", runtimeDir);
            Directory.Delete(dir, true);
        }

        /// <summary>Waits for the n-th frame (from 1) that matches.</summary>
        DiscordFrame Await(Func<DiscordFrame, bool> match, int n = 1, double seconds = 8)
        {
            // Await re-reads the peer's whole frame list every 20 ms, so n counts matches since
            // the peer started, not since the call. For example, Await(Activity, 2) returns the
            // second opcode-1 frame overall. On timeout the error message lists every frame
            // received.
            var end = DateTime.UtcNow.AddSeconds(seconds);
            for (DiscordFrame f; DateTime.UtcNow < end; Thread.Sleep(20))
                if ((f = peer.Frames.Where(match).Skip(n - 1).FirstOrDefault()) != null) return f;
            throw new Xunit.Sdk.XunitException("frame not received; got:\n" + string.Join("\n", peer.Frames.Select(f => f.ToString())));
        }

        /// <summary>
        /// The assertions read opcode 0 as a handshake and opcode 1 as a command such as
        /// SET_ACTIVITY.
        /// </summary>
        static bool Handshake(DiscordFrame f) { return f.Opcode == 0; }
        static bool Activity(DiscordFrame f) { return f.Opcode == 1; }
        static JToken ActivityOf(DiscordFrame f) { return JObject.Parse(f.Json)["args"]["activity"]; }

        bool WorkerEnds()
        {
            // The private worker thread is read by reflection, so this field name must match the
            // client's. A true result means the thread ended within two seconds.
            var worker = (Thread)typeof(DiscordIPC).GetField("_workerThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ipc);
            return worker.Join(2000);
        }

        [Fact]
        public void HandshakeActivityClearNewApplicationIdAndStop()
        {
            ipc.Start();
            var hello = JObject.Parse(Await(Handshake).Json);
            Assert.Equal(1, (int)hello["v"]);
            Assert.Equal("123456789012345678", (string)hello["client_id"]);

            ipc.SetActivity(new DiscordActivity { Details = "Favela \"B\"", State = "In match", StartTimestamp = 1700000000, LargeImageKey = "logo", LargeImageText = "LansaFen", PartyCurrent = 2, PartyMax = 4 });
            var set = JObject.Parse(Await(Activity).Json);
            Assert.Equal("SET_ACTIVITY", (string)set["cmd"]);
            // Each SET_ACTIVITY carries this process's id and a GUID nonce.
            Assert.Equal(Environment.ProcessId, (int)set["args"]["pid"]);
            Assert.True(Guid.TryParse((string)set["nonce"], out _));
            var act = set["args"]["activity"];
            Assert.Equal("Favela \"B\"", (string)act["details"]);
            Assert.Equal("In match", (string)act["state"]);
            Assert.Equal(1700000000L, (long)act["timestamps"]["start"]);
            Assert.Equal("logo", (string)act["assets"]["large_image"]);
            Assert.Equal("LansaFen", (string)act["assets"]["large_text"]);
            // The activity sets no party id, yet one is sent. The party size goes out as a
            // two-item array, current then max.
            Assert.Equal("LansaFen_Room", (string)act["party"]["id"]);
            Assert.Equal(new[] { 2, 4 }, act["party"]["size"].Values<int>());
            Assert.True(ipc.IsConnected);

            ipc.ClearActivity();
            // Clearing sends a second activity frame whose activity is JSON null.
            Assert.Equal(JTokenType.Null, ActivityOf(Await(Activity, 2)).Type);

            // A new application id reconnects and hands-shakes again with it.
            ipc.UpdateApplicationId("876543210987654321");
            var again = Await(Handshake, 2);
            Assert.Equal(2, again.Connection);
            Assert.Equal("876543210987654321", (string)JObject.Parse(again.Json)["client_id"]);

            ipc.Stop();
            // After Stop the worker thread ends and the client reports itself disconnected.
            Assert.True(WorkerEnds());
            Assert.False(ipc.IsConnected);
        }

        [Fact]
        public void AfterThePeerDropsTheActivityIsSentAgainAndStopEndsTheBackoff()
        {
            ipc.Start();
            ipc.SetActivity(new DiscordActivity { State = "Lobby" });
            Await(Activity);

            // Discord drops the connection: the next send fails, and after the back-off the client
            // reconnects, hand-shakes and sends the latest activity on the new connection.
            peer.DropClients();
            ipc.SetActivity(new DiscordActivity { State = "In match" });
            // Ten seconds covers the reconnect back-off. Filtering on connection 2 skips the
            // activity frame sent on the first connection.
            var resent = Await(f => Activity(f) && f.Connection == 2, seconds: 10);
            Assert.Equal("In match", (string)ActivityOf(resent)["state"]);
            Assert.Contains(peer.Frames, f => Handshake(f) && f.Connection == 2);

            // Discord quits: the send fails, and Stop comes during the reconnect back-off.
            peer.Dispose();
            ipc.SetActivity(new DiscordActivity { State = "Menu" });
            // This polls for up to three seconds for the failed send to mark the client
            // disconnected, so that Stop lands during the back-off.
            for (var end = DateTime.UtcNow.AddSeconds(3); ipc.IsConnected && DateTime.UtcNow < end; ) Thread.Sleep(20);
            Assert.False(ipc.IsConnected);
            ipc.Stop();
            // The worker must end within two seconds even while it is waiting to reconnect.
            Assert.True(WorkerEnds());
        }
    }
}
