using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Linq;
using ActiveProtect.Common;
using ActiveProtect.Filesystem.Hash;
using ScanService;

namespace Security.Tests
{
    /// <summary>
    /// Starts the scan web service stand-in on a free 127.0.0.1 port and points Configuration's
    /// service URLs at it.
    /// </summary>
    public sealed class ScanServiceFixture : IDisposable
    {
        public readonly string DataFolder = Path.Combine(Path.GetTempPath(), "scan-data-" + Guid.NewGuid().ToString("N"));
        private readonly ScanServer _server;

        public ScanServiceFixture()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _server = new ScanServer(DataFolder, port);
            _server.Start();
            Configuration.ObrotiaActiveProtectScanUrl = _server.ApiUrl + "?method=activeProtectScanFileByHash&hashfile=";
            Configuration.ObrotiaActiveProtectUploadUrl = _server.ApiUrl + "?method=uploadFileToVirusTotal";
        }

        /// <summary>
        /// Adds the file's SHA-256 to one of the stand-in's lists (bad.txt, good.txt).
        /// </summary>
        public void List(string list, string path)
        {
            File.AppendAllText(Path.Combine(DataFolder, list),
                string.Concat(Sha256Hash.GetHashForFile(path).Select(b => b.ToString("x2"))) + "\n");
        }

        public void Dispose() => _server.Stop();
    }
}
