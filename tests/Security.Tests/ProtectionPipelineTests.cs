/*
 * Drives the protection pipeline end to end. Files moved into a watched folder are picked up by
 * the directory watcher and queued. They are then checked against the scan service from the class
 * fixture, stored in the SQLite tables, written to the list files in app data and reported through
 * IProgress recorders. The queues, Configuration and database are static singletons, so tests
 * restore Configuration values and stop watchers and checker threads in finally blocks. The work
 * runs on background threads, so each outcome is polled with WaitFor before it is asserted.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ActiveProtect.Common;
using ActiveProtect.Common.SqlModel;
using ActiveProtect.Filesystem;
using ActiveProtect.Filesystem.Checker;
using ActiveProtect.Filesystem.Watcher;
using ActiveProtect.Model;
using ActiveProtect.SqlLite;
using Xunit;

namespace Security.Tests
{
    [Collection("AppData")]
    public class ProtectionPipelineTests : IClassFixture<ScanServiceFixture>
    {
        private readonly ScanServiceFixture _service;

        public ProtectionPipelineTests(ScanServiceFixture service)
        {
            _service = service;
            // Configuration is static, so this value also holds for every later test in the run.
            Configuration.NewFileThreadSleep = 200;
            // Each DirectoryWatcher keeps a pool thread for its polling loop, and a recorded file
            // that does not exist yet keeps another one waiting: give the pool room for them.
            ThreadPool.SetMinThreads(32, 32);
            TestFolders.Database();
        }

        /// <summary>
        /// An IProgress&lt;T&gt; that only records what it is given. The ConcurrentQueue lets
        /// pipeline threads enqueue while the test thread reads.
        /// </summary>
        private class Recorder<T> : IProgress<T>
        {
            public readonly ConcurrentQueue<T> Reported = new ConcurrentQueue<T>();
            public void Report(T value) => Reported.Enqueue(value);
        }

        /// <summary>
        /// Polls every 100 ms up to 150 times, about 15 s in all. It then checks once more, so the
        /// assertion reflects the final state, and the message names what was awaited.
        /// </summary>
        private static void WaitFor(Func<bool> condition, string what)
        {
            for (var i = 0; i < 150 && !condition(); i++) Thread.Sleep(100);
            Assert.True(condition(), "timed out waiting for " + what);
        }

        /// <summary>
        /// Every entry must be a SqlEntry, or the cast throws during enumeration.
        /// </summary>
        private static IEnumerable<string> Paths(List<IScannFile> files) => files.Cast<SqlEntry>().Select(f => f.Path);

        private static string[] List(string name) => File.ReadAllLines(Path.Combine(TestFolders.AppData, name));

        /// <summary>
        /// A file moved in raises no Changed event; the watcher's polling loop finds it once it
        /// has taken its first listing of the folder.
        /// </summary>
        private static void LetWatcherListFolder() => Thread.Sleep(1500);

        private static string WatchedFolder()
        {
            // A GUID subfolder per test keeps one test's watcher from seeing another test's files.
            var folder = Path.Combine(TestFolders.Downloads, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Writes the file elsewhere, then moves it into the watched folder in one step.
        /// </summary>
        private static string Download(string folder, string name, string content)
        {
            var path = Path.Combine(folder, name);
            // The source is first created under a GUID name outside the folder. After the move,
            // the watched folder only ever holds the finished file under its final name.
            File.Move(TestFolders.NewFile(Guid.NewGuid().ToString("N"), content), path);
            return path;
        }

        [Fact]
        public void FilesInAMonitoredFolderAreCheckedStoredListedAndReported()
        {
            var folder = WatchedFolder();
            var infected = new Recorder<InfectedFile>();
            var manager = DirectoryWatcherManager.Instance;
            // The manager takes its folders from Settings, so the list is set before Start.
            Settings.Instance.MonitoredDirectories = new List<MonitoredFolder> { new MonitoredFolder(folder, "Downloads") };
            manager.ProgressInfected = infected;
            manager.ProgressScanPerformed = new Recorder<IScannFile>();
            manager.Start();
            // Without this pause, the first file could arrive before the watcher's first listing
            // and go unseen.
            LetWatcherListFolder();
            try
            {
                // One download after the other: FileQueue's queues are plain Queue<T>s, which two
                // files recorded at the same moment can corrupt.
                var badContent = TestFolders.NewFile("trojan-content", "pipeline bad");
                // The fixture is given the expected content before the matching file is moved in.
                _service.List("bad.txt", badContent);
                var bad = Download(folder, "trojan.exe", "pipeline bad");
                WaitFor(() => Paths(SqLiteAccess.Instance.SelectInfectedFiles()).Contains(bad), "the infected file");
                var goodContent = TestFolders.NewFile("setup-content", "pipeline good");
                _service.List("good.txt", goodContent);
                var good = Download(folder, "setup.exe", "pipeline good");
                WaitFor(() => Paths(SqLiteAccess.Instance.SelectSafeFiles()).Contains(good), "the safe file");
                // Each outcome has its own list: infected.cry for the infected file and
                // scanned.cry for the safe one.
                Assert.Contains(bad, List("infected.cry"));
                Assert.Contains(good, List("scanned.cry"));
                // The infected report carries a link to a report page.
                Assert.Contains(infected.Reported, file => file.Path == bad && file.VirusTotalLink.Contains("/report/"));
                // Once the file is judged infected, its path no longer remains in the new-file
                // table.
                Assert.DoesNotContain(bad, Paths(SqLiteAccess.Instance.SelectNewFiles()));
            }
            finally
            {
                // This runs in finally so the watcher threads stop even when an assertion fails.
                manager.StopEverything();
            }
        }

        [Fact]
        public void ProbablyCleanIsUploadedAndUnavailableStaysNew()
        {
            var scans = new Recorder<IScannFile>();
            // This checker works on FileQueue directly, and the items below are enqueued by hand
            // rather than by a watcher.
            var checker = new QueueChecker(new Recorder<InfectedFile>(), scans, "1.0", false);
            var scanUrl = Configuration.ObrotiaActiveProtectScanUrl;
            try
            {
                var unknown = TestFolders.NewFile("unknown-tool.exe", "probably clean content");
                var record = new NewFile(unknown, "unknown-tool.exe", DateTime.Now);
                record.Id = SqLiteAccess.Instance.WriteOrUpdateNewFile(record);
                // The stored record's Id travels with the queue item, which links the item to its
                // row.
                FileQueue.Instance.NewFileQueue.Enqueue(new FsOperation(unknown, record));

                // The file ends up in ProbablyClean. Its row still shows Uploaded 0, while the
                // fixture's data folder now holds uploaded.txt.
                WaitFor(() => FileQueue.Instance.ProbablyClean.Any(op => op.Path == unknown), "the probably-clean queue");
                Assert.Equal(0, SqLiteAccess.Instance.SelectNewFile(record.Id).Uploaded);
                Assert.True(File.Exists(Path.Combine(_service.DataFolder, "uploaded.txt")));

                // Points the scan URL at a local address the check is expected not to reach.
                Configuration.ObrotiaActiveProtectScanUrl = "http://127.0.0.1:9/api.php?method=activeProtectScanFileByHash&hashfile=";
                var offline = TestFolders.NewFile("offline-tool.exe", "offline content");
                var offlineRecord = new NewFile(offline, "offline-tool.exe", DateTime.Now);
                offlineRecord.Id = SqLiteAccess.Instance.WriteOrUpdateNewFile(offlineRecord);
                FileQueue.Instance.NewFileQueue.Enqueue(new FsOperation(offline, offlineRecord));

                WaitFor(() => scans.Reported.Any(file => ((NewFile)file).Path == offline), "the unavailable check");
                // When the check cannot reach the service, the file stays a NewFile and its row is
                // marked Uploaded -1.
                Assert.IsType<NewFile>(SqLiteAccess.Instance.GetFileByPath(offline));
                Assert.Equal(-1, SqLiteAccess.Instance.SelectNewFile(offlineRecord.Id).Uploaded);
            }
            finally
            {
                // The URL is restored in finally because Configuration is shared with every later
                // test.
                Configuration.ObrotiaActiveProtectScanUrl = scanUrl;
                checker.KillAllScannningThreads();
            }
        }

        [Fact]
        public void ProbablyCleanFileWhoseCheckFailsStaysQueued()
        {
            var scanUrl = Configuration.ObrotiaActiveProtectScanUrl;
            var file = TestFolders.NewFile("failing-check.exe");
            var record = new NewFile(file, "failing-check.exe", DateTime.Now);
            record.Id = SqLiteAccess.Instance.WriteOrUpdateNewFile(record);
            // The file is put on ProbablyClean before the checker is created.
            FileQueue.Instance.ProbablyClean.Enqueue(new FsOperation(file, record));
            // A URL scheme that no request handler knows makes the check fail.
            Configuration.ObrotiaActiveProtectScanUrl = "unknown-scheme://scan/";
            // Starts as null so that finally can skip the kill if the constructor throws.
            QueueChecker checker = null;
            try
            {
                checker = new QueueChecker(new Recorder<InfectedFile>(), new Recorder<IScannFile>(), "1.0", false);
                // After the failed check, the item is still in the queue rather than dropped.
                Assert.Contains(FileQueue.Instance.ProbablyClean.ToArray(), op => op.Path == file);
            }
            finally
            {
                Configuration.ObrotiaActiveProtectScanUrl = scanUrl;
                checker?.KillAllScannningThreads();
            }
        }

        [Fact]
        public void WatcherIgnoresTemporaryFilesQueuesArchivesAndStoresOtherFilesAsSafe()
        {
            var folder = WatchedFolder();
            // One DirectoryWatcher runs alone, without the manager or a checker, so the results
            // stop at the database and the queue.
            var watcher = new DirectoryWatcher(folder);
            watcher.Watch();
            LetWatcherListFolder();
            try
            {
                // The .tmp file is moved in first; the test later asserts that it was never
                // recorded.
                var temporary = Download(folder, "download.tmp", "temporary");
                var text = Download(folder, "readme.txt", "text");
                // A plain text file goes straight to the safe table.
                WaitFor(() => Paths(SqLiteAccess.Instance.SelectSafeFiles()).Contains(text), "the safe text file");
                var archive = Download(folder, "archive.zip", "archive");
                // An archive is queued for checking and recorded as a NewFile.
                WaitFor(() => FileQueue.Instance.NewFileQueue.ToArray().Any(op => op.Path == archive), "the queued archive");
                Assert.IsType<NewFile>(SqLiteAccess.Instance.GetFileByPath(archive));
                // The .partial name is cut to its first two parts and recorded in its folder
                // (the code joins them with a backslash, which MONO_IOMAP maps).
                Download(folder, "movie.zip.partial", "partial");
                var cut = Path.Combine(folder, "movie.zip");
                WaitFor(() => Paths(SqLiteAccess.Instance.SelectNewFiles()).Contains(cut), "the cut .partial name");
                Assert.Null(SqLiteAccess.Instance.GetFileByPath(temporary));

                // A download deleted while still being written ends the wait for it.
                var cancelled = Path.Combine(folder, "cancelled.zip");
                // FileShare.Delete lets the delete below succeed while this handle still holds the
                // file open.
                using (new FileStream(cancelled, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.Delete))
                {
                    // The file is held open long enough for the polling loop to find it and start
                    // waiting on it.
                    Thread.Sleep(1500);
                    File.Delete(cancelled);
                }
                // The path being recorded as new shows that the wait ended once the file was gone.
                WaitFor(() => Paths(SqLiteAccess.Instance.SelectNewFiles()).Contains(cancelled), "the end of the wait");
            }
            finally
            {
                watcher.Stop();
                // Creating the cut name that the watcher recorded lets any wait for that file end
                // after the test.
                File.WriteAllText(Path.Combine(folder, "movie.zip"), "done");
            }
        }
    }
}
