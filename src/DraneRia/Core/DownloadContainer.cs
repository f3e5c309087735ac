/*
 * Downloads a list file, turns its entries into further downloads and joins their files into one
 * output file. The constructor queues a single item for the list file and subscribes to Stopped,
 * which the sequential base class raises as each item ends. The first Stopped with that lone item
 * finished parses the list and adds one download per entry, resolved against the list's folder.
 * When every item is finished and the sender carries this container's ID, all item files except
 * the list file are appended in order into this container's own file, which is then renamed to its
 * final name, and every item file is deleted.
 */
using DraneRia.ContainerParser;
using DraneRia.Data;
using DraneRia.FileHandler;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace DraneRia.Core
{
    [DataContract()]
    public class DownloadContainer : DownloadManagerSequential
    {
        [DataMember()]
        IContainerParser _containerParser;
        [DataMember()]
        string _finalFilename;
        [DataMember()]
        string _fileDirectory;
        [DataMember()]
        Uri _url;
        [DataMember()]
        Uri _parentUrl;

        public DownloadContainer(IContainerParser parser, Uri url, string finalFilename, string fileDirectory)
        {
            _containerParser = parser;
            // Combined directory plus final name, kept as a serialized field.
            _finalFilename = Path.Combine(fileDirectory, finalFilename);
            _fileDirectory = fileDirectory;
            _url = url;
            _parentUrl = new Uri(url, ".");
            // The container's own data holds the joined output. Its file handler creates that
            // output's .part file here, before any part is downloaded.
            DownloadData = new DownloadItemData(url, fileDirectory, finalFilename);

            Stopped += DownloadContainer_Stopped;
            // With no file name given, the list file is saved under the last segment of the URL.
            DownloadItems.Add(new DownloadItem(new DownloadItemData(url, fileDirectory)));
        }

        void DownloadContainer_Stopped(IDownloadItem sender, EventArgs e)
        {
            // if we are checking out containter (only a list file that was downloaded whole is parsed)
            if (DownloadItems.Count() == 1 && DownloadItems[0].State.State == DownloadState.Finished)
            {
                // Each string from the parser is resolved against the list's folder and passed to
                // Add with the same directory.
                _containerParser.Parse(DownloadItems[0].DownloadData.FileDestination).ForEach(
                    p => Add(new Uri(_parentUrl, p), _fileDirectory)
                );
            }
            // if we are downloading all the other stuff
            else if (DownloadItems.Where(p => p.State.State != DownloadState.Finished).Count() == 0
                     && sender.DownloadData.ID == this.DownloadData.ID) // this block only get's executed, when the main container file gets downloaded
            {
                // Reached only when nothing is left unfinished, so every part file is complete
                // before the join.
                FinishFile();
            }
        }

        private void FinishFile()
        {
            // Skip(1) leaves out the list file, which is the first item. The order of
            // DownloadItems sets the byte order of the output.
            MultipleFilesToSingleFile(DownloadItems.Skip(1).Select(p => p.DownloadData.FileDestination).ToList(), DownloadData.CreateFileHandler());
            // The list file is deleted along with the parts.
            DeleteDownloadItems(DownloadItems);
        }

        private void DeleteDownloadItems(ObservableCollection<IDownloadItem> downloadItems)
        {
            foreach (var di in downloadItems)
            {
                File.Delete(di.DownloadData.FileDestination);
            }
        }

        private static void MultipleFilesToSingleFile(List<string> sourceFiles, DownloadFileHandler destFileHandler)
        {
            // The writer opens the output .part file in append mode, so each part is written after
            // the bytes already there.
            using (var dfw = destFileHandler.CreateFileWriter())
            {
                // Copy parts
                foreach (var file in sourceFiles)
                {
                    using (var fs = File.OpenRead(file))
                    {
                        fs.CopyTo(dfw.FileStream);
                    }
                }
            }
            // Runs after the using block, because FinishDownloadFile throws while a writer is
            // still attached; disposing the writer detaches it.
            destFileHandler.FinishDownloadFile();
        }
    }
}
