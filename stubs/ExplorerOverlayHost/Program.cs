// Stand-in for Explorer's part in icon overlays: creates each overlay handler and asks it, as the
// shell does, its priority, its icon and, for each path given, whether the path gets its overlay.
// ExplorerOverlayHost.exe <path> [<path> ...]
using System;
using System.Text;
using ActiveProtect.Overlay.Hit;
using ActiveProtect.Overlay.Scanned;
using ActiveProtect.Overlay.Scanning;
using SharpShell.Interop;

namespace ExplorerOverlayHost
{
    internal static class Program
    {
        private static void Main(string[] paths)
        {
            IShellIconOverlayIdentifier[] handlers =
            {
                new ObrotiaScanningFileIconOverlayHandler(), new ObrotiaScannedFileIconOverlayHandler(),
                new ObrotiaHitFileIconOverlayHandler()
            };
            foreach (var handler in handlers)
            {
                handler.GetPriority(out var priority);
                var icon = new StringBuilder();
                handler.GetOverlayInfo(icon, 260, out _, out _);
                Console.WriteLine(handler.GetType().Name + ": priority " + priority + ", icon " + icon);
                foreach (var path in paths)
                {
                    // As Explorer does, a handler that throws counts as a failed call: no overlay.
                    try
                    {
                        var member = handler.IsMemberOf(path, FILE_ATTRIBUTE.FILE_ATTRIBUTE_NORMAL) == 0;
                        Console.WriteLine("  " + path + ": " + (member ? "overlay" : "no overlay"));
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("  " + path + ": no overlay (" + e.GetType().Name + ": " + e.Message + ")");
                    }
                }
            }
        }
    }
}
