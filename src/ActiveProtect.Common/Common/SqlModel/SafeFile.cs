/*
 * Scan record for a file judged safe, with last-check time, VirusTotal link and a scan count that
 * defaults to 0. Constructors with and without an id both set FileType to SafeFile; note their
 * parameter order differs from InfectedFile, with lastChecked before filename and the count last.
 */
using System;

namespace ActiveProtect.Common.SqlModel
{
    public class SafeFile : SqlEntry, IScannFile
    {
        public SafeFile(string path, DateTime lastChecked, string filename, DateTime downloadDate,
            string virusTotalLink, int numberofScans = 0)
            : base(path, filename, downloadDate)
        {
            FileType = FileType.SafeFile;
            LastChecked = lastChecked;
            VirusTotalLink = virusTotalLink;
            NumberOfScans = numberofScans;
        }

        public SafeFile(long id, string path, DateTime lastChecked, string filename, DateTime downloadDate,
            string virusTotalLink, int numberofScans = 0)
            : base(id, path, filename, downloadDate)
        {
            FileType = FileType.SafeFile;
            LastChecked = lastChecked;
            VirusTotalLink = virusTotalLink;
            NumberOfScans = numberofScans;
        }

        /// <summary>
        /// FileType is taken as given; LastChecked stays default(DateTime), NumberOfScans 0 and
        /// Filename and VirusTotalLink null.
        /// </summary>
        public SafeFile(string path, FileType fileType)
            : base(path, fileType, DateTime.Now)
        {
        }

        public DateTime LastChecked { get; set; }

        public int NumberOfScans { get; set; }

        public string VirusTotalLink { get; set; }
    }
}
