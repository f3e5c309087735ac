// Stand-in for the scan web service: starts ScanServer until Enter is pressed or the process ends.
// ScanService.exe [port] [data folder]
using System;
using System.Threading;

namespace ScanService
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 8731;
            var data = args.Length > 1 ? args[1] : "scan-data";
            var server = new ScanServer(data, port);
            server.Start();
            Console.WriteLine("Scan service stand-in on " + server.ApiUrl + ", data in " + data);
            if (Console.IsInputRedirected) Thread.Sleep(Timeout.Infinite);
            Console.ReadLine();
            server.Stop();
        }
    }
}
