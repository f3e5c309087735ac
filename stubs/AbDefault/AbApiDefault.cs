// Stand-in for the maker's AbDefault library: the request every program sends at start (its
// name, version, affiliate, language and the versions of its language files) and the default
// update handler, which downloads the installer named in the answer and starts it.
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using AbApi.Interfaces;
using AbApi.Models;
using AbCommons.Models;

namespace AbDefault
{
    public static class AbApiDefault
    {
        public static AbApiRequestSettings DefaultRequestSettings(AppInformation appInformation, string language,
            Dictionary<string, float> languageVersions)
        {
            var settings = new AbApiRequestSettings { Url = "https://api.vendor.example/api.php" };
            settings.Values["method"] = "appStart";
            settings.Values["appId"] = appInformation?.AppId;
            settings.Values["app"] = appInformation?.AppName;
            settings.Values["version"] = appInformation?.Version;
            settings.Values["affiliate"] = appInformation?.Affiliate;
            settings.Values["lang"] = language;
            foreach (var pair in languageVersions) settings.Values["langVersion[" + pair.Key + "]"] = pair.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
            return settings;
        }
    }
}

namespace AbDefault.Model.AbApi
{
    public class DefaultDownloadUpdateHandler : IAbApiEventHandler
    {
        /// <summary>
        /// The data is the installer's URL.
        /// </summary>
        public void Execute(string data)
        {
            var installer = Path.Combine(Path.GetTempPath(), Path.GetFileName(new System.Uri(data).LocalPath));
            using (var client = new WebClient()) client.DownloadFile(data, installer);
            Process.Start(installer);
        }
    }
}
