using System;
using System.IO;
using UnityEngine.Hosting;

namespace Host
{
    /// <summary>
    /// Starts the game's scene and runs the commands typed on standard input, one a line, until
    /// quit, the end of the input, or the game quits.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            HostSession session = new HostSession(Console.Out);
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--data" && i + 1 < args.Length)
                    HostApplication.PersistentDataPath = Path.GetFullPath(args[i + 1]);
                if (args[i] == "--pad")
                    session.Pad = true;
            }

            session.Start();

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (!session.Execute(line))
                    break;
            }
            return 0;
        }
    }
}
