// Stand-in for the maker's AbCommons library: facts about the running program.
using System;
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

        private static int VersionPart(AppInformation appInformation, int index)
        {
            var parts = (appInformation?.Version ?? "").Split('.');
            return parts.Length > index && int.TryParse(parts[index], out var value) ? value : 0;
        }
    }
}
