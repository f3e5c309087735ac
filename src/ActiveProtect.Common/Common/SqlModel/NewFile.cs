/*
 * Scan record for a newly seen file, adding an Uploaded value that defaults to -1 in every
 * constructor.
 */
using System;

namespace ActiveProtect.Common.SqlModel
{
    public class NewFile : SqlEntry, IScannFile
    {
        public NewFile(long id, string path, string filename, DateTime downloadDate, int uploaded = -1)
            : base(id, path, filename, downloadDate)
        {
            FileType = FileType.NewFile;
            DownloadDate = downloadDate;
            Uploaded = uploaded;
        }

        /// <summary>
        /// FileType is not assigned here, so it keeps the enum default 0, which is NewFile.
        /// </summary>
        public NewFile(string path, string filename, DateTime downloadDate, int uploaded = -1)
            : base(path, filename, downloadDate)
        {
            DownloadDate = downloadDate;
            Uploaded = uploaded;
        }

        /// <summary>
        /// DownloadDate becomes the current time and Filename stays null; FileType is taken as
        /// given.
        /// </summary>
        public NewFile(string path, FileType fileType, int uploaded = -1)
            : base(path, fileType, DateTime.Now)
        {
            Uploaded = uploaded;
        }

        public int Uploaded { get; set; }
    }
}
