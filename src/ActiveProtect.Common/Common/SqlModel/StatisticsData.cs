/*
 * One count of downloads for a given date and file type; note the property is spelled Filetype,
 * unlike SqlEntry.FileType.
 */
using System;

namespace ActiveProtect.Common.SqlModel
{
    public class StatisticsData
    {
        public StatisticsData(DateTime downloadDate, int numberOfDownloads, FileType filetype)
        {
            DownloadDate = downloadDate;
            NumberOfDownloads = numberOfDownloads;
            Filetype = filetype;
        }

        public DateTime DownloadDate { get; set; }
        public int NumberOfDownloads { get; set; }
        public FileType Filetype { get; set; }
    }
}
