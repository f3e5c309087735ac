/*
 * Shared names for the three overlay handlers (scanning, scanned, hit): the DLL file names that
 * RegistryUtilities moves into the install folder, and the extension names it looks for, with its
 * prefix, among the overlay registry subkeys.
 */
namespace ActiveProtect.Filesystem.Shell
{
    public class OverlayConfiguration
    {
        public static string ScanningStrongDllName = "ActiveProtect.Overlay.Scanning.dll";
        public static string ScannedStrongDllName = "ActiveProtect.Overlay.Scanned.dll";
        public static string InfectedStrongDllName = "ActiveProtect.Overlay.Hit.dll";

        public static string ScanningStrongExtensionName = "ObrotiaScanningFileIconOverlayHandler";
        public static string ScannedStrongExtensionName = "ObrotiaScannedFileIconOverlayHandler";
        public static string InfectedStrongExtensionName = "ObrotiaHitFileIconOverlayHandler";
    }
}
