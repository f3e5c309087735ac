/*
 * Scan record for a file judged infected, adding last-check time, scan count and a VirusTotal link
 * to SqlEntry. Two constructors differ only in whether an Id is supplied and always set FileType
 * to InfectedFile; the third sets neither filename nor scan data.
 */
using System;

namespace ActiveProtect.Common.SqlModel
{
    public class InfectedFile : SqlEntry, IScannFile
    {
        public InfectedFile(long id, string path, DateTime lastChecked, int numberOfScans, string filename,
            DateTime downloadDate, string virusTotalLink)
            : base(id, path, filename, downloadDate)
        {
            FileType = FileType.InfectedFile;
            LastChecked = lastChecked;
            NumberOfScans = numberOfScans;
            VirusTotalLink = virusTotalLink;
        }

        /// <summary>
        /// Without an id, Id stays 0.
        /// </summary>
        public InfectedFile(string path, DateTime lastChecked, int numberOfScans, string filename,
            DateTime downloadDate, string virusTotalLink)
            : base(path, filename, downloadDate)
        {
            FileType = FileType.InfectedFile;
            LastChecked = lastChecked;
            NumberOfScans = numberOfScans;
            VirusTotalLink = virusTotalLink;
        }

        /// <summary>
        /// FileType is taken as given and is not forced to InfectedFile; LastChecked stays
        /// default(DateTime), NumberOfScans 0 and Filename and VirusTotalLink null.
        /// </summary>
        public InfectedFile(string path, FileType fileType)
            : base(path, fileType, DateTime.Now)
        {
        }

        public DateTime LastChecked { get; set; }

        public int NumberOfScans { get; set; }

        public string VirusTotalLink { get; set; }
    }
}
