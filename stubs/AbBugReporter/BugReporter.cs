// Stand-in for the maker's bug-report library: catches what the program does not, builds a report
// from the exception, the program's description and its last log lines, and shows it to the user
// (the maker's report server is not here: the report is written to the log).
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using AbCommons.Models;
using AbLog;

namespace AbBugReporter
{
    public static class AbBugReporterDefault
    {
        public delegate void ShowBugReporter(Exception exception);

        /// <summary>
        /// The handler that hands an exception to the given reporter.
        /// </summary>
        public static Action<Exception> GetDefaultExceptionHandler(ShowBugReporter showBugReporter) =>
            exception => showBugReporter(exception);

        /// <summary>
        /// Sends the application's unhandled exceptions, the domain's and unobserved tasks' to the
        /// handler; with markHandled the application keeps running after a dispatcher exception.
        /// </summary>
        public static void SetupExceptionHandling(Application application, Action<Exception> handler, bool markHandled)
        {
            application.DispatcherUnhandledException += (s, e) =>
            {
                handler(e.Exception);
                e.Handled = markHandled;
            };
            AppDomain.CurrentDomain.UnhandledException += (s, e) => handler(e.ExceptionObject as Exception);
            TaskScheduler.UnobservedTaskException += (s, e) =>
            {
                handler(e.Exception);
                e.SetObserved();
            };
        }
    }

    public static class BugReporter
    {
        public static string CreateBugReport(AppInformation appInformation, Exception exception, List<string> logItems,
            string email, string installationId, string userId, string language)
        {
            var report = new StringBuilder();
            report.AppendLine(appInformation?.AppName + " " + appInformation?.Version + " (" + appInformation?.Affiliate + ")");
            report.AppendLine("User: " + email + " / " + userId + ", installation " + installationId + ", language " + language);
            report.AppendLine(exception?.ToString());
            foreach (var line in logItems ?? new List<string>()) report.AppendLine(line);
            return report.ToString();
        }

        public static void ShowBugReporterPopup(string report, Log log)
        {
            log?.Error("Bug report:" + Environment.NewLine + report);
            MessageBox.Show(report, "Error report", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
