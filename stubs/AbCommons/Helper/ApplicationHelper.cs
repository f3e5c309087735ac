// Stand-in for the maker's AbCommons library: facts about the running program.
using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using AbCommons.Models;

namespace AbCommons.Helper
{
    public static class ApplicationHelper
    {
        /// <summary>
        /// "2.5" gives 2; a missing or unreadable version gives 0.
        /// </summary>
        public static int GetMajorVersion(AppInformation appInformation) => VersionPart(appInformation, 0);

        /// <summary>
        /// "2.5" gives 5; a missing part gives 0.
        /// </summary>
        public static int GetMinorVersion(AppInformation appInformation) => VersionPart(appInformation, 1);

        /// <summary>
        /// Builds the program's description from the default values of its settings (AppName,
        /// Title, Version, Affiliate, CompanyName, Year, AppId).
        /// </summary>
        public static AppInformation CreateAppInformation(SettingsPropertyCollection properties)
        {
            string Value(string name) => properties[name]?.DefaultValue as string;
            return new AppInformation
            {
                AppName = Value("AppName"), Title = Value("Title"), Version = Value("Version"),
                Affiliate = Value("Affiliate"), CompanyName = Value("CompanyName"), Year = Value("Year"),
                AppId = Value("AppId")
            };
        }

        /// <summary>
        /// The folder of the running program.
        /// </summary>
        public static string GetApplicationPath() =>
            Path.GetDirectoryName((Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).Location);

        /// <summary>
        /// The program's own folder under LocalApplicationData: ...\CompanyName\AppName.
        /// </summary>
        public static string GetApplicationLocalAppDataPath(AppInformation appInformation) =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                appInformation.CompanyName ?? "", appInformation.AppName ?? "");

        private static int VersionPart(AppInformation appInformation, int index)
        {
            var parts = (appInformation?.Version ?? "").Split('.');
            return parts.Length > index && int.TryParse(parts[index], out var value) ? value : 0;
        }
    }
}
