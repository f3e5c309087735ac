/*
 * Runs one download of a single URL to its local file, through an HttpHandler that updates the
 * shared DownloadItemState. DownloadAsync runs the transfer on a Task and raises Stopped when that
 * task ends, whether it finished, failed or was cancelled. The sequential manager uses that event
 * to start the next item. Stop marks the state Stopping and cancels the current token source; the
 * handler sees the cancellation between reads.
 */
using System;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using DraneRia.Data;
using DraneRia.ProtocolHandler;
using DraneRia.FileHandler;

namespace DraneRia.Core
{
    [DataContract()]
    public class DownloadItem : IDownloadItem
    {
        [DataMember()]
        HttpHandler _downloadHandler = null;
         
        [DataMember()]
        public DownloadItemData DownloadData { get; private set; }
         
        [DataMember()]
        public DownloadItemState State { get; set; }
         
        [DataMember()]
        public CancellationTokenSource CancellationTokenSource { get; private set; }
        
        public event IDownloadItemEventHandler Stopped;

        public DownloadItem( DownloadItemData downloadData )
        {
            Init( downloadData );
        }

        private void Init( DownloadItemData downloadData )
        {
            DownloadData = downloadData;
            CancellationTokenSource = new CancellationTokenSource();
            _downloadHandler = new HttpHandler();
            State = new DownloadItemState();
        }

        private Task _downloadThread { get; set; }

        public void Download()
        {
            // A default CancellationToken can never be cancelled, so Stop has no effect on this
            // blocking call.
            _downloadHandler.Download(DownloadData, State, new CancellationToken());
        }

        public void DownloadAsync()
        {
            // A finished task is replaced so the item can be started again; a running one is
            // reused, with the source that Stop cancels.
            if (_downloadThread == null || _downloadThread.IsCompleted)
            {
                CancellationTokenSource = new CancellationTokenSource();
                // The lambda reads the CancellationTokenSource property when it runs, which is the
                // source created just above.
                _downloadThread = new Task(() => { _downloadHandler.Download(DownloadData, State, CancellationTokenSource.Token); });
                // The continuation is attached before Start and runs however the task ends, so
                // Stopped fires once per run.
                _downloadThread.ContinueWith((_) => 
                {
                    if (Stopped != null )
                        Stopped(this, new EventArgs());
                } );
            }

            // Start is called only on a task that is still in the Created state. Calling Start on
            // a task that is already scheduled or running throws InvalidOperationException.
            if (!_downloadThread.IsCompleted
                && _downloadThread.Status != TaskStatus.Running && _downloadThread.Status != TaskStatus.WaitingToRun && _downloadThread.Status != TaskStatus.WaitingForActivation)
            {
                _downloadThread.Start();
            }
        }

        public void ResetStoppedDownload()
        {
            // A running transfer holds the file writer, and ResetFile would throw while it is
            // open.
            if (_downloadThread != null && !_downloadThread.IsCompleted)
                throw new InvalidOperationException();

            DownloadData.CreateFileHandler().ResetFile();
            State.DownloadedBytes = 0;
        }

        public void Stop()
        {
            // Stopping is set before cancelling. The handler later sets Stopped when it sees the
            // token.
            this.State.State = DownloadState.Stopping;
            CancellationTokenSource.Cancel();
        }

        public void StopAndWait(int milliseconds)
        {
            Stop();
            // Requires a prior DownloadAsync call, since _downloadThread is set only there. Wait
            // returns after the timeout even if the task is still running.
            _downloadThread.Wait(milliseconds);
        }
    }
}
