/*
 * Runs one command line through cmd.exe with no window, reads its standard output and error to the
 * end, waits for exit and logs the command, both outputs and the exit code; RegistryUtilities uses
 * it to run install.bat. If Process.Start returns null, nothing is logged.
 */
using System.Diagnostics;
using AbLog;

namespace ActiveProtect.Filesystem.Shell
{
    public class ShellExecutionHelper
    {
        public void ExecuteCommand(string command)
        {
            // /c makes cmd exit once the command finishes, and UseShellExecute must be false for
            // the streams to be redirected.
            var processInfo = new ProcessStartInfo("cmd.exe", "/c " + command)
            {
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true
            };
            var process = Process.Start(processInfo);

            if (process == null)
                return;
            // Both redirected streams are read before waiting, so a child that fills a pipe
            // buffer does not hang.
            var errorTask = process.StandardError.ReadToEndAsync();
            var output = process.StandardOutput.ReadToEnd();
            var error = errorTask.Result;
            process.WaitForExit();
            var exitCode = process.ExitCode;
            Log.Instance.Info("Creating shell extions for overlays: ");
            Log.Instance.Info("command>>" + command);
            Log.Instance.Info("output>>" + (string.IsNullOrEmpty(output) ? "(none)" : output));
            Log.Instance.Info("error >>" + (string.IsNullOrEmpty(error) ? "(none)" : error));
            Log.Instance.Info("ExitCode: " + exitCode);
            process.Close();
        }
    }
}
