// Stand-in for the GIS map services (not a rebuild): starts GisServer.
//   GisStandIn.exe [port [data file]]   port 8080 and projects.json beside the program by default
using System;
using System.IO;
using System.Threading;

namespace GisStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string dataFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "projects.json");
            int port = new GisServer(dataFile).Start(args.Length > 0 ? int.Parse(args[0]) : 8080);
            Console.WriteLine("GIS stand-in on http://127.0.0.1:" + port + "/ (" + dataFile + ")");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
