using System;
using System.Linq;
using System.Runtime.Serialization;

namespace DraneRia.Core
{
    /// <summary>
    /// Downloads all items in the manager in sequential order. Restarts from the beginning if the manager gets restarted.
    /// </summary>
    [DataContract()]
    public class DownloadManagerSequential : DownloadManager
    {
        /// <summary>
        /// Starts only the first unfinished item and returns; when it stops, this runs again for
        /// the next one.
        /// </summary>
        public override void DownloadAsync()
        {
 	        _isInDownloadMode = true;
            // Removed before adding so the handler is never subscribed twice.
            Stopped -= DownloadManagerSequential_Stopped;

            foreach (var item in DownloadItems.ToList())
            {
                // Finished items are skipped, so a restart passes over completed downloads instead
                // of repeating them.
                if (item.State.State != DownloadState.Finished)
                {
                    this.Stopped += DownloadManagerSequential_Stopped;
                    item.DownloadAsync();
                    return;
                }
            }
        }

        void DownloadManagerSequential_Stopped(IDownloadItem sender, EventArgs e)
        {
            DownloadAsync();
        }
    }
}
