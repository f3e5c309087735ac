/*
 * Holds the progress of one download: its state, whether it can resume, the expected size, the
 * bytes received and the first start time. Every change notification is posted to the WPF
 * application dispatcher with BeginInvoke. Handlers therefore run later on the UI thread, read the
 * value current at that time, and need Application.Current to exist. DownloadedBytes reports only
 * steps larger than 0.1% of the size, or the final byte count, so a download of many small chunks
 * does not flood the dispatcher.
 */
using DraneRia.Core;
using System;
using System.Net;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Threading;

namespace DraneRia.Data
{
    [DataContract()]
    public class DownloadItemState : System.ComponentModel.INotifyPropertyChanged
    {
        [DataMember()]
        private DownloadState _state;
        [DataMember()]
        bool _resumable;
        [DataMember()]
        long _contentSize;
        /// <summary>
        /// Not serialized, so the first update after a restore is measured from 0.
        /// </summary>
        long _lastReportedDownloadedBytes = 0;
        [DataMember()]
        long _downloadedBytes;
        [DataMember()]
        DateTime? _firstStartTime;

        /// <summary>
        /// Sets the fields without raising any event, for example when restoring a saved state.
        /// </summary>
        public void ChangeWithoutNotification(DownloadState state, long contentSize, long downloadedBytes)
        {
            this._state = state;
            this._contentSize = contentSize;
            this._downloadedBytes = downloadedBytes;
        }

        public double Percentage
        {
            get
            {
                // A size of 0 with 0 bytes received counts as complete (100). A size of 0 or -1
                // with bytes received gives 0. Otherwise the result is the ratio, so 250 of 1000
                // gives 25.
                if (ContentSize == 0 && DownloadedBytes == 0)
                    return 100;
                if (ContentSize == 0 || ContentSize == -1)
                    return 0;
                else
                    return Convert.ToDouble(DownloadedBytes) / Convert.ToDouble(ContentSize) * 100;
            }
        }

        public DownloadState State 
        {
            get { return _state; }
            set
            {
                // Assigning the same state again raises no event.
                if (_state != value)
                {
                    _state = value;
                    FirePropertyChanged("State");
                }
            }
        }

        public WebExceptionStatus LastError
        {
            get;
            set;
        }
        
        public bool Resumable
        {
            get { return _resumable; }
            // Unlike State, this notifies on every assignment, even when the value is unchanged.
            set { _resumable = value; FirePropertyChanged("Resumable"); }
        }
        
        public long ContentSize
        {
            get { return _contentSize; }
            set
            {
                if (_contentSize != value)
                {
                    _contentSize = value;
                    FirePropertyChanged("ContentSize");
                    FirePropertyChanged("Percentage");
                }
            }
        }
        
        public long DownloadedBytes
        {
            get { return _downloadedBytes; }
            set
            {
                if (_downloadedBytes != value)
                {
                    _downloadedBytes = value;
                    // change only if difference is greater than 0.1 percent or if bytes are equals
                    if ((ContentSize != 0 && (Math.Abs(_lastReportedDownloadedBytes / (double)ContentSize - value / (double)ContentSize) > 0.001))
                        || value == ContentSize)
                    {
                        _lastReportedDownloadedBytes = value;
                        FirePropertyChanged("DownloadedBytes");
                        FirePropertyChanged("Percentage");
                    }
                }
            }
        }

        public DateTime? FirstStartTime
        {
            get { return _firstStartTime; }
            set { _firstStartTime = value; FirePropertyChanged("FirstStartTime"); }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Fires Propertychanged Event via the application dispatcher.
        /// </summary>
        /// <param name="propertyName"></param>
        public void FirePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                // BeginInvoke queues the call and returns at once. It captures the property name,
                // not the value.
                Application.Current.Dispatcher.BeginInvoke(
                        DispatcherPriority.Normal,
                        new Action(() =>
                        {
                            // if event was removed while being in the dispatcher queue, abort the task
                            if (PropertyChanged != null)
                                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
                        })
                    );
            }
        }
    }
}
