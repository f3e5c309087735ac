/*
 * Holds the status, URL, method and error value of a webservice reply, plus the status strings it
 * is compared against. The property names are lowercase, so anything mapping to them by name
 * depends on that casing.
 */
namespace ActiveProtect.Common.Webservice
{
    public class WebserviceResult
    {
        public WebserviceResult(string status, string url, string method, object errormsg)
        {
            this.status = status;
            this.url = url;
            this.method = method;
            this.errormsg = errormsg;
        }

        public string status { get; set; }
        public string url { get; set; }
        public string method { get; set; }
        /// <summary>
        /// Typed as object, so it can hold an error value of any shape or null.
        /// </summary>
        public object errormsg { get; set; }
    }

    /// <summary>
    /// The strings mix hyphens and underscores, so comparisons must use these exact spellings.
    /// </summary>
    public class WebserviceResultStatus
    {
        public static string Infected = "infected";
        public static string Clean = "clean";
        public static string Probablyclean = "probably-clean";
        public static string Unavailable = "unavailable";
        public static string NotValidHash = "not_valid_hash";
        public static string UploadAgain = "upload-again";
    }
}
