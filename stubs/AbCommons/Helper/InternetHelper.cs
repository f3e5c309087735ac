// Stand-in for the maker's AbCommons library: form requests over HTTP and e-mail checks.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace AbCommons.Helper
{
    public static class InternetHelper
    {
        private static readonly Regex EmailRegex =
            new Regex(@"^[^@\s]+@[^@\s]+\.[a-zA-Z]{2,}$", RegexOptions.Compiled);

        /// <summary>
        /// Domains of throwaway mailboxes, which do not count as a customer's address.
        /// </summary>
        private static readonly string[] SpamDomains =
            { "mailinator.com", "trashmail.com", "yopmail.com", "guerrillamail.com", "10minutemail.com" };

        /// <summary>
        /// Posts the values as a form and returns the response body.
        /// </summary>
        public static async Task<string> PostRequest(string url, Dictionary<string, string> data, int timeout)
        {
            var request = CreateRequest(url, timeout);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            var body = Encoding.UTF8.GetBytes(Encode(data));
            using (var stream = await request.GetRequestStreamAsync())
            {
                await stream.WriteAsync(body, 0, body.Length);
            }
            return await ReadResponse(request);
        }

        /// <summary>
        /// Appends the values to the URL's query and returns the response body.
        /// </summary>
        public static Task<string> GetRequest(string url, Dictionary<string, string> data, int timeout)
        {
            var query = Encode(data);
            var request = CreateRequest(query.Length == 0 ? url : url + (url.Contains("?") ? "&" : "?") + query, timeout);
            return ReadResponse(request);
        }

        public static bool IsEmailValidRegex(string email) => email != null && EmailRegex.IsMatch(email);

        public static bool IsEmailSpam(string email)
        {
            var domain = email?.Split('@').LastOrDefault()?.Trim().ToLowerInvariant();
            return SpamDomains.Contains(domain);
        }

        private static HttpWebRequest CreateRequest(string url, int timeout)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Timeout = timeout;
            request.ReadWriteTimeout = timeout;
            return request;
        }

        private static async Task<string> ReadResponse(HttpWebRequest request)
        {
            var response = request.GetResponseAsync();
            if (await Task.WhenAny(response, Task.Delay(request.Timeout)) != response)
            {
                request.Abort();
                throw new WebException("Timeout", WebExceptionStatus.Timeout);
            }
            using (var webResponse = await response)
            using (var reader = new System.IO.StreamReader(webResponse.GetResponseStream()))
            {
                return await reader.ReadToEndAsync();
            }
        }

        private static string Encode(Dictionary<string, string> data) =>
            string.Join("&", (data ?? new Dictionary<string, string>())
                .Select(pair => Uri.EscapeDataString(pair.Key) + "=" + Uri.EscapeDataString(pair.Value ?? "")));
    }
}
