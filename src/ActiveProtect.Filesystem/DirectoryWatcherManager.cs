/*
 * Sets up file monitoring. Start reads the monitored folders from Settings.Instance, creates and
 * starts a DirectoryWatcher for each folder that exists, and then creates the QueueChecker with
 * the two progress objects and the program version. StopEverything stops and removes every watcher
 * and kills the checker's scanning threads. ProgressInfected and ProgressScanPerformed must be set
 * before Start, because their values are passed only once, into the QueueChecker constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using ActiveProtect.Common.SqlModel;
using ActiveProtect.Filesystem.Checker;
using ActiveProtect.Filesystem.Watcher;
using ActiveProtect.Model;
using AbLog;

namespace ActiveProtect.Filesystem
{
    /// <summary>
    /// Starts one DirectoryWatcher per monitored folder of the settings and the QueueChecker that
    /// checks what they record, reporting to the two progress objects.
    /// </summary>
    public class DirectoryWatcherManager
    {
        private static DirectoryWatcherManager _instance;
        private readonly List<DirectoryWatcher> _watchers = new List<DirectoryWatcher>();
        private QueueChecker _queueChecker;

        public static DirectoryWatcherManager Instance => _instance ?? (_instance = new DirectoryWatcherManager());

        public IProgress<InfectedFile> ProgressInfected { get; set; }
        public IProgress<IScannFile> ProgressScanPerformed { get; set; }

        public void Start()
        {
            foreach (var folder in Settings.Instance.MonitoredDirectories)
            {
                // A blank path or a folder that no longer exists is logged and skipped, so the
                // other folders are still watched.
                if (string.IsNullOrWhiteSpace(folder.Path) || !Directory.Exists(folder.Path))
                {
                    Log.Instance.Info("Monitored folder missing: " + folder.Path);
                    continue;
                }
                var watcher = new DirectoryWatcher(folder.Path);
                watcher.Watch();
                _watchers.Add(watcher);
            }

            var version = Assembly.GetEntryAssembly()?.GetName().Version?.ToString(2) ?? "1.0";
            _queueChecker = new QueueChecker(ProgressInfected, ProgressScanPerformed, version, false);
        }

        public void StopEverything()
        {
            _watchers.ForEach(watcher => watcher.Stop());
            _watchers.Clear();
            // The null check lets StopEverything run before Start or twice in a row.
            _queueChecker?.KillAllScannningThreads();
            _queueChecker = null;
        }
    }
}
