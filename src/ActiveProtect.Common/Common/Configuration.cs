/*
 * Static settings shared across the program: the product name, a per-user data folder and the
 * scanning database file inside it, pieces of the webservice URLs, thread sleep intervals and a
 * cap on monitored folders. Most are plain static values. The database path is built from the data
 * folder path once, when the type is first used.
 */
using System;
using System.IO;

namespace ActiveProtect.Common
{
    public class Configuration
    {
        public static string ApplicationName { get; } = "ActiveProtect";

        /// <summary>
        /// FullAppender starts with a space so it can be concatenated directly, e.g.
        /// "ActiveProtect" + " Plus" gives "ActiveProtect Plus".
        /// </summary>
        public static string FullAppender { get; } = " Plus";

        /// <summary>
        /// Per-user folder under LocalApplicationData, e.g.
        /// "...\AppData\Local\Obrotia\ActiveProtect".
        /// </summary>
        private static string PathToAppDataFolder
        {
            // Rebuilt on every read from LocalApplicationData plus two fixed subfolders; nothing
            // here creates the folder.
            get
            {
                return Path.Combine(
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                        "Obrotia"), "ActiveProtect");
            }
        }

        public static string ObrotiaUrlDe { get; } = "http://de.vendor.example";
        public static string ObrotiaUrlEn { get; } = "http://en.vendor.example";

        public static string AdvertisingUrlDe { get; } = "http://de.vendor.example/softads/mykeyfinder.php";
        public static string AdvertisingUrlEn { get; } = "http://en.vendor.example/softads/mykeyfinder.php";

        public static string BuyLink
        {
            get { return "https://go.vendor.example/buy-activeprotect"; }
        }


        /// <summary>
        /// Computed once during type initialization, so later changes to the data folder location
        /// are not picked up; the file name starts with a dot.
        /// </summary>
        public static string ScanningDbFilename { get; } = Path.Combine(PathToAppDataFolder, ".ActiveProtect.db");
        public static string ScanningDbName { get; } = "ActiveProtect";

        // ---- Webservice ---- //
        public static string ActiveProtectDateFormat = "dd.MM.yyyy";

        /// <summary>
        /// Ends with "hashfile=" so the hash is appended directly; the parameter strings below each
        /// begin with "&amp;" and are appended after it.
        /// </summary>
        public static string ObrotiaActiveProtectScanUrl =
            "https://api.vendor.example/api.php?method=activeProtectScanFileByHash&hashfile=";

        public static string ObrotiaActiveProtectVersionParameter = "&version=";
        public static string ObrotiaActiveProtectEmailParameter = "&em=";

        private static readonly string ObrotiaActiveProtect = "";
        public static string ObrotiaActiveProtectUidParameter = "&uid=";
        public static string ObrotiaActiveProtectShopParameter = "&shop=";

        public static string ObrotiaActiveProtectUploadUrl =
            "https://api.vendor.example/api.php?method=uploadFileToVirusTotal";

        public static int NewFileThreadSleep = 10000;
        public static int ProbablyCleanThreadSleep = 180000;
        public static int RefreshViewThread = 1000;


        public static int MaxMonitoredFolders = 10;
    }
}
