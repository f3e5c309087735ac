namespace DraneRia.Core
{
    /// <summary>
    /// The states of a download; a new item is Queued until it connects.
    /// </summary>
    public enum DownloadState
    {
        Queued,
        Connecting,
        Downloading,
        Stopping,
        Stopped,
        Finishing,
        Finished,
        Error,
        NotFound
    }
}
