using System;

namespace ActiveProtect.Uninstall
{
    public class OsBitHelper
    {
        public static string AutostartRegistry32Bit = @"Software\Microsoft\Windows\CurrentVersion\Run";
        public static string AutostartRegistry64Bit = @"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Run";

        public static string OverlayRegistry32Bit =
            @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\ShellIconOverlayIdentifiers";

        public static string OverlayRegistry64Bit =
            @"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Explorer\ShellIconOverlayIdentifiers";

        public static bool Is32Bit()
        {
            // IntPtr.Size reflects the process bitness, not the OS: a 32-bit process on 64-bit
            // Windows reports 4.
            if (IntPtr.Size == 8)
                return false;
            else if (IntPtr.Size == 4)
                return true;

            // Only 4- and 8-byte pointer sizes are handled; any other size throws.
            throw new InvalidOperationException("Not 32 bit - not 64 bit? Whats wrong with you?");
        }

        /// <summary>
        /// based on os, the right autostart path will be returned
        /// </summary>
        public static string GetAutostartPathForOs()
        {
            // 4-byte pointers give the Run path; 8-byte pointers give the Wow6432Node Run path.
            return (Is32Bit())
                ? AutostartRegistry32Bit
                : AutostartRegistry64Bit;
        }

        /// <summary>
        /// based on os, the right overlay path will be returned
        /// </summary>
        public static string GetOverlayPathForOs()
        {
            // The native overlay path for both: a 64-bit process must not use the Wow6432Node
            // view, which the 64-bit shell never reads.
            return OverlayRegistry32Bit;
        }
    }
}
