// Stand-in for the maker's AbCommons library: the operating system's name and version.
using System;

namespace AbCommons.Helper
{
    public static class WindowsVersionHelper
    {
        public static string VersionString => Environment.OSVersion.VersionString;
    }
}
