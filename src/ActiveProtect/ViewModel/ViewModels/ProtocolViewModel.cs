/*
 * Fills the protocol list by reading the new, safe and infected records from SqLiteAccess, merging
 * them and replacing the contents of Files. The constructor fills it once on the calling thread.
 * After that the timer refills it on a thread-pool thread until CloseWindowEvent stops the timer.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Timers;
using ActiveProtect.Common;
using ActiveProtect.Common.SqlModel;
using ActiveProtect.SqlLite;
using AbCommons.Helper;

namespace ActiveProtect.ViewModel.ViewModels
{
    /// <summary>
    /// The protocol page: every file in the scan database, newest first, read again every refresh
    /// interval.
    /// </summary>
    public class ProtocolViewModel
    {
        private readonly Timer _refresh = new Timer(Configuration.RefreshViewThread);

        public ProtocolViewModel()
        {
            Refresh();
            _refresh.Elapsed += (s, e) => Refresh();
            _refresh.Start();
        }

        public ObservableCollection<SqlEntry> Files { get; } = new ObservableCollection<SqlEntry>();

        public void Refresh()
        {
            try
            {
                // The query and sort run on the calling thread; only the swap below runs on the
                // GUI thread. Cast requires every record type to be an SqlEntry.
                var files = SqLiteAccess.Instance.SelectNewFiles()
                    .Concat(SqLiteAccess.Instance.SelectSafeFiles())
                    .Concat(SqLiteAccess.Instance.SelectInfectedFiles())
                    .Cast<SqlEntry>().OrderByDescending(file => file.DownloadDate).ToList();
                // Files is bound to the view, so it is changed on the GUI thread.
                ViewHelper.ExecuteOnGuiThread(() =>
                {
                    Files.Clear();
                    foreach (var file in files) Files.Add(file);
                });
            }
            catch (Exception e)
            {
                // On a failed read the previous list stays until the next tick.
                AbLog.Log.Instance.Info("Protocol refresh - " + e.Message);
            }
        }

        public void CloseWindowEvent(object sender, EventArgs e) => _refresh.Stop();
    }
}
