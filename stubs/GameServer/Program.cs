// Stand-in for the game's online server: starts StandInServer on 127.0.0.1.
using System;
using System.Threading;

namespace GameServer
{
    /// <summary>
    /// GameServer PORT [MESSAGE]: serves until Ctrl+C; MESSAGE is the message of the day.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: GameServer PORT [MESSAGE]");
                return 2;
            }

            using (StandInServer server = new StandInServer(port, args.Length > 1 ? args[1] : "Welcome to the stand-in server!"))
            {
                server.Start();
                Console.WriteLine("GameServer listening on " + server.Address);
                ManualResetEvent stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
                stop.WaitOne();
            }
            return 0;
        }
    }
}
