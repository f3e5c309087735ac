// Stand-in for the scan web service that ActiveProtect asks about files (api.php). It answers on
// 127.0.0.1 from the data folder it is given:
//   bad.txt   SHA-256 hashes of known bad files      -> "infected"
//   good.txt  SHA-256 hashes of known good files     -> "clean"
//   uploaded.txt hashes of files uploaded to it      -> "clean" once uploaded
// any other well-formed hash is "probably-clean", anything else "not_valid_hash".
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace ScanService
{
    public class ScanServer
    {
        private static readonly Regex Sha256 = new Regex("^[0-9a-f]{64}$");
        private readonly string _dataFolder;
        private readonly HttpListener _listener = new HttpListener();

        public ScanServer(string dataFolder, int port)
        {
            _dataFolder = dataFolder;
            Port = port;
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public int Port { get; }

        public string ApiUrl => "http://127.0.0.1:" + Port + "/api.php";

        public void Start()
        {
            Directory.CreateDirectory(_dataFolder);
            _listener.Start();
            Task.Run(Serve);
        }

        public void Stop() => _listener.Close();

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Answer(context);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e);
                    context.Response.StatusCode = 500;
                    context.Response.Close();
                }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var method = context.Request.QueryString["method"];
            object answer;
            if (method == "activeProtectScanFileByHash")
            {
                var hash = (context.Request.QueryString["hashfile"] ?? "").ToLowerInvariant();
                answer = Verdict(hash);
            }
            else if (method == "uploadFileToVirusTotal" && context.Request.HttpMethod == "POST")
            {
                var file = UploadedFile(context.Request);
                if (file == null)
                {
                    context.Response.StatusCode = 400;
                    answer = new { status = "error", url = "", method, errormsg = "no file" };
                }
                else
                {
                    File.AppendAllText(Data("uploaded.txt"), Hash(file) + "\n");
                    answer = new { status = "ok", url = "", method, errormsg = (object)null };
                }
            }
            else
            {
                context.Response.StatusCode = 404;
                answer = new { status = "error", url = "", method, errormsg = "unknown method" };
            }
            Console.WriteLine(context.Request.HttpMethod + " " + method + " -> " + JsonConvert.SerializeObject(answer));
            var body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer));
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        private object Verdict(string hash)
        {
            const string method = "activeProtectScanFileByHash";
            if (!Sha256.IsMatch(hash)) return new { status = "not_valid_hash", url = "", method, errormsg = "hash is not a SHA-256" };
            var report = "http://127.0.0.1:" + Port + "/report/" + hash;
            if (Listed("bad.txt", hash)) return new { status = "infected", url = report, method, errormsg = (object)null };
            if (Listed("good.txt", hash) || Listed("uploaded.txt", hash))
                return new { status = "clean", url = report, method, errormsg = (object)null };
            return new { status = "probably-clean", url = "", method, errormsg = (object)null };
        }

        private bool Listed(string list, string hash) =>
            File.Exists(Data(list)) && File.ReadLines(Data(list)).Any(line => line.Trim().ToLowerInvariant() == hash);

        private string Data(string name) => Path.Combine(_dataFolder, name);

        private static string Hash(byte[] content)
        {
            using (var sha = SHA256.Create())
                return string.Concat(sha.ComputeHash(content).Select(b => b.ToString("x2")));
        }

        /// <summary>
        /// The content of the first file part of a multipart/form-data body.
        /// </summary>
        private static byte[] UploadedFile(HttpListenerRequest request)
        {
            byte[] body;
            using (var memory = new MemoryStream())
            {
                request.InputStream.CopyTo(memory);
                body = memory.ToArray();
            }
            var text = Encoding.GetEncoding("ISO-8859-1").GetString(body);
            var boundary = "--" + text.Substring(2, text.IndexOf("\r\n", StringComparison.Ordinal) - 2);
            foreach (var part in text.Split(new[] { boundary }, StringSplitOptions.None))
            {
                var headerEnd = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                if (headerEnd < 0 || !part.Substring(0, headerEnd).Contains("filename=")) continue;
                var content = part.Substring(headerEnd + 4, part.Length - headerEnd - 4 - 2);
                return Encoding.GetEncoding("ISO-8859-1").GetBytes(content);
            }
            return null;
        }
    }
}
