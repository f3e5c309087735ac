using System;
using DraneRia.Data;

namespace DraneRia.Core
{
    /// <summary>
    /// Raised when a download stops, however it ended.
    /// </summary>
    public delegate void IDownloadItemEventHandler(IDownloadItem sender, EventArgs e);

    /// <summary>
    /// A download: a single item, or a manager that downloads several.
    /// </summary>
    public interface IDownloadItem
    {
        DownloadItemData DownloadData { get; }
        DownloadItemState State { get; set; }
        event IDownloadItemEventHandler Stopped;
        void DownloadAsync();
        void Stop();
        void StopAndWait(int milliseconds);
    }
}
