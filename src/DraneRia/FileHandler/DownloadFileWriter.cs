/*
 * Appends bytes to a file through one FileStream opened when the writer is created. Dispose closes
 * the stream and raises GotDisposed, which DownloadFileHandler uses to drop its cached writer so a
 * later call can open a new one.
 */
using System;
using System.Linq;
using System.IO;

namespace DraneRia.FileHandler
{
    public class DownloadFileWriter : IDisposable
    {
        FileStream _fileStream;
        public event EventHandler GotDisposed;

        public DownloadFileWriter(string fileName)
        {
            Open(fileName);
        }

        public FileStream FileStream { get { return _fileStream; } set { _fileStream = value; } }

        public void Write(byte[] downBuffer, int bytesReceived)
        {
            _fileStream.Write(downBuffer, 0, bytesReceived);
        }

        public void Dispose()
        {
            Close();
            if( GotDisposed != null )
                GotDisposed(this, EventArgs.Empty);
        }

        void Close()
        {
            // Safe to call more than once, because the stream is set to null after closing.
            if (_fileStream != null)
            {
                _fileStream.Close();
                _fileStream = null;
            }
        }

        void Open(string fileName)
        {
            // Append creates a missing file and writes from its end, so a resumed download
            // continues after the existing bytes. ReadWrite sharing lets other code open the file
            // while it is being written.
            _fileStream = new FileStream(fileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
        }
    }
}
