/*
 * Abstract base for stored scan records, holding Id, path, filename, download date and file type.
 * Subclasses pick a constructor: with an id, without one (Id stays 0), or with a type instead of a
 * filename (Filename stays null).
 */
using System;

namespace ActiveProtect.Common.SqlModel
{
    public abstract class SqlEntry
    {
        protected SqlEntry(long id, string path, string filename, DateTime downloadDate)
        {
            Id = id;
            Path = path;
            DownloadDate = downloadDate;
            Filename = filename;
        }

        /// <summary>
        /// FileType is not set here, so unless a subclass assigns it, it is 0, which is NewFile.
        /// </summary>
        protected SqlEntry(string path, string filename, DateTime downloadDate)
        {
            Path = path;
            DownloadDate = downloadDate;
            Filename = filename;
        }

        protected SqlEntry(string path, FileType fileType, DateTime downloadDate)
        {
            Path = path;
            DownloadDate = downloadDate;
            FileType = fileType;
        }

        public long Id { get; set; }
        public string Path { get; set; }
        public string Filename { get; set; }
        public DateTime DownloadDate { get; set; }
        public FileType FileType { get; set; }
    }
}
