/*
 * Resolves folder paths for the current user: one through the shell32 known-folder call with the
 * GUID held in _downloadsGuid, the desktop through Environment.GetFolderPath, and a quarantaene
 * subfolder under a given base path, created on first request.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using static System.Environment;

namespace ActiveProtect.Filesystem
{
    /// <summary>
    ///     Class representing a Special Folders
    /// </summary>
    public class SpecialFolders
    {
        private readonly Guid _downloadsGuid = new Guid("374DE290-123F-4565-9164-39C4925E467B");
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        static extern int  SHGetKnownFolderPath([MarshalAs(UnmanagedType.LPStruct)] Guid rfid, uint dwFlags, IntPtr hToken, out string pszPath);
        public string DownloadPath()
        {
            var path= "";
            // A zero token asks for the current user's folder, and flags 0 asks for the default
            // behaviour.
            SHGetKnownFolderPath(_downloadsGuid, 0, IntPtr.Zero, out path);
            return path;
        }

        public string DesktopPath()
        {
            return GetFolderPath(SpecialFolder.Desktop);
        }

        public string QuarantaenePath(string getApplicationLocalAppDataPath)
        {
            // For a base of C:\App the result is C:\App\quarantaene; CreateDirectory also creates
            // missing parent folders.
            var sPath = Path.Combine(getApplicationLocalAppDataPath, "quarantaene");
            if (!Directory.Exists(sPath))
            {
                Directory.CreateDirectory(sPath);
            }
            return sPath;
        }
    }
}
