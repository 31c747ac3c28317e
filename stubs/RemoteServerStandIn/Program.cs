// Stands in for the product's cloud API and its categorization service (which can't be had here):
// RemoteServerStandIn.exe <prefix like http://127.0.0.1:8090/> [seed.json]  (runs until stopped)
using System;
using System.IO;
using System.Threading;

namespace RemoteServerStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            new StandInServer(args[0], args.Length > 1 ? File.ReadAllText(args[1]) : null).Start();
            Console.WriteLine($"Remote server stand-in listening on {args[0]}");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
