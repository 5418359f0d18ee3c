// Starts the stand-in website: Website.exe <address> <username> <password>, e.g.
// mono Website.exe http://127.0.0.1:5000/ collector secret. Ctrl+C stops it.
using System;
using System.Threading;

namespace Website
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("Usage: Website.exe <address> <username> <password>");
                return 1;
            }

            using (var server = new WebsiteServer(args[0], args[1], args[2]))
            {
                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) =>
                {
                    e.Cancel = true;
                    stop.Set();
                };
                server.Start();
                Console.WriteLine($"Website stand-in listening on {args[0]} for user {args[1]}; Ctrl+C stops it.");
                stop.WaitOne();
            }
            return 0;
        }
    }
}
