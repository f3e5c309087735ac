using System;
using System.Linq;
using System.IO;
using DraneRia.Data;
using System.Threading;
using System.Runtime.Serialization;

namespace DraneRia.FileHandler
{
    /// <summary>
    /// Owns the local file pair: the final path and the same path plus ".part" used while
    /// downloading.
    /// </summary>
    [DataContract()]
    public class DownloadFileHandler : IDisposable
    {
        [DataMember()]
        string _destinationPath; 
        [DataMember()]
        string _whileDownloadingDestinationPath; // download saves as .part
        /// <summary>
        /// Static lock so handlers in this process do not pick the same free name or create the
        /// same file at once.
        /// </summary>
        static readonly object CreateFileLock = new object();

        DownloadFileWriter _fileWriter;

        public string DestinationPath { get { return _destinationPath; } }
        /// <summary>
        /// Length of the finished file if present, else of the part file, else 0.
        /// </summary>
        public long FileSize
        {
            get
            {
                long fileSize = 0;
                if (File.Exists(_whileDownloadingDestinationPath))
                    fileSize = new FileInfo(_whileDownloadingDestinationPath).Length;
                if (File.Exists(_destinationPath))
                    fileSize = new FileInfo(_destinationPath).Length;
                return fileSize;
            }
        }
        const string _whileDownloadingExtension = ".part";

        /// <summary>
        /// newFile true picks a free "(n)" name; false deletes existing files at the path.
        /// </summary>
        public DownloadFileHandler(string fileDirectory, string fileName, bool newFile)
        {
            var filePath = PathCombineAndCorrect(fileDirectory, fileName);
            CreateFileAndChangeAttributes(filePath, newFile);
        }

        /** Combines directory path with file name and corrects invalid chars under Windows for both. */
        private string PathCombineAndCorrect(string fileDirectory, string fileName)
        {
            // Invalid characters are removed, not replaced, so "a:b.txt" becomes "ab.txt".
            foreach (var c in Path.GetInvalidPathChars())
            {
                fileDirectory = fileDirectory.Replace(c.ToString(), string.Empty);
            }

            foreach (var c in Path.GetInvalidFileNameChars())
            {
                fileName = fileName.Replace(c.ToString(), string.Empty);
            }

            return Path.Combine(fileDirectory, fileName);
        }

        /// <summary>
        /// Creates a new file.
        /// Automatically appends (1) if a file already exists. For newFile, otherwise deletes the file.
        /// </summary>
        /// <param name="destinationPath">The path of the new file.</param>
        /// <param name="newFile">If true, it will automatically append (1) if a file already exists, otherwise it will delete the old file.</param>
        private void CreateFileAndChangeAttributes(string destinationPath, bool newFile)
        {
            _destinationPath = destinationPath;
            _whileDownloadingDestinationPath = _destinationPath + _whileDownloadingExtension;

            lock (CreateFileLock)
            {
                // Delete file if it would overwrite an existing file
                // Unless we are resuming a old download
                if (File.Exists(_destinationPath) || File.Exists(_whileDownloadingDestinationPath))
                {
                    if (newFile)
                    {
                        // Counts up from 1 until neither "name(i).ext" nor its part file exists,
                        // e.g. "Test1(2).part".
                        var i = 0;
                        do
                        {
                            i++;
                            _destinationPath = Path.GetDirectoryName(destinationPath) + Path.DirectorySeparatorChar
                                + Path.GetFileNameWithoutExtension(destinationPath) + "(" + i + ")" + Path.GetExtension(destinationPath);
                            _whileDownloadingDestinationPath = _destinationPath + _whileDownloadingExtension;
                        } while (File.Exists(_destinationPath) || File.Exists(_whileDownloadingDestinationPath));
                    }
                    else
                    {
                        if (File.Exists(_destinationPath))
                            File.Delete(_destinationPath);
                        if (File.Exists(_whileDownloadingDestinationPath))
                            File.Delete(_whileDownloadingDestinationPath);
                    }
                }

                // create directory if not already existing
                Directory.CreateDirectory(Path.GetDirectoryName(_whileDownloadingDestinationPath));
                //create new file: Now we own the destinationPath file. So that no other process creates new files with the same name.
                using (File.Create(_whileDownloadingDestinationPath))
                { }

                // wait for file to exist
                WaitForFile(_whileDownloadingDestinationPath);
            }
        }

        /// <summary>
        /// Returns the already downloaded size from previous starts of the downloading process, which means looking for finished file or _part file.
        /// </summary>
        public long GetAlreadyDownloadedSize()
        {
            string alreadyDownloadedFile = null;
            if (File.Exists(_destinationPath))
                alreadyDownloadedFile = _destinationPath;
            else if (File.Exists(_whileDownloadingDestinationPath))
                alreadyDownloadedFile = _whileDownloadingDestinationPath;

            if (alreadyDownloadedFile == null)
                return 0;

            FileInfo f = new FileInfo(alreadyDownloadedFile);
            return f.Length;
        }

        /// <summary>
        /// The finished file existing is enough; otherwise byte counts must match exactly.
        /// </summary>
        public bool IsFinished(DownloadItemState state)
        {
            if (File.Exists(_destinationPath))
                return true;

            if (state.ContentSize == state.DownloadedBytes)
                return true;

            return false;
        }

        public void ResetFile()
        {
            // Files cannot be deleted while a writer still holds the part file open.
            ThrowExceptionIfFileWriterOpen();
            if (File.Exists(_destinationPath))
                File.Delete(_destinationPath);
            if (File.Exists(_whileDownloadingDestinationPath))
                File.Delete(_whileDownloadingDestinationPath);
            // create new File
            using (File.Create(_whileDownloadingDestinationPath))
            { }
        }

        /// <summary>
        /// Returns the single shared writer; a disposed writer clears the field so the next call
        /// opens a new one.
        /// </summary>
        public DownloadFileWriter CreateFileWriter()
        {
            if (_fileWriter == null)
                _fileWriter = new DownloadFileWriter(_whileDownloadingDestinationPath);
            // reset _fileWriter if this is disposed, so we can return a new DownloadFileWriter in case this gets called again
            _fileWriter.GotDisposed += (s, e) => _fileWriter = null;
            return _fileWriter;
        }

        /// <summary>
        /// Throws an exception if a DownloadFileWriter is attached to this DownloadFileHandler.
        /// DownloadFileWriter are not allowed to exceed the lifetime of the DownloadFileHandler.
        /// </summary>
        private void ThrowExceptionIfFileWriterOpen()
        {
            if (_fileWriter != null)
                throw new InvalidOperationException("File is still open");
        }

        /// <summary>
        /// Renames file from currently downloading state to final path, including removing .part extension.
        /// Will wait for the destination file to exist as we experienced problems with the "Translate APP" where we copied the file and the download tried 
        /// to attach to the file before the transfer was completed.
        /// </summary>
        public void FinishDownloadFile()
        {
            // Move fails if the part file is still open for writing.
            ThrowExceptionIfFileWriterOpen();
            //move temp file to final one
            File.Move(_whileDownloadingDestinationPath, _destinationPath);
            WaitForFile(_destinationPath);
        }

        /// <summary>
        /// Waits up to four times 500 ms, two seconds total, then continues whether or not the file
        /// appeared.
        /// </summary>
        private void WaitForFile(string filePath)
        {
            //wait for the file to be in place
            for (int i = 0; i < 4 && !File.Exists(filePath); i++)
            {
                Thread.Sleep(500);
            }
        }

        public void DeleteDownloadFile()
        {
            ThrowExceptionIfFileWriterOpen();
            if (File.Exists(_whileDownloadingDestinationPath)) File.Delete(_whileDownloadingDestinationPath);
            if (File.Exists(_destinationPath)) File.Delete(_destinationPath);
        }

        /// <summary>
        /// Moves the file to the new destination path according to the C# File.Move command.
        /// </summary>
        /// <param name="newDestination"></param>
        public void MoveDownloadFile(string newDestination)
        {
            // check if paths are already equal
            if (newDestination == _destinationPath) return;

            ThrowExceptionIfFileWriterOpen();

            var oldWhileDownloadFileDestinationPath = _whileDownloadingDestinationPath;
            var oldFinishedFileDestinationPath = _destinationPath;

            // create new file
            CreateFileAndChangeAttributes(newDestination, false);

            // move old files to destination
            if (File.Exists(oldWhileDownloadFileDestinationPath)) // check for moving a finished file (real rare)
            {
                // delete new while destination file, because file is smaller or the same size
                File.Delete(_whileDownloadingDestinationPath);
                File.Move(oldWhileDownloadFileDestinationPath, _whileDownloadingDestinationPath);
            }

            if (File.Exists(oldFinishedFileDestinationPath))
            {
                File.Delete(_destinationPath);
                File.Move(oldFinishedFileDestinationPath, _destinationPath);
            }
        }

        /// <summary>
        /// Only a non-empty file counts as started; an empty part file from construction does not.
        /// </summary>
        public bool IsAlreadyStarted()
        {
            var existing = string.Empty;

            if (File.Exists(_destinationPath))
                existing = _destinationPath;
            else if (File.Exists(_whileDownloadingDestinationPath))
                existing = _whileDownloadingDestinationPath;

            if (existing == string.Empty)
                return false;

            var fileinfo = new FileInfo(existing);
            // Unlike GetAlreadyDownloadedSize, a zero-length file counts as not started.
            return fileinfo.Length != 0;
        }

        public void Dispose()
        {
            if (_fileWriter != null)
                _fileWriter.Dispose();
        }
    }

}
