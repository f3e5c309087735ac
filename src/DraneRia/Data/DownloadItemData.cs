/*
 * Describes one download: its source URL, where the local file goes, and an ID. The constructor
 * that takes a URL creates the DownloadFileHandler at once, which creates the .part file and may
 * rename the target. FileDirectory and FileName are then read back from the handler's actual path.
 * Change notifications fire synchronously on the calling thread.
 */
using DraneRia.FileHandler;
using System;
using System.Runtime.Serialization;

namespace DraneRia.Data
{
    [DataContract()]
    public class DownloadItemData : System.ComponentModel.INotifyPropertyChanged
    {
        [DataMember()]
        DownloadFileHandler _fileHandler;
        [DataMember()]
        string _id = string.Empty;
        [DataMember()]
        string _fileDirectory = string.Empty;
        [DataMember()]
        string _fileName = string.Empty;
        public DownloadItemData()
        {
            // A parameterless instance gets a GUID as its ID and no file handler.
            ID = Guid.NewGuid().ToString();
        }

        public DownloadItemData(Uri downloadLocation, string fileDirectory, bool newFile = true)
            : this(downloadLocation, fileDirectory, null, newFile)
        {
        }

        public DownloadItemData(Uri downloadLocation, string fileDirectory, string fileName, bool newFile = true)
        {
            DownloadLocation = downloadLocation;
            FirePropertyChanged("DownloadLocation");
            if (fileName == null)
                fileName = downloadLocation.Segments[downloadLocation.Segments.Length - 1];
            _fileHandler = new DownloadFileHandler(fileDirectory, fileName, newFile);
            // Read back from the handler because it removes invalid characters and, for a new
            // file, appends "(1)", "(2)" and so on when the name is taken. For example, an
            // existing b.zip leads to b(1).zip.
            FileDirectory = System.IO.Path.GetDirectoryName(_fileHandler.DestinationPath);
            FileName = System.IO.Path.GetFileName(_fileHandler.DestinationPath);
            // The ID is the final local path, so two items that resolve to the same path get the
            // same ID.
            ID = FileDestination;
        }

        public string ID
        {
            get { return _id; }
            private set
            {
                _id = value;
                if (_id != string.Empty && _id != string.Empty)
                    FirePropertyChanged("ID");
                FirePropertyChanged("ID");
            }
        }

        public string FileDestination
        {
            get { return System.IO.Path.Combine(FileDirectory, FileName); }
        }

        public string FileDirectory
        {
            get { return _fileDirectory; }
            set
            {
                _fileDirectory = value;
                // FileDestination is announced only once both of its parts are non-empty.
                if (_fileDirectory != string.Empty && _fileName != string.Empty)
                    FirePropertyChanged("FileDestination");
                FirePropertyChanged("FileDirectory");
            }
        }

        [DataMember()]
        public Uri DownloadLocation { get; set; }

        public string FileName
        {
            get { return _fileName; }
            set
            {
                _fileName = value;
                if (_fileDirectory != string.Empty && _fileName != string.Empty)
                    FirePropertyChanged("FileDestination");
                FirePropertyChanged("FileName");
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Returns the same handler instance on every call; the handler tracks its open writer per
        /// instance.
        /// </summary>
        public DownloadFileHandler CreateFileHandler()
        {
            return _fileHandler;
        }

        public void FirePropertyChanged(string propertyName)
        {
            if( PropertyChanged != null )
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
