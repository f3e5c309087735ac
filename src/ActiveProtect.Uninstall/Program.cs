/*
 * Uninstalls the shell integration of the protection app from the local machine in three
 * independent steps, run in order from Main: the shell icon overlay entries, the Explorer context
 * menu entry and a scheduled task. The overlay step first renames matching subkeys under the
 * native ShellIconOverlayIdentifiers key. It does this by copying each whole key tree to a name
 * without spaces and deleting the original. It then runs an uninstall batch file and logs that
 * file's output and exit code. Each step writes the same progress messages to the log and to the
 * console.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using AbCommons.Models;
using AbLog;
using Microsoft.Win32;
using Microsoft.Win32.TaskScheduler;

namespace ActiveProtect.Uninstall
{
    internal class Program
    {
        private static void Main(string[] args)
        {
            // init logging 
            var appInformation = new AppInformation()
            {
                Affiliate =  "ActiveProtectUninstall",
                Version = "1.0",
                AppName =  "ActiveProtectUninstall",
                Title = "ActiveProtectUninstall",
                CompanyName = "Obrotia",
                Year = "2016",
                AppId = "76"
            };

            // Logging is started with the app details before any step writes to the log.
            Log.Instance.Startup(appInformation);

            // Remove overlay
            Log.Instance.Info("Remove overlay");
            Console.WriteLine("Remove overlay");
            // Inside this call, the overlay keys are renamed before the batch file runs.
            RenameAndUninstallOverlay();

            // Remove context menu
            Log.Instance.Info("Remove context");
            Console.WriteLine("Remove context");
            RemoveContextMenue();

            // Remove autostart
            Log.Instance.Info("Remove autostart");
            Console.WriteLine("Remove autostart");
            RemoveAutostart();
        }

        private static void RenameAndUninstallOverlay()
        {
            // Opened writable because RenameSubKey creates and deletes subkeys under it. This
            // always uses the native path, the same one GetOverlayPathForOs returns.
            RegistryKey registryOverlay = Registry.LocalMachine.OpenSubKey(OsBitHelper.OverlayRegistry32Bit, true);

            Log.Instance.Info("Try to rename entries");
            Console.WriteLine("Try to rename entries");

            RenameSubKey(registryOverlay);
            Log.Instance.Info("Rename done");
            Console.WriteLine("Rename done");

            string batchFile = Directory.GetParent(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)).FullName;
            batchFile = Path.Combine(batchFile, "tmp") + "\\uninstall.bat";
            
            // The path is passed to cmd.exe inside doubled quotes, so /c strips the outer pair and
            // a path with spaces stays quoted.
            Log.Instance.Info($"batfile: {batchFile}");
            Console.WriteLine($"batfile: {batchFile}");

            // execute batch and capture std-output and error-output
            Process process = Process.Start(new ProcessStartInfo("cmd.exe", "/c \"\"" + batchFile + "\"\"")
            {
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true
            });

            // Process.Start returns null when no new process was started, and then nothing about
            // the batch run is logged.
            if (process != null)
            {
                // Both outputs are read before waiting for exit, so a batch file that writes more
                // than the pipe buffer holds does not block.
                var errorTask = process.StandardError.ReadToEndAsync();
                string outputInfo = process.StandardOutput.ReadToEnd();
                string errorInfo = errorTask.Result;
                process.WaitForExit();

                // Retrieve the app's exit code
                var exitCode = process.ExitCode;
                // Empty output or error text is logged as (none).
                Log.Instance.Info($"output>>{(String.IsNullOrEmpty(outputInfo) ? "(none)" : outputInfo)}");
                Console.WriteLine($"output>>{(String.IsNullOrEmpty(outputInfo) ? "(none)" : outputInfo)}");
                Log.Instance.Info($"error>>{(String.IsNullOrEmpty(errorInfo) ? "(none)" : errorInfo)}");
                Console.WriteLine($"error>>{(String.IsNullOrEmpty(errorInfo) ? "(none)" : errorInfo)}");
                Log.Instance.Info($"ExitCode: {exitCode} ExecuteCommand");
                Console.WriteLine($"ExitCode: {exitCode}");
                // Close releases the process resources after the exit code has been read.
                process.Close();
            }
        }

        private static void RemoveContextMenue()
        {
            // Writable open of HKEY_CLASSES_ROOT\*\shell, the shell menu for all file types. It is
            // null when the key is absent, and removal is then skipped.
            var contextMenue = Registry.ClassesRoot.OpenSubKey("*\\shell", true);
            try
            {
                if (contextMenue != null)
                {
                    Log.Instance.Info("Removing Context");
                    Console.WriteLine("Removing Context");
                    // This overload throws when the subkey does not exist. The catch below logs
                    // that, so a repeated run only logs the exception.
                    contextMenue.DeleteSubKeyTree("Scan with ActiveProtect");
                    Log.Instance.Info("Done");
                    Console.WriteLine("Done");
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                Log.Instance.Info(e);
            }
        }

        private static void RemoveAutostart()
        {
            // TaskService connects to the local Task Scheduler and is disposed after the lookup
            // and delete.
            using (TaskService ts = new TaskService())
            {
                Log.Instance.Info("Serach for ActiveProtect Task");
                Console.WriteLine("Serach for ActiveProtect Task");
                // Searches subfolders too; the task is deleted from the folder it was found in.
                Task activeProtectTask = ts.FindTask("ActiveProtect", true);
                // FindTask returns null when no task with this name exists in any folder.
                if (activeProtectTask == null)
                {
                    Log.Instance.Info("ActiveProtect Task not found");
                    Console.WriteLine("ActiveProtect Task not found");
                    return;
                }
                Log.Instance.Info("Task found");
                Console.WriteLine("Task found");
                
                // Passing false suppresses an exception if the task is already gone.
                activeProtectTask.Folder.DeleteTask(activeProtectTask.Name, false);
            }
        }

        /// <summary>
        /// Returns true in every case, even after a caught exception. An exception ends the loop,
        /// so any later keys stay unrenamed.
        /// </summary>
        public static bool RenameSubKey(RegistryKey parentKey)
        {
            var subKeyNames = parentKey.GetSubKeyNames();
            Log.Instance.Info("parentKey --> " + parentKey.Name + " - " + subKeyNames.Length + " entries");
            Console.WriteLine("parentKey --> " + parentKey.Name+" - " +subKeyNames .Length+ " entries");
            
            try
            {
                foreach (string subKeyName in subKeyNames)
                {
                    // Only names holding "Obrotia" and containing at least one space are touched;
                    // names with no spaces are skipped, so a second run does nothing.
                    if (subKeyName.Contains("Obrotia") && subKeyName != subKeyName.Replace(" ", ""))
                    {
                        Log.Instance.Info("Rename regkey: \"" + subKeyName + "\" -> \"" + subKeyName.Replace(" ", "") + "\"");
                        Console.WriteLine("Rename regkey: \"" + subKeyName + "\" -> \"" + subKeyName.Replace(" ", "") + "\"");
                        // Copy comes before delete. For "  Obrotia Overlay", a tree named
                        // "ObrotiaOverlay" is created and filled, and then the spaced original is
                        // removed. If that name already exists, CreateSubKey opens it and values
                        // with the same names are overwritten.
                        CopyKey(parentKey, subKeyName, subKeyName.Replace(" ", ""));
                        parentKey.DeleteSubKeyTree(subKeyName);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Instance.Info(e);
                Console.WriteLine(e);
            }


            return true;
        }

        //copy all the sub keys and values for the key keyNameToCopy to the newKeyName
        private static bool CopyKey(RegistryKey parentKey, string keyNameToCopy, string newKeyName)
        {
            //Create new key
            using (RegistryKey destinationKey = parentKey.CreateSubKey(newKeyName))
            //Open the sourceKey we are copying from
            using (RegistryKey sourceKey = parentKey.OpenSubKey(keyNameToCopy))
                RecurseCopyKey(sourceKey, destinationKey);

            // Always true; failures surface as exceptions that are caught in RenameSubKey.
            return true;
        }

        /// <summary>
        /// Copies depth-first: a key's values come first, then each subkey is created on the
        /// destination and filled by a recursive call.
        /// </summary>
        private static void RecurseCopyKey(RegistryKey sourceKey, RegistryKey destinationKey)
        {
            //copy all the values
            foreach (String valueName in sourceKey.GetValueNames())
            {
                // DoNotExpandEnvironmentNames keeps strings such as %SystemRoot% unexpanded. The
                // kind read next writes them back as ExpandString rather than as plain strings.
                Object objValue = sourceKey.GetValue(valueName, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                RegistryValueKind valKind = sourceKey.GetValueKind(valueName);
                destinationKey.SetValue(valueName, objValue, valKind);
            }

            //For Each subKey 
            //Create a new subKey on destinationKey 
            //Put the subKey values into the new subKey
            //A recursive call
            foreach (String sourceSubKeyName in sourceKey.GetSubKeyNames())
            {
                // Keys are opened read-only and disposed once copied.
                using (RegistryKey sourceSubKey = sourceKey.OpenSubKey(sourceSubKeyName))
                using (RegistryKey destSubKey = destinationKey.CreateSubKey(sourceSubKeyName))
                    RecurseCopyKey(sourceSubKey, destSubKey);
            }
        }
    }
}
