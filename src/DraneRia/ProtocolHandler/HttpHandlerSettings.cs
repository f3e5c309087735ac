/*
 * Holds the fixed HTTP settings and builds the HttpWebRequest objects HttpHandler uses. Instance
 * returns a new object on every read, so each handler gets its own CookieContainer and cookies are
 * not shared between handlers.
 */
using System;
using System.Net;
using System.Threading;

namespace DraneRia.ProtocolHandler
{
    public class HttpHandlerSettings
    {
        public int MaxErrors { get; private set; }
        public int BufferSize { get; private set; }
        public int Timeout { get; private set; }
        public int TimeoutOnNonResumable { get; private set; }
        public bool AllowAutoRedirect { get; private set; }
        public int MaximumAutomaticRedirections { get; private set; }
        public DecompressionMethods AutomaticDecompression { get; private set; }
        public bool KeepAlive { get; private set; }
        public CookieContainer CookieContainer { get; private set; }
        public IWebProxy Proxy { get; private set; }

        private HttpHandlerSettings()
        {
            MaxErrors = 2;

            // Size in bytes of the read buffer, about 1 MB.
            BufferSize = 1024000;
            // Milliseconds. The same value serves as the connect, read/write and service point
            // idle timeouts.
            Timeout = 10000;
            TimeoutOnNonResumable = 30000;
            
            AllowAutoRedirect = true;
            MaximumAutomaticRedirections = 5;
            AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            KeepAlive = true;

            CookieContainer = new CookieContainer();
            // A null Proxy makes requests bypass the default system proxy.
            Proxy = null;
        }

        public static HttpHandlerSettings Instance
        {
            get { return new HttpHandlerSettings(); }
        }

        public HttpWebRequest CreateWebRequest(Uri webUrl)
        {
            var request = (HttpWebRequest)WebRequest.Create(webUrl);

            request.ReadWriteTimeout = Timeout;
            request.Timeout = Timeout;

            request.AllowAutoRedirect = AllowAutoRedirect;
            request.MaximumAutomaticRedirections = MaximumAutomaticRedirections;
            request.AutomaticDecompression = AutomaticDecompression;
            request.CookieContainer = CookieContainer;
            // Applies to the shared service point for the host, not only to this request.
            request.ServicePoint.MaxIdleTime = Timeout;
            request.KeepAlive = KeepAlive;
            request.Proxy = Proxy;

            return request;
        }

        public HttpWebRequest CreateInfoWebRequest(Uri webUrl)
        {
            var request = CreateWebRequest(webUrl);

            // HEAD returns only the headers, which is enough to read the length and Accept-Ranges.
            request.Method = "HEAD";

            return request;
        }
    }
}
