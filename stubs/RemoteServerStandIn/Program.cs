// Stands in for the product's cloud API and its categorization service (which can't be had here):
// RemoteServerStandIn.exe <prefix like http://127.0.0.1:8090/> [seed.json]
using System;
using System.IO;

namespace RemoteServerStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var server = new StandInServer(args[0], args.Length > 1 ? File.ReadAllText(args[1]) : null);
            server.Start();
            Console.WriteLine($"Remote server stand-in listening on {args[0]}; Enter stops it.");
            Console.ReadLine();
            server.Stop();
        }
    }
}
