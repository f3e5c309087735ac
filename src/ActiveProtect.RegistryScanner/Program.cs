/*
 * Runs once as a console tool, and the number of arguments chooses the mode. Exactly one boolean
 * argument rebuilds shell extension state. Two or more arguments use only the first boolean to add
 * or remove a logon scheduled task. Both paths write through the shared log instance, so logging
 * is started first. The cleanup path passes a tmp folder and the administrator check to the
 * registry helpers, while the autostart path points the task at ActiveProtect.exe in this
 * executable's folder.
 */
using AbCommons.Models;
using AbLog;
using ActiveProtect.Filesystem;
using ActiveProtect.Filesystem.WindowsUser;
using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32.TaskScheduler;

namespace ActiveProtect.RegistryScanner
{
    public class Program
    {
        /// <summary>
        /// Sample:
        /// ActiveProtect.RegistryScanner.exe ["true"/"false"] - Cleanup Programm (true with tip closer), scanner/cleaner
        /// ActiveProtect.RegistryScanner.exe ["true"/"false"] [...] - adds or removes the "ActiveProtect" logon task.
        /// </summary>
        /// <param name="args"></param>
        private static void Main(string[] args)
        {
            AppInformation appInfo = new AppInformation
            {
                Affiliate = "ActiveProtectExternal",
                Version = "1.0",
                AppName = "ActiveProtectExternal",
                Title = "ActiveProtectExternal",
                CompanyName = "Obrotia",
                Year = "2016",
                AppId = "76"
            };

            // Must run before the Info calls below, which all write through this same instance.
            Log.Instance.Startup(appInfo, AbLog.Enumerations.AbLogLevel.Info);

            Log.Instance.Info("ActiveProtect is fixing issues on your system.");

            Console.WriteLine("Assembly.GetExecutingAssembly().Location: " + Assembly.GetExecutingAssembly().Location);
            Console.WriteLine("ActiveProtect is fixing issues on your system.");

            //ActiveProtect.RegistryScanner.exe ["true"/"false"]
            if (args != null && args.Length == 1)
            {
                bool tipVisible;

                // With no arguments, or with an argument other than "true" or "false" (case is
                // ignored), nothing happens beyond the startup messages.
                if (bool.TryParse(args[0], out tipVisible))
                {
                    BuildAndCleanupExtensionFiles(tipVisible);
                }
            }
            else if (args != null && args.Length > 0) // autostart [true/false]
            {
                bool autoStart;

                // Reached only with two or more arguments, and only the first is read, so "false
                // x" removes the task and ignores "x".
                if (bool.TryParse(args[0], out autoStart))
                {
                    Log.Instance.Info("Changeing autostart");
                    // The task runs ActiveProtect.exe from the same folder as this executable, not
                    // the scanner itself.
                    CreateAutoStartEntry(autoStart, Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\ActiveProtect.exe");
                }
            }
        }

        /// <summary>
        /// Keeps one task named "ActiveProtect": creating is skipped when a task with that name is
        /// already found, so an existing task's path is never updated, and removing is skipped when
        /// none is found.
        /// </summary>
        private static void CreateAutoStartEntry(bool create, string path)
        {
            using (TaskService ts = new TaskService())
            {
                if (create)
                {
                    Log.Instance.Info("Adding to autostart");
                    if (ts.FindTask("ActiveProtect") != null)
                    {
                        return;
                    }
                    Log.Instance.Info("There is no task yet");
                    TaskDefinition td = ts.NewTask();
                    td.RegistrationInfo.Description = "Starts ActiveProtect with user login";
                    td.Triggers.Add(new LogonTrigger());
                    // The action gets no arguments and no working directory, only the executable
                    // path.
                    td.Actions.Add(new ExecAction(path, null, null));
                    Log.Instance.Info("Setting path: " + path);
                    ts.RootFolder.RegisterTaskDefinition(@"ActiveProtect", td);
                    Log.Instance.Info("RegisterTaskDefinition successfull");
                }
                else
                {
                    Log.Instance.Info("Removing to autostart");
                    if (ts.FindTask("ActiveProtect") == null)
                    {
                        return;
                    }
                    Log.Instance.Info("Task found");
                    ts.RootFolder.DeleteTask("ActiveProtect");
                    Log.Instance.Info("Task removed");
                }
            }
        }

        /// <summary>
        /// Steps run in a fixed order: check admin rights, ensure the tmp folder exists, delete the
        /// old dll from it, rearrange overlay handlers, then handle the context menu only when
        /// tipVisible is false.
        /// </summary>
        private static void BuildAndCleanupExtensionFiles(bool tipVisible)
        {
            Console.WriteLine("Build and clean extension files.");
            Log.Instance.Info("Build and clean extension files.");
            // Check whether this operation runs as an administrator.
            bool isAdministrator = MemberOfWindowsGroup.IsAdministrator();

            RegistryUtilities utils = new RegistryUtilities();
            // For an executable in C:\App\bin this gives C:\App\tmp, a sibling of the executable's
            // folder, created if missing so the helpers below can use it.
            string tmpDir = Path.Combine(Directory.GetParent(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)).FullName, "tmp");
            if (!Directory.Exists(tmpDir))
            {
                Directory.CreateDirectory(tmpDir);
            }
            // A failed delete, such as a locked dll, is swallowed so overlay and context-menu
            // handling still run.
            try
            {
                // Delete VirusFile dll:
                string filePath = Path.Combine(tmpDir, "ActiveProtect.Overlay.VirusFile.dll");
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
            catch (Exception)
            {
            }
            // Change registry so that Obrotia handlers are at the correct rank.
            utils.CheckAndArrangeObrotiaOverlays(isAdministrator, tmpDir);
            Console.WriteLine("Overlays managed.");
            Log.Instance.Info("Overlays managed.");
            // With "true" the run ends after the overlays, and context menu entries are left
            // unchecked.
            if (!tipVisible)
            {
                utils.CheckContextMenue(isAdministrator);
                Log.Instance.Info("Context managed.");
                Console.WriteLine("Context managed.");
            }
        }
    }
}
