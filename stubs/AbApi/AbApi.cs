// Stand-in for the maker's analytics/update API client: posts the request settings' values as a
// form to their URL and hands each event of the JSON answer ({"DownloadUpdate": "<data>", ...}) to
// the handler registered for it. The maker's server is not called by any run here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using AbApi.Helper;
using AbApi.Interfaces;
using AbLog;
using Newtonsoft.Json.Linq;

namespace AbApi.Helper
{
    public enum ApiEventHandler
    {
        DownloadUpdate,
        DownloadUpdateManually
    }
}

namespace AbApi.Interfaces
{
    public interface IAbApiEventHandler
    {
        void Execute(string data);
    }
}

namespace AbApi.Models
{
    public class AbApiRequestSettings
    {
        public string Url { get; set; }
        public Dictionary<string, string> Values { get; } = new Dictionary<string, string>();
    }

    public class AbApiResponseExecution
    {
        private readonly Dictionary<ApiEventHandler, IAbApiEventHandler> _handlers;

        public AbApiResponseExecution(Dictionary<ApiEventHandler, IAbApiEventHandler> handlers)
        {
            _handlers = handlers;
        }

        public void Execute(JObject answer)
        {
            foreach (var property in answer.Properties())
                if (Enum.TryParse(property.Name, out ApiEventHandler name) && _handlers.TryGetValue(name, out var handler))
                    handler.Execute(property.Value.ToString());
        }
    }

    public class AbApiCall
    {
        private readonly Log _log;

        public AbApiCall(Log log)
        {
            _log = log;
        }

        public AbApiRequestSettings Settings { get; set; }
        public AbApiResponseExecution ResponseExecution { get; set; }

        public void Call()
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(Settings.Url);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.Timeout = 15000;
                var body = Encoding.UTF8.GetBytes(string.Join("&",
                    Settings.Values.Select(v => Uri.EscapeDataString(v.Key) + "=" + Uri.EscapeDataString(v.Value ?? ""))));
                using (var stream = request.GetRequestStream()) stream.Write(body, 0, body.Length);
                using (var response = request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                    ResponseExecution?.Execute(JObject.Parse(reader.ReadToEnd()));
            }
            catch (Exception e)
            {
                _log?.Info("AbApiCall failed: " + e.Message);
            }
        }
    }
}
