/*
 * Runs the registry scanner and the uninstaller as separate Mono processes from a per-test copy of
 * the build output. Afterwards it reads the registry and the task folder to check what they left
 * behind. Run puts the stubs/cmd folder first on PATH, sets MONO_IOMAP, and fails on a nonzero
 * exit code using the combined output as the message. The remaining tests call RegistryUtilities
 * and ShellExecutionHelper in-process against the same registry.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using ActiveProtect.Filesystem;
using ActiveProtect.Filesystem.Shell;
using ActiveProtect.Filesystem.WindowsUser;
using Microsoft.Win32;
using Microsoft.Win32.TaskScheduler;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Runs ActiveProtect.RegistryScanner and ActiveProtect.Uninstall as the user does, from an
    /// install folder of their own (the scanner moves the overlay DLLs out of it), against Mono's
    /// registry in MONO_REGISTRY_PATH and the task folder under XDG_DATA_HOME, both set by the
    /// test command to temporary folders. cmd.exe is the stand-in from stubs/cmd.
    /// </summary>
    [Collection("AppData")]
    public class RegistryProgramsTests
    {
        /// <summary>
        /// The key under HKLM that holds one subkey per overlay handler.
        /// </summary>
        private const string Overlays = @"Software\Microsoft\Windows\CurrentVersion\Explorer\ShellIconOverlayIdentifiers";
        private static readonly string[] Handlers =
            { "ObrotiaScanningFileIconOverlayHandler", "ObrotiaScannedFileIconOverlayHandler", "ObrotiaHitFileIconOverlayHandler" };

        /// <summary>
        /// Five levels above the output directory, then stubs/cmd.
        /// </summary>
        private static readonly string CmdStandIn = Path.Combine(
            Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../..")), "stubs", "cmd");

        private readonly string _bin;

        /// <summary>
        /// Copies the whole output tree into a fresh temp "bin" for each test, because the scanner
        /// moves files out of its install folder. The parent of bin also receives the tmp folder
        /// with the batch files.
        /// </summary>
        public RegistryProgramsTests()
        {
            // TrimEnd makes Substring(output.Length + 1) drop exactly one separator. For example,
            // "/o/x/a.dll" with output "/o/x" gives "a.dll".
            var output = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/');
            _bin = Path.Combine(Path.GetTempPath(), "activeprotect-" + Guid.NewGuid().ToString("N"), "bin");
            foreach (var file in Directory.GetFiles(output, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(_bin, file.Substring(output.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            // Windows has these keys; a fresh Mono registry does not.
            Registry.LocalMachine.CreateSubKey(Overlays).Close();
            Registry.ClassesRoot.CreateSubKey(@"*\shell").Close();
        }

        private string Run(string program, params string[] args)
        {
            // The program path is quoted but the arguments are joined with plain spaces, so an
            // argument must not contain a space.
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(_bin, program) + "\" " + string.Join(" ", args))
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = _bin
            };
            // ':' is the Unix PATH separator, and the stub folder is searched before the rest.
            start.EnvironmentVariables["PATH"] = CmdStandIn + ":" + Environment.GetEnvironmentVariable("PATH");
            // MONO_IOMAP lets backslash paths and case mismatches in the programs resolve on this
            // file system.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var process = Process.Start(start))
            {
                var output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                Assert.True(process.ExitCode == 0, output);
                return output;
            }
        }

        /// <summary>
        /// Mono's registry keeps key names in lower case.
        /// </summary>
        private static string[] OverlayEntries()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(Overlays))
                return key.GetSubKeyNames().Select(name => name.ToLowerInvariant()).ToArray();
        }

        private static string ContextMenuCommand()
        {
            // Answers null when the entry's key is absent, through the ?. operator.
            using (var key = Registry.ClassesRoot.OpenSubKey(@"*\shell\Scan with ActiveProtect\command"))
                return key?.GetValue("") as string;
        }

        private static Task LogonTask()
        {
            // Searches all task folders and answers null when no task has that name.
            using (var tasks = new TaskService()) return tasks.FindTask("ActiveProtect", true);
        }

        [Fact]
        public void ScannerInstallsTheOverlayHandlersAndTheContextMenu()
        {
            // The "Context managed." output shows the context-menu step ran.
            var output = Run("ActiveProtect.RegistryScanner.exe", "false");

            Assert.Contains("Context managed.", output);
            foreach (var handler in Handlers)
                Assert.Contains(handler.ToLowerInvariant(), OverlayEntries());
            // The install batch file is written to a tmp folder beside bin.
            Assert.True(File.Exists(Path.Combine(_bin, "..", "tmp", "install.bat")));
            // The command runs the exe from the bin copy, quoted, with the clicked file passed as
            // "%1".
            Assert.StartsWith("\"" + _bin, ContextMenuCommand());
            Assert.EndsWith("ActiveProtect.exe\" \"%1\"", ContextMenuCommand());
        }

        [Fact]
        public void ShellCommandWritingMoreThanAPipeHoldsEnds()
        {
            var path = Environment.GetEnvironmentVariable("PATH");
            // PATH is set process-wide so ShellExecutionHelper finds cmd in the stub folder. It is
            // restored in finally because the environment is shared with other tests.
            Environment.SetEnvironmentVariable("PATH", CmdStandIn + ":" + path);
            try
            {
                // "seq 1 100000" writes 588,895 bytes, far more than a pipe buffer holds. Running
                // it on a task means a hang fails after 30 s instead of blocking the run.
                var command = System.Threading.Tasks.Task.Run(() => new ShellExecutionHelper().ExecuteCommand("seq 1 100000"));
                Assert.True(command.Wait(TimeSpan.FromSeconds(30)), "the command did not end");
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }

        [Fact]
        public void ScannerAddsAndRemovesTheLogonTask()
        {
            Run("ActiveProtect.RegistryScanner.exe", "true", "x");
            // Single throws unless there is exactly one action and, below, exactly one trigger.
            var action = (ExecAction)LogonTask().Definition.Actions.Single();
            Assert.EndsWith("ActiveProtect.exe", action.Path);
            Assert.IsType<LogonTrigger>(LogonTask().Definition.Triggers.Single());

            Run("ActiveProtect.RegistryScanner.exe", "false", "x");
            Assert.Null(LogonTask());
        }

        [Fact]
        public void UninstallRemovesOverlaysContextMenuAndTask()
        {
            // Overlays, the context menu and the task are installed first, so the uninstaller has
            // each of them to remove.
            Run("ActiveProtect.RegistryScanner.exe", "false");
            Run("ActiveProtect.RegistryScanner.exe", "true", "x");
            // more output than a pipe holds
            File.AppendAllText(Path.Combine(_bin, "..", "tmp", "uninstall.bat"), "\r\nseq 1 100000\r\n");

            // Runs on a task with a 60 s limit, since the batch output can fill a pipe.
            var uninstall = System.Threading.Tasks.Task.Run(() => Run("ActiveProtect.Uninstall.exe"));
            Assert.True(uninstall.Wait(TimeSpan.FromSeconds(60)), "the uninstaller did not end");
            var output = uninstall.Result;

            // "Task found" shows the uninstaller located the logon task.
            Assert.Contains("Task found", output);
            foreach (var handler in Handlers)
                Assert.DoesNotContain(handler.ToLowerInvariant(), OverlayEntries());
            Assert.Null(ContextMenuCommand());
            Assert.Null(LogonTask());
        }

        [Fact]
        public void ContextMenuNeedsAdminRightsOnlyToCreateTheEntry()
        {
            // Passing false means no exception when the entry is already absent, so the test
            // always starts with no entry.
            using (var shell = Registry.ClassesRoot.OpenSubKey(@"*\shell", true))
                shell.DeleteSubKeyTree("Scan with ActiveProtect", false);
            var utilities = new RegistryUtilities();

            // Without admin rights, creating the entry throws; with them, it is created and true
            // is returned.
            Assert.Throws<InsufficientPermissionExeption>(() => utilities.CheckContextMenue(false));
            Assert.True(utilities.CheckContextMenue(true));
            Assert.NotNull(ContextMenuCommand());
            // Where the entry exists, CheckContextMenue answers false without asking for rights;
            // Mono keeps the key name in lower case, so its case-sensitive match finds no entry here.
        }

        [Fact]
        public void RenameSubKeyCopiesValuesAndSubkeys()
        {
            // A GUID subkey keeps this run from meeting a key left by an earlier one.
            using (var parent = Registry.LocalMachine.CreateSubKey(@"Software\SecurityTests\" + Guid.NewGuid().ToString("N")))
            {
                using (var old = parent.CreateSubKey("old"))
                {
                    old.SetValue("", "{guid}");
                    old.SetValue("count", 3, RegistryValueKind.DWord);
                    old.CreateSubKey("child").SetValue("name", "value");
                }

                // The leading spaces are kept as part of the new name.
                Assert.True(new RegistryUtilities().RenameSubKey(parent, "old", "   new"));

                Assert.Null(parent.OpenSubKey("old"));
                using (var renamed = parent.OpenSubKey("   new"))
                {
                    Assert.Equal("{guid}", renamed.GetValue(""));
                    Assert.Equal(3, renamed.GetValue("count"));
                    // Value kinds are copied along with the data, so the DWORD stays a DWORD.
                    Assert.Equal(RegistryValueKind.DWord, renamed.GetValueKind("count"));
                    Assert.Equal("value", renamed.OpenSubKey("child").GetValue("name"));
                }
            }
        }
    }
}
