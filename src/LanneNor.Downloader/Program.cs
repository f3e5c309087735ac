/*
 * Console entry point that downloads one URL twice into a folder under two names through a
 * DownloadManager. It polls the manager's state every second until Finished, Error or NotFound,
 * then stops the manager and waits up to 100 ms.
 */
using DraneRia.Core;
using DraneRia.Data;
using System;

namespace LanneNor.Downloader
{
    class Program
    {
        /// <summary>
        /// LanneNor.Downloader.exe [url] [folder]; without them the defaults below are used.
        /// </summary>
        static void Main(string[] args)
        {
            var url = new Uri(args.Length > 0 ? args[0] : "http://downloads.example/ysd.exe");
            var folder = args.Length > 1 ? args[1] : @"c:\temp2\";
            // The file handler adds ".part" while downloading, so this file is first written as
            // Test2.part.part.
            var firstDownload = new DownloadItem(new DownloadItemData
                (url, folder, "Test2.part"));
            var secondDownload = new DownloadItem(new DownloadItemData
                (url, folder, "Test1.part"));

            var downloadManager = new DownloadManager();
            // The second item is added first, so it comes first in the list.
            downloadManager.DownloadItems.Add(secondDownload);
            downloadManager.DownloadItems.Add(firstDownload);
            downloadManager.DownloadAsync();
            while (downloadManager.State.State != DownloadState.Finished && downloadManager.State.State != DownloadState.Error && downloadManager.State.State != DownloadState.NotFound)
                System.Threading.Thread.Sleep(1000);
            downloadManager.StopAndWait(100);
        }
    }
}
