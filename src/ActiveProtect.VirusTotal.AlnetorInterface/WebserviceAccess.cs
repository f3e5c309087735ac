/*
 * Builds service URLs from configured bases plus version, email, user id and shop flag. It then
 * either posts a file as multipart form data or fetches a scan result by hash. The result fetch
 * reads the reply as text and turns it into a WebserviceResult. An empty string passes between the
 * two result methods to mean that no answer was received.
 */
using System;
using System.IO;
using System.Net;
using ActiveProtect.Common;
using AbLog;
using ActiveProtect.Common.Webservice;
using Newtonsoft.Json;
using RestSharp;

namespace ActiveProtect.VirusTotal.AlnetorInterface
{
    internal class WebserviceAccess
    {
        public WebserviceAccess()
        {
        }

        public HttpStatusCode UploadFile(string path, string version, string email, string userId, bool shop)
        {
            // Query values are URL-encoded, so characters such as '+' or '&' in the email address
            // reach the service as they are.
            var client =
                new RestClient(Configuration.ObrotiaActiveProtectUploadUrl + Configuration.ObrotiaActiveProtectVersionParameter +
                    Uri.EscapeDataString(version) + Configuration.ObrotiaActiveProtectEmailParameter + Uri.EscapeDataString(email) +
                    Configuration.ObrotiaActiveProtectUidParameter + Uri.EscapeDataString(userId) + Configuration.ObrotiaActiveProtectShopParameter +
                    shop.ToString());
            var request = new RestRequest(Method.POST);
            request.AddHeader("content-type", "multipart/form-data;");
            request.AddHeader("cache-control", "no-cache");
            // The whole file is read into memory at once and sent under the form field "file" with
            // its bare file name, not its full path.
            request.AddFile("file", File.ReadAllBytes(path), Path.GetFileName(path));
            var response = client.Execute(request);
            // The status code is returned without checking it, so the caller decides which codes
            // count as success.
            return response.StatusCode;
        }

        public string GetResultForFileAsJson(string hash, string version, string email, string userId, bool shop)
        {
            // The hash goes into the URL path unescaped, while the other values are escaped;
            // shop.ToString() yields "True" or "False".
            var url = Configuration.ObrotiaActiveProtectScanUrl + hash +
                                    Configuration.ObrotiaActiveProtectVersionParameter + Uri.EscapeDataString(version) +
                                    Configuration.ObrotiaActiveProtectEmailParameter + Uri.EscapeDataString(email) +
                                    Configuration.ObrotiaActiveProtectUidParameter + Uri.EscapeDataString(userId) +
                                    Configuration.ObrotiaActiveProtectShopParameter + shop.ToString();
            WebRequest request = WebRequest.Create(url);
            WebResponse response;
            try
            {
                // GetResponse throws a WebException for error status codes as well as for network
                // faults, so the catch below treats both the same way.
                response = request.GetResponse();
            }
            catch (Exception)
            {
                // Any failure is logged as missing internet and returns an empty string, which
                // GetResultForFileAsObject treats as no result.
                Log.Instance.Info("No Internet available");
                return "";
            }

            using (response)
            using (var objStream = response.GetResponseStream())
            {
                return GetStreamContent(objStream);
            }
        }

        public WebserviceResult GetResultForFileAsObject(string hash, string version, string email, string userId, bool shop)
        {
            var text = GetResultForFileAsJson(hash, version, email, userId, shop);

            // An empty string is the only failure signal from GetResultForFileAsJson; it maps to
            // an Unavailable result instead of being deserialized.
            if (!text.Equals(""))
            {
                return JsonConvert.DeserializeObject<WebserviceResult>(text);
            }
        
            return new WebserviceResult(WebserviceResultStatus.Unavailable, "", "", null);
        }

        private string GetStreamContent(Stream objStream)
        {
            using (var objReader = new StreamReader(objStream))
            {
            var sline = "";
            var text = "";
            // Lines are joined with no separator, so a reply of '{"a":' then '1}' on two lines
            // becomes '{"a":1}'. The loop ends when ReadLine returns null at the end of the
            // stream.
            while (sline != null)
            {
                sline = objReader.ReadLine();
                if (sline != null)
                {
                    text += sline;
                }
            }
            return text;
            }
        }
    }
}
