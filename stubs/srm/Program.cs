// Stand-in for SharpShell's server registration tool: srm.exe install|uninstall <server.dll> [-codebase]
// adds or removes an entry under ShellIconOverlayIdentifiers for each icon-overlay handler in the
// assembly, named after the handler class, its default value the class's CLSID.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;
using SharpShell.SharpIconOverlayHandler;

namespace Srm
{
    internal static class Program
    {
        private const string Overlays = @"Software\Microsoft\Windows\CurrentVersion\Explorer\ShellIconOverlayIdentifiers";

        private static int Main(string[] args)
        {
            if (args.Length < 2 || (args[0] != "install" && args[0] != "uninstall"))
            {
                Console.Error.WriteLine("usage: srm install|uninstall <server.dll> [-codebase]");
                return 1;
            }
            var handlers = Assembly.LoadFrom(Path.GetFullPath(args[1])).GetTypes()
                .Where(type => typeof(SharpIconOverlayHandler).IsAssignableFrom(type) && !type.IsAbstract);
            using (var overlays = Registry.LocalMachine.CreateSubKey(Overlays))
            {
                foreach (var handler in handlers)
                {
                    if (args[0] == "install")
                    {
                        using (var key = overlays.CreateSubKey(handler.Name))
                            key.SetValue("", handler.GUID.ToString("B"));
                    }
                    else
                    {
                        overlays.DeleteSubKeyTree(handler.Name, false);
                    }
                    Console.WriteLine(args[0] + "ed " + handler.FullName);
                }
            }
            return 0;
        }
    }
}
