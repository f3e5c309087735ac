namespace ActiveProtect.Common.Bit
{
    using System;

    public class OsBitHelper
    {
        public static string AutostartRegistry32Bit = @"Software\Microsoft\Windows\CurrentVersion\Run";
        public static string AutostartRegistry64Bit = @"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Run";

        public static string OverlayRegistry32Bit =
            @"Software\Microsoft\Windows\CurrentVersion\Explorer\ShellIconOverlayIdentifiers";

        public static string OverlayRegistry64Bit =
            @"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Explorer\ShellIconOverlayIdentifiers";


        /// <summary>
        /// Reports the process's pointer size, not the OS's, so a 32-bit process on 64-bit Windows
        /// returns true.
        /// </summary>
        public static bool Is32Bit()
        {
            if (IntPtr.Size == 8) return false;
            if (IntPtr.Size == 4) return true;
            throw new InvalidOperationException("Not 32 bit - not 64 bit? Whats wrong with you?");
        }

        /// <summary>
        /// A 64-bit process gets the Wow6432Node path, which is the 32-bit registry view.
        /// </summary>
        public static string GetAutostartPathForOs()
        {
            if (!Is32Bit()) return AutostartRegistry64Bit;
            return AutostartRegistry32Bit;
        }

        /// <summary>
        /// A 64-bit process gets the native overlay key, the one the 64-bit shell reads.
        /// </summary>
        public static string GetOverlayPathForOs()
        {
            // a 32-bit process on 64-bit Windows is redirected by the registry itself
            return OverlayRegistry32Bit;
        }
    }
}
