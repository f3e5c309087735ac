/*
 * Detects new files in one directory and hands them on for scanning. A FileSystemWatcher raises
 * Changed events while a background loop compares the top-level file list every second; both feed
 * OnItemChanged, which drops folders, shortcuts and hidden files and sorts by extension.
 * Extensions outside both the scan list and the ignore list are recorded as SafeFile rows once
 * they open; scan-list files get a task that waits until no other handle holds them, stores a
 * NewFile row in SQLite and enqueues an FsOperation on FileQueue. Watch must run before Stop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ActiveProtect.Common;
using ActiveProtect.Common.SqlModel;
using ActiveProtect.SqlLite;
using AbLog;

namespace ActiveProtect.Filesystem.Watcher
{
    public class DirectoryWatcher
    {
        private FileSystemWatcher _watcher;
        private CancellationTokenSource _polling;
        private readonly string _path;
        /// <summary>
        /// Extensions without the dot, matched case-insensitively by ShouldFileBeScanned; "partial"
        /// sends names such as "setup.exe.partial" to WaitForCompleteCopy, which stores the name
        /// without that suffix.
        /// </summary>
        private List<string> FilesToScan = new List<string>(new[] { "zip", "docx", "doc", "docm", "pdf", "rar", "tar", "scr", "apk", "xls", "xlsx", "ppt", "pptx", "exe", "msi", "dmg", "vcs", "odt", "ods", "odp", "odg", "partial" });
        /// <summary>
        /// Checked only for extensions outside FilesToScan, with an exact, case-sensitive match, so
        /// "setup.TMP" is not ignored and becomes a SafeFile.
        /// </summary>
        private List<string> FilesToIgnore = new List<string>(new[] { "tmp", "crdownload", "part" });
        /// <summary>
        /// Also matched exactly and case-sensitively, so "report.DOCX" gets no Office wait task and
        /// takes the ordinary scan branch instead.
        /// </summary>
        private List<string> MsOfficeExtensions = new List<string>(new[] { "docx", "xlsx", "pptx" });
        public DirectoryWatcher(string path)
        {
            _path = path;
        }
        public DateTime LastRead { get; private set; } = DateTime.MinValue;
        public void Watch()
        {
            // Only Changed is subscribed, so a new file is reported here once its size or
            // timestamps change, and otherwise by the polling loop.
            _watcher = new FileSystemWatcher
            {
                Path = _path,
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.Size | NotifyFilters.LastWrite | NotifyFilters.LastAccess,
                Filter = "*.*"
            };
            _watcher.Changed += OnItemChanged;
            _watcher.EnableRaisingEvents = true;
            Log.Instance.Info($"Waiting for files on {_path}");
            // The polling loop runs alongside the watcher to catch files the Changed event misses.
            // Such a file can be handled twice. Stop ends it.
            _polling = new CancellationTokenSource();
            var token = _polling.Token;
            Task.Factory.StartNew(() =>
            {
                CheckFolderForNewFiles(_path, token);
            });
        }

        public void Stop()
        {
            // The loop sees the cancellation after its current one-second sleep. Calling Stop
            // before Watch throws, since both fields are still null.
            _polling.Cancel();
            _watcher.EnableRaisingEvents = false;
            _watcher.Dispose();
        }

        /// <summary>
        /// Called on watcher threads and from the polling loop with a null sender, possibly at the
        /// same time for one file.
        /// </summary>
        private void OnItemChanged(object sender, FileSystemEventArgs e)
        {
            _watcher.EnableRaisingEvents = false;
            _watcher.EnableRaisingEvents = true;
                try
                {
                    if (!File.Exists(e.FullPath))
                        return;
                    var attr = File.GetAttributes(e.FullPath);
                    var extension = Path.GetExtension(e.Name);
                if (extension != null) {
                    if (attr.HasFlag(FileAttributes.Directory) || extension.ToLower().Contains("lnk") )
                    {

                        _watcher.EnableRaisingEvents = true;
                        return;
                    }
                }
                Log.Instance.Info($"Found new file {e.Name}");
                // Office files get their own wait task here (it also serves their hidden "~$" lock
                // files), so the scan branch below starts none for them.
                if (MsOfficeExtensions.Contains(extension.Replace(".", "")))
                    Task.Factory.StartNew(() =>
                    {
                        WaitForFinishAsync(e);
                    });
                // Because equality is used, it matches only when Hidden is the single attribute set.
                if (new FileInfo(e.FullPath).Attributes == FileAttributes.Hidden)
                    return;
                // Examples: "a.PDF" is in the scan list and gets a wait task below; "a.tmp" is
                // ignored; "a.txt" or a name with no extension (extension "") is neither, so it is
                // recorded as a SafeFile.
                if (!ShouldFileBeScanned(extension))
                {
                    if (FilesToIgnore.Contains(extension.Replace(".", "")))
                        return;

                    var safeFile = new SafeFile(e.FullPath, DateTime.Now, e.Name, DateTime.Now, "");
                    try
                    {
                        try
                        {
                            // The open (read-write, others may only read) fails while a writer
                            // holds the file; then it is not recorded now, and only a later
                            // Changed event can record it.
                            using (new FileStream(e.FullPath, FileMode.Open))
                            {

                            }
                            SqLiteAccess.Instance.WriteOrUpdateSafeFile(safeFile);
                            Log.Instance.Info($"New file {e.Name} marked as SafeFile");
                        }
                        catch (Exception)
                        {
                            Log.Instance.Info($"New file {e.Name} still in Download");
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Instance.Debug(ex);
                        return;
                    }
                }
                else if (!MsOfficeExtensions.Contains(extension.Replace(".", "")))
                {
                    Task.Factory.StartNew(() =>
                    {
                        WaitForFinishAsync(e);
                    });
                }


            }
                catch (Exception ex)
                {
                    Log.Instance.Info(ex);
                }

                finally
                {
                    _watcher.EnableRaisingEvents = true;
                }

                Log.Instance.Info("Waiting for new files");
        }

        /// <summary>
        /// Only top-level files are listed, and lists are compared only when their counts differ:
        /// {a, b} then {a, c} has equal counts, so c is not reported; {a} then {a, b} yields b. A
        /// pass that only removes files just replaces the snapshot.
        /// </summary>
        private  void CheckFolderForNewFiles(string path, CancellationToken token)
        {
            var actualContent = Directory.GetFiles(path).ToList();
            while (!token.IsCancellationRequested)
            {
                Thread.Sleep(1000);
                if (token.IsCancellationRequested)
                    return;
                var newContent = Directory.GetFiles(path).ToList();

                if (actualContent.Count != newContent.Count)
                {
                    var addedFiles = newContent.Except(actualContent).ToList();
                    foreach (var file in addedFiles)
                    {
                        // FullPath of these arguments is the directory joined with the name, the
                        // same shape the watcher produces.
                        this.OnItemChanged(null, new FileSystemEventArgs(WatcherChangeTypes.Changed, Path.GetDirectoryName(file), Path.GetFileName(file)));
                    }
                    actualContent = newContent;
                }
            }
        }
    

        /// <summary>
        /// WaitForCompleteCopy returns true on every path that ends normally, so stored stays false
        /// only after the caught exception.
        /// </summary>
        private async void WaitForFinishAsync(FileSystemEventArgs e)
        {
            var fullPath = e.FullPath;
            var stored = false;
            try{
                stored = await WaitForCompleteCopy(e);
            }
            catch (UnauthorizedAccessException)
            {
            }
            // WaitForCompleteCopy stores the file once it is complete; only a file it could not
            // open is stored here, and an Office document not even then.
            if (!stored && !MsOfficeExtensions.Contains(Path.GetExtension(e.Name).Replace(".", "")))
            {
                StoreNewFile(fullPath, e.Name);
            }
            Log.Instance.Info($"New file {e.Name} added to queue");
        }

        /// <summary>
        /// The row is written first and the file enqueued only if that succeeds, so each queued
        /// FsOperation carries a NewFile with its database Id.
        /// </summary>
        private void StoreNewFile(string fullPath, string name)
        {
            var info = new FileInfo(fullPath);
            // The creation time goes through a string and back, using the current culture and
            // dropping fractions of a second.
            var newFile = new NewFile(info.FullName, name, DateTime.Parse(info.CreationTime.ToString()));
            try
            {
                newFile.Id = SqLiteAccess.Instance.WriteOrUpdateNewFile(newFile);
            }
            catch (Exception ex)
            {
                Log.Instance.Error(ex);
                return;
            }
           
            FileQueue.Instance.NewFileQueue.Enqueue(new FsOperation(fullPath, newFile));
        }

        /// <summary>
        /// Contains no await, so it blocks the calling task's thread, five-second sleeps included,
        /// and returns an already completed task.
        /// </summary>
        private async Task<bool> WaitForCompleteCopy(FileSystemEventArgs e)
        {
            var finfo = new FileInfo(e.FullPath);
            // For Office names "~$" is removed and the first listed path containing the rest is
            // used: "~$report.docx" becomes "report.docx", and since Contains matches substrings,
            // "myreport.docx" also matches if listed first.
            if (MsOfficeExtensions.Contains(Path.GetExtension(e.Name).Replace(".", "")))
            {
                var paths = Directory.GetFiles(Path.GetDirectoryName(e.FullPath));
                var temp = e.Name.Replace("~$", "");
                foreach (var path in paths)
                {
                    if (path.Contains(temp) && File.Exists(path))
                    {
                        finfo = new FileInfo(path);
                        break;
                    }
                }
            }

            if (e.Name.Contains("partial"))
            {
                try
                {
                    // "setup.exe.partial" gives "setup.exe", stored without waiting;
                    // "my.app.exe.partial" gives "my.app". A name with no dot throws on
                    // tempList[1], is caught and nothing is stored, yet true is still returned.
                    var tempList = e.Name.Split('.');
                    var filename = tempList[0] + "." + tempList[1];
                    var fullPath = Path.Combine(Path.GetDirectoryName(e.FullPath) + "\\" + filename);
                    StoreNewFile(fullPath, filename);
                    return true;
                }
                catch (Exception)
                {

                }
                return true;
            }
            // Retries every five seconds for as long as the exclusive open in IsFileLocked fails,
            // with no cap on the number of tries.
            while (IsFileLocked(finfo))
            {
                Console.WriteLine(e.Name + ": Copyprocess ongoing");
                Thread.Sleep(5000);
            }
            Console.WriteLine("Done! --> " + finfo.CreationTime);
            StoreNewFile(finfo.FullName, finfo.Name);
            return true;
        }


        /// <summary>
        /// Dots are stripped and both sides lowercased, so ".Docx" matches "docx"; an empty
        /// extension matches nothing.
        /// </summary>
        private bool ShouldFileBeScanned(string extension)
        {
            foreach (var fileExtension in FilesToScan)
            {
                if (fileExtension.ToLower().Equals(extension.ToLower().Replace(".", "")))
                    return true;
            }
            return false;
        }

        protected virtual bool IsFileLocked(FileInfo file)
        {
            FileStream stream = null;

            try
            {
                // FileShare.None fails with an IOException while any other handle is open, which
                // is how an ongoing copy shows up. UnauthorizedAccessException is not an
                // IOException, so it passes through to WaitForFinishAsync.
                stream = file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }
            catch (FileNotFoundException)
            {
                //the file no longer exists: there is nothing to wait for
                return false;
            }
            catch (DirectoryNotFoundException)
            {
                return false;
            }
            catch (IOException)
            {
                //the file is unavailable because it is:
                //still being written to
                //or being processed by another thread
                return true;
            }
            finally
            {
                stream?.Close();
            }

            //file is not locked
            return false;
        }
    }
}
