// Runs the Discord stand-in peer and prints each frame it gets until Ctrl+C (or SIGTERM).
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace StandIn.Discord
{
    public static class Program
    {
        public static void Main()
        {
            using var done = new ManualResetEventSlim();
            Action<PosixSignalContext> quit = c => { c.Cancel = true; done.Set(); };
            using var interrupt = PosixSignalRegistration.Create(PosixSignal.SIGINT, quit);
            using var terminate = PosixSignalRegistration.Create(PosixSignal.SIGTERM, quit);
            using var peer = new DiscordPeer();
            peer.FrameReceived += f => Console.WriteLine(f);
            peer.Start();
            Console.WriteLine("Discord stand-in listening on " + peer.Endpoint + " (Ctrl+C stops it)");
            done.Wait();
        }
    }
}
