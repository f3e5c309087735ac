using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.Serialization;
using DraneRia.Data;

namespace DraneRia.Core
{
    /// <summary>
    /// Downloads its items all at once. Stopped is raised with the item as sender whenever an item
    /// stops, and with the manager itself as sender once every item is finished.
    /// </summary>
    [DataContract()]
    public class DownloadManager : IDownloadItem
    {
        protected bool _isInDownloadMode;

        public DownloadManager()
        {
            State = new DownloadItemState();
            DownloadItems = new ObservableCollection<IDownloadItem>();
            DownloadItems.CollectionChanged += DownloadItems_CollectionChanged;
        }

        [DataMember()]
        public ObservableCollection<IDownloadItem> DownloadItems { get; private set; }

        [DataMember()]
        public DownloadItemData DownloadData { get; protected set; }

        [DataMember()]
        public DownloadItemState State { get; set; }

        public event IDownloadItemEventHandler Stopped;

        public virtual void DownloadAsync()
        {
            _isInDownloadMode = true;
            foreach (var item in DownloadItems.ToList().Where(item => item.State.State != DownloadState.Finished))
                item.DownloadAsync();
        }

        public void Add(Uri url, string directory)
        {
            DownloadItems.Add(new DownloadItem(new DownloadItemData(url, directory)));
        }

        public void Stop()
        {
            _isInDownloadMode = false;
            foreach (var item in DownloadItems.ToList()) item.Stop();
            State.State = DownloadState.Stopped;
        }

        public void StopAndWait(int milliseconds)
        {
            _isInDownloadMode = false;
            foreach (var item in DownloadItems.ToList().Where(item => item.State.State != DownloadState.Queued))
                item.StopAndWait(milliseconds);
            State.State = DownloadState.Stopped;
        }

        private void DownloadItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (IDownloadItem item in e.NewItems ?? new IDownloadItem[0]) item.Stopped += Item_Stopped;
            foreach (IDownloadItem item in e.OldItems ?? new IDownloadItem[0]) item.Stopped -= Item_Stopped;
        }

        /// <summary>
        /// Passes the item's stop on while the manager is downloading, then takes the manager's
        /// state from its items: an item that ends with an error or a missing file ends the
        /// download before its stop would be passed on; once all are finished it raises Stopped
        /// as itself.
        /// </summary>
        private void Item_Stopped(IDownloadItem sender, EventArgs e)
        {
            if (sender.State.State == DownloadState.NotFound || sender.State.State == DownloadState.Error)
                _isInDownloadMode = false;
            if (_isInDownloadMode)
                Stopped?.Invoke(sender, e);
            var items = DownloadItems.ToList();
            if (items.Any(item => item.State.State == DownloadState.NotFound))
                State.State = DownloadState.NotFound;
            else if (items.Any(item => item.State.State == DownloadState.Error))
                State.State = DownloadState.Error;
            else if (items.All(item => item.State.State == DownloadState.Finished) && _isInDownloadMode)
            {
                _isInDownloadMode = false;
                State.State = DownloadState.Finishing;
                Stopped?.Invoke(this, e);
                State.State = DownloadState.Finished;
            }
            else if (_isInDownloadMode)
                State.State = DownloadState.Downloading;
        }
    }
}
