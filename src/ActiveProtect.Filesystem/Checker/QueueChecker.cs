/*
 * Runs downloaded files through the singleton FileQueue queues and the SQLite tables to a verdict.
 * A dedicated thread drains the new-file queue. Each file with a valid signature from an accepted
 * publisher is stored as safe at once; any other file is checked with the VirusTotal service, and
 * EvaluateResult then moves its record to the safe or infected table, uploads it, or parks it in
 * the probably-clean queue. A 3.5-minute timer reprocesses the probably-clean queue the same way,
 * and a 2-hour timer rescans stored safe and infected files and swaps their records when the
 * verdict changes. Infected files and finished scans are reported through the two IProgress
 * callbacks, and KillAllScannningThreads stops the thread and both timers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using AbLog;
using ActiveProtect.Common;
using ActiveProtect.Common.SqlModel;
using ActiveProtect.Common.Webservice;
using ActiveProtect.Filesystem.Watcher;
using ActiveProtect.SqlLite;
using ActiveProtect.SqlLite.ApplicationData;
using ActiveProtect.VirusTotal.AlnetorInterface;
using Timer = System.Timers.Timer;

namespace ActiveProtect.Filesystem.Checker
{
    public class QueueChecker
    {
        private readonly Thread _infectedFileQueue;

        /// <summary>
        /// sends the <see cref="FileQueue.NewFileQueue"/> to the <see cref="VirusTotalCheck"/>
        /// </summary>
        private readonly Thread _newFileQueueThread;

        private readonly Thread _probablyCleanFileQueueThread;

        private readonly Thread _reScanThread;

        private readonly Timer _probablyCleanReScanTimer = new Timer();

        private readonly Timer _reScanTimer = new Timer();

        /// <summary>
        /// Interface to communicate with the webservice
        /// </summary>
        private readonly VirusTotalCheck _virusTotal;

        private readonly IProgress<InfectedFile> _progress;
        private readonly IProgress<IScannFile> _progressScanPerformed;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="progressInfected">Interface to response infected files to UI</param>
        /// <param name="scanPerformed">Interface to response scandone files to UI</param>
        public QueueChecker(IProgress<InfectedFile> progressInfected , IProgress<IScannFile> scanPerformed , string version, bool shop)
        {
            _virusTotal = new VirusTotalCheck(version, shop);
            _progress = progressInfected;
            _progressScanPerformed = scanPerformed;

            // The thread loops for the object's lifetime, so it is started first and new-file
            // processing begins before the slower startup passes below.
            _newFileQueueThread = new Thread(CheckNewFileQueue);
            _newFileQueueThread.SetApartmentState(ApartmentState.STA);
            _newFileQueueThread.Start();

            _probablyCleanReScanTimer.Elapsed += CheckProbablyCleanFileQueue;
            // 0 days, 0 hours, 3 minutes, 30 seconds gives 210,000 ms between passes over the
            // probably-clean queue.
            _probablyCleanReScanTimer.Interval = (new TimeSpan(0,0,3,30)).TotalMilliseconds;
            _probablyCleanReScanTimer.Enabled = true;
            // This first pass runs synchronously on the constructing thread, so the constructor
            // does not return until every queued probably-clean file has been checked, including
            // the network calls.
            CheckProbablyCleanFileQueue(null, null);

            _reScanTimer.Elapsed += RescanFiles;
            // Two hours gives 7,200,000 ms between rescans of stored safe and infected files.
            _reScanTimer.Interval = (new TimeSpan(0, 2, 0, 0)).TotalMilliseconds;
            _reScanTimer.Enabled = true;

            // Unlike the probably-clean pass, the first rescan is pushed to the thread pool so the
            // constructor does not wait for it.
            Task.Run(() => RescanFiles(null,null));
        }

        /// <summary>
        /// reScans saved infected files if they are clean. After the ScanDate + 2 hours
        /// reScans saved safe files twice 10 hours after the DownloadDate. Every two Hours
        /// </summary>
        /// <param name="elapsedEventArgs"></param>
        private void RescanFiles(object sender , ElapsedEventArgs elapsedEventArgs)
        {
            Log.Instance.Info("Running: RescanFiles()");

            List<IScannFile> savedSafeFiles;
            List<IScannFile> savedInfectedFiles;
            try
            {
                // Both lists are read before any rescanning, so records written during this pass
                // are not picked up until the next run.
                savedInfectedFiles = SqLiteAccess.Instance.SelectInfectedFiles();
                savedSafeFiles = SqLiteAccess.Instance.SelectSafeFiles();
            }
            catch (Exception)
            {
                // A failed read is treated as a damaged database: it is dropped and recreated, and
                // the exception is rethrown to the timer or task that invoked this method.
                SqLiteAccess.Instance.DropAndCreateDb();
                throw;
            }
           

            // A safe file qualifies once ten hours have passed since its download and it has fewer
            // than two scans. Example: downloaded at 08:00 with 0 scans, it is rescanned on the
            // first run after 18:00 (scans become 1), then on the next run (scans become 2), and
            // after that the filter skips it.
            foreach (var savedSafeFile in savedSafeFiles.Where(safeFile => 
                                                                    DateTime.Now > ((SafeFile)safeFile).DownloadDate.AddHours(10) && 
                                                                    ((SafeFile)safeFile).NumberOfScans < 2 ))
            {
                try
                {
                    //if the file was deleted
                    var safeFile = (SafeFile) savedSafeFile;
                    if (!File.Exists(safeFile.Path))
                    {
                        SqLiteAccess.Instance.DeleteSafeFile(safeFile.Path);
                        continue;
                    }

                    //upload file to VirusTotal
                    var vresult = _virusTotal.CheckFile(safeFile.Path);
                    // The incremented count is written back only in the Clean branch; an Infected
                    // verdict replaces the record, and any other status leaves the stored count
                    // unchanged.
                    safeFile.NumberOfScans++;
                    if (vresult.status.Equals(WebserviceResultStatus.Clean))
                    {
                        SqLiteAccess.Instance.UpdateSafeFileNumberOfScans(safeFile);
                    }
                    else if (vresult.status.Equals(WebserviceResultStatus.Infected))
                    {
                        SqLiteAccess.Instance.DeleteSafeFile(safeFile);
                        // The new infected record starts at 2, unlike the 1 used when a new file
                        // is first found infected.
                        SqLiteAccess.Instance.WriteOrUpdateInfectedFile(new InfectedFile(safeFile.Path, DateTime.Now,
                            2, safeFile.Filename, safeFile.DownloadDate, vresult.url));
                    }
                }
                catch (Exception)
                {
                    // ignored
                }
            }

            // A stored infected file qualifies while LastChecked is earlier than its download time
            // plus two hours and it has at most two scans. Example: downloaded at 08:00 and last
            // checked at 08:30, it is rescanned; after an Infected verdict LastChecked becomes the
            // current time, so once that is 10:00 or later the record is no longer selected.
            foreach (var savedInfectedFile in savedInfectedFiles.Where(infectedFile =>
                                                                            ((InfectedFile) infectedFile).LastChecked <
                                                                            ((InfectedFile) infectedFile).DownloadDate
                                                                            .AddHours(2) &&
                                                            !(((InfectedFile) infectedFile).NumberOfScans > 2)))
            {
                try
                {
                    //if the file was deleted
                    var infectedFile = (InfectedFile) savedInfectedFile;
                    if (!File.Exists(infectedFile.Path))
                    {
                        SqLiteAccess.Instance.DeleteInfectedFile(infectedFile.Path);
                        continue;
                    }

                    //upload file to VirusTotal
                    var vresult = _virusTotal.CheckFile(infectedFile.Path);
                    if (vresult.status.Equals(WebserviceResultStatus.Infected))
                    {
                        infectedFile.NumberOfScans++;
                        infectedFile.LastChecked = DateTime.Now;
                        SqLiteAccess.Instance.UpdateInfectedFile(infectedFile);
                        continue;
                    }
                    // A Clean verdict moves the record to the safe table with a scan count of 0.
                    // Any other status leaves the infected record untouched.
                    if (vresult.status.Equals(WebserviceResultStatus.Clean))
                    {
                        SqLiteAccess.Instance.DeleteInfectedFile(infectedFile);
                        SqLiteAccess.Instance.WriteOrUpdateSafeFile(new SafeFile(infectedFile.Path, DateTime.Now, infectedFile.Filename,
                            infectedFile.DownloadDate, vresult.url, 0));
                    }

                }
                catch (Exception)
                {
                    // ignored
                }
            }

            // Called for each of the three file types after both rescan passes have finished.
            OverlayFilePaths.Clean(FileType.SafeFile);
            OverlayFilePaths.Clean(FileType.NewFile);
            OverlayFilePaths.Clean(FileType.InfectedFile);
        }

        private void CheckProbablyCleanFileQueue(object sender, ElapsedEventArgs elapsedEventArgs)
        { 
            // The count is captured before the loop, so a file re-enqueued at the end of the queue
            // is not processed again in the same pass and the loop always terminates.
            for (int i = 0, count = FileQueue.Instance.ProbablyClean.Count; i < count; i++)
            {
                FsOperation top = FileQueue.Instance.ProbablyClean.Dequeue();
                // A vanished file only has its new-file record removed; it is not re-enqueued.
                if (!File.Exists(top.Path))
                {
                    SqLiteAccess.Instance.DeleteNewFile((NewFile) top.File);
                    continue;
                }

                WebserviceResult vresult;

                try
                {
                    // A file carrying a valid signature from an accepted publisher is stored as
                    // safe without asking the webservice. Its download date is used for both date
                    // fields and the url is empty.
                    if (CertCheck(top.Path))
                    {
                        var newFile = (NewFile) top.File;
                        SqLiteAccess.Instance.DeleteNewFile(newFile);
                        SqLiteAccess.Instance.WriteOrUpdateSafeFile(new SafeFile(newFile.Path, newFile.DownloadDate, newFile.Filename, newFile.DownloadDate, "", 0));
                        continue;
                    }
                }
                catch (Exception)
                {
                    //ignored
                }

                //upload file to VirusTotal
                try
                {
                    vresult = _virusTotal.CheckFile(top.Path);
                }
                catch (Exception)
                {
                    // checked again in the next pass
                    FileQueue.Instance.ProbablyClean.Enqueue(top);
                    continue;
                }
                // Every item handled here came from a new-file record, so the type is always
                // NewFile.
                EvaluateResult(vresult, FileType.NewFile, top.File);
            }
        }

        /// <summary>
        /// checks if file is singed by Alnetor or Fabrikam with a certificate that chains to a trusted root
        /// and a signature that is valid over the file's content
        /// </summary>
        /// <param name="path"></param>
        /// <returns>true if the file is signed else false</returns>
        private static bool CertCheck(string path)
        {
            try
            {
                // The Authenticode check over the file content runs first, so a certificate copied
                // into a tampered file is never accepted on its subject alone.
                if (!SignatureIsValid(path))
                {
                    return false;
                }
                // CreateFromSignedFile reads the signer certificate embedded in the file; it
                // throws for unsigned files, which the catch turns into false.
                X509Certificate2 certificate = new X509Certificate2(X509Certificate.CreateFromSignedFile(path));
                X509Chain chain = new X509Chain();
                // This OID is the code-signing extended key usage, so the chain only builds for
                // certificates issued for signing code.
                chain.ChainPolicy.ApplicationPolicy.Add(new Oid("1.3.6.1.5.5.7.3.3"));
                if (!chain.Build(certificate))
                {
                    return false;
                }
                // The subject is matched by substring, so any subject that contains either name
                // passes.
                return certificate.Subject.Contains("Alnetor") || certificate.Subject.Contains("Fabrikam");
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// GUID that selects the generic Authenticode verification action of WinVerifyTrust.
        /// </summary>
        private static readonly Guid VerifyActionGenericVerifyV2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

        /// <summary>
        /// Managed mirror of the native file-info structure; Sequential layout and Unicode
        /// marshalling make FilePath a wide-character string pointer in unmanaged memory.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class WinTrustFileInfo
        {
            /// <summary>
            /// The native API reads this size field to recognise the structure, so it is computed
            /// from the marshalled layout rather than hard-coded.
            /// </summary>
            public int Size = Marshal.SizeOf(typeof(WinTrustFileInfo));
            public string FilePath;
            public IntPtr File = IntPtr.Zero;
            public IntPtr KnownSubject = IntPtr.Zero;
        }

        [StructLayout(LayoutKind.Sequential)]
        private class WinTrustData
        {
            public int Size = Marshal.SizeOf(typeof(WinTrustData));
            public IntPtr PolicyCallbackData = IntPtr.Zero;
            public IntPtr SipClientData = IntPtr.Zero;
            public int UiChoice = 2; // WTD_UI_NONE
            /// <summary>
            /// Revocation is not checked, so a revoked but otherwise valid signature still passes.
            /// </summary>
            public int RevocationChecks = 0; // WTD_REVOKE_NONE
            public int UnionChoice = 1; // WTD_CHOICE_FILE
            /// <summary>
            /// Pointer to the unmanaged WinTrustFileInfo block prepared in SignatureIsValid; it
            /// must stay allocated for the duration of the call.
            /// </summary>
            public IntPtr FileInfo;
            public int StateAction = 0; // WTD_STATEACTION_IGNORE
            public IntPtr StateData = IntPtr.Zero;
            public IntPtr UrlReference = IntPtr.Zero;
            public int ProvFlags = 0;
            public int UiContext = 0;
            public IntPtr SignatureSettings = IntPtr.Zero;
        }

        [DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
        private static extern int WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid action, WinTrustData data);

        /// <summary>
        /// verifies the file's Authenticode signature over its content (WinVerifyTrust)
        /// </summary>
        private static bool SignatureIsValid(string path)
        {
            // The file info is copied into unmanaged memory so that the FileInfo pointer can refer
            // to it.
            var fileInfo = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WinTrustFileInfo)));
            // fDeleteOld is false because the block is freshly allocated and holds no earlier
            // structure to free.
            Marshal.StructureToPtr(new WinTrustFileInfo { FilePath = path }, fileInfo, false);
            try
            {
                // WinVerifyTrust returns 0 only when the signature is present and verifies over
                // the file content; every nonzero result counts as invalid.
                return WinVerifyTrust(IntPtr.Zero, VerifyActionGenericVerifyV2, new WinTrustData { FileInfo = fileInfo }) == 0;
            }
            finally
            {
                // DestroyStructure frees the unmanaged copy of the FilePath string before the
                // block itself is released; skipping it would leak that string on every call.
                Marshal.DestroyStructure(fileInfo, typeof(WinTrustFileInfo));
                Marshal.FreeHGlobal(fileInfo);
            }
        }

        private void CheckNewFileQueue()
        {
            // The loop never exits on its own; it ends only when KillAllScannningThreads aborts
            // the thread.
            while (true)
            {
                // As in the probably-clean pass, the count is taken up front, so files enqueued
                // during the pass wait for the next iteration.
                for (int i = 0, count = FileQueue.Instance.NewFileQueue.Count; i < count; i++)
                {
                    FsOperation top = FileQueue.Instance.NewFileQueue.Dequeue();
                    if (!File.Exists(top.Path))
                    {
                        SqLiteAccess.Instance.DeleteNewFile((NewFile) top.File);
                        continue;
                    }

                    WebserviceResult vresult;

                    try
                    {
                        if (CertCheck(top.Path))
                        {
                            var newFile = (NewFile) top.File;
                            SqLiteAccess.Instance.DeleteNewFile(newFile);
                            // Only InvalidDataException is swallowed here; any other write failure
                            // reaches the outer catch and the file goes on to the VirusTotal
                            // check.
                            try
                            {
                                SqLiteAccess.Instance.WriteOrUpdateSafeFile(new SafeFile(newFile.Path, newFile.DownloadDate,
                                    newFile.Filename, newFile.DownloadDate, "", 0));
                            }
                            catch (InvalidDataException)
                            {
                            }
                            continue;
                        }
                    }
                    catch (Exception)
                    {
                        //ignored
                    }

                    //upload file to VirusTotal
                    try
                    {
                        vresult = _virusTotal.CheckFile(top.Path);
                    }
                    catch (Exception)
                    {
                        // ignored
                        vresult = new WebserviceResult("","","", "");
                    }
                    EvaluateResult(vresult, FileType.NewFile, top.File);
                }

                // Sleeping between passes keeps an empty queue from spinning the thread.
                Thread.Sleep(Configuration.NewFileThreadSleep);

                //always look if there are new files in the sql-table newFiles.
                //reason: while the app is runnig, some files could miss the condition to be added (i.e. race condition)
                var newFileList = SqLiteAccess.Instance.SelectNewFiles();
                if (newFileList.Count != 0)
                {
                    foreach (NewFile file in newFileList.Cast<NewFile>())
                    {
                        // Only records with Uploaded still at -1 are re-queued; EvaluateResult
                        // sets it to 0 after an upload, so uploaded files are not pulled back in.
                        // The path check avoids duplicate queue entries.
                        if (file.Uploaded == -1 &&
                            FileQueue.Instance.NewFileQueue.All(x => x.Path != file.Path))
                        {
                            FileQueue.Instance.NewFileQueue.Enqueue(new FsOperation(
                                file.Path, file));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// evaluate the result returned from the <see cref="VirusTotalCheck.CheckFile"/> and do something
        /// </summary>
        /// <param name="result">the webservice Result</param>
        /// <param name="filetype"></param>
        /// <param name="file">The SqlFile (can be NewFile,SafeFile,InfectedFile)</param>
        private void EvaluateResult(WebserviceResult result, FileType filetype, IScannFile file)
        {
            // An empty status is only logged; it matches none of the branches below unless one of
            // the status constants is itself empty, and the scan is then reported.
            if (result.status.Equals(""))
            {
                Log.Instance.Info("VirusTotal result is empty");
            }

            if (result.status.Equals(WebserviceResultStatus.Unavailable))
            {
                Log.Instance.Info("VirusTotal is unavailable");
            }
            else if (result.status.Equals(WebserviceResultStatus.Probablyclean))
            {
                // This branch and UploadAgain cast to NewFile without checking filetype; every
                // call in this class passes a NewFile.
                var nf = (NewFile) file;

                // filesize larger than x kByte?
                try
                {
                    // Integer division in kilobytes: a 1,049,600-byte file gives 1025 > 1024 and
                    // is stored as safe without upload, while 1,049,599 bytes gives 1024 and
                    // continues.
                    if (new FileInfo(nf.Path).Length/1024 > 1024)
                    {
                        StoreSafeFile(nf);
                        // This early return skips the scan-performed report at the end of the
                        // method.
                        return;
                    }

                    // Uploaded -1 means the file has not been sent yet; setting 0 and saving
                    // prevents a second upload and keeps the new-file thread from re-queuing it.
                    if (nf.Uploaded == -1)
                    {
                        //upload to VirusTotal
                        _virusTotal.UploadFile(nf.Path);
                        nf.Uploaded = 0;
                        SqLiteAccess.Instance.UpdateNewFile(nf);
                    }

                    // The path check keeps one probably-clean entry per file, since the timer pass
                    // can hand the same file back here repeatedly.
                    if (FileQueue.Instance.ProbablyClean.All(x => x.Path != nf.Path))
                    {
                        FileQueue.Instance.ProbablyClean.Enqueue(new FsOperation(nf.Path, file));
                    }

                    Log.Instance.Info(nf.Path + " is probably-clean");
                }
                catch (Exception)
                {
                    // Any failure, such as a missing file or an upload error, removes the new-file
                    // record, so the file is neither re-queued from the table nor reported as
                    // infected.
                    SqLiteAccess.Instance.DeleteNewFile(nf);
                }
            }
            else if (result.status.Equals(WebserviceResultStatus.Clean))
            {
                // Clean and Infected verdicts are stored only for new files; for other types the
                // method returns before the scan-performed report.
                if (filetype != FileType.NewFile) return;
                StoreSafeFile((NewFile) file);
                Log.Instance.Info(((NewFile) file).Path + " is clean");
            }
            else if (result.status.Equals(WebserviceResultStatus.Infected))
            {
                if (filetype != FileType.NewFile) return;
                var newFile = (NewFile) file;
                SqLiteAccess.Instance.DeleteNewFile(newFile);

                //save infected file
                InfectedFile sqlInfectedFile = new InfectedFile(newFile.Path, DateTime.Now, 1,
                    newFile.Filename, newFile.DownloadDate, result.url);

                // The UI is notified before the database write, so the report still happens if
                // that write throws InvalidDataException.
                _progress.Report(sqlInfectedFile);

                //save infected file
                try
                {
                    SqLiteAccess.Instance.WriteOrUpdateInfectedFile(sqlInfectedFile);
                    Log.Instance.Info(sqlInfectedFile.Path + " is infected");
                }
                catch (InvalidDataException)
                {
                }
            }
            else if (result.status.Equals(WebserviceResultStatus.NotValidHash))
            {
            }
            else if (result.status.Equals(WebserviceResultStatus.UploadAgain))
            {
                var nf = (NewFile) file;

                try
                {
                    // filesize not larger than x kByte?
                    if (new FileInfo(nf.Path).Length/1024 <= 1024)
                    {
                        //upload to VirusTotal
                        _virusTotal.UploadFile(nf.Path);
                        nf.Uploaded = 0;
                        SqLiteAccess.Instance.UpdateNewFile(nf);
                    }

                    if (FileQueue.Instance.ProbablyClean.All(x => x.Path != nf.Path))
                    {
                        FileQueue.Instance.ProbablyClean.Enqueue(new FsOperation(nf.Path, file));
                    }

                    Log.Instance.Info(nf.Path + " is probably-clean");
                }
                catch (Exception)
                {
                    SqLiteAccess.Instance.DeleteNewFile(nf);
                }
            }
            // Reached for every status except the early returns above, including empty,
            // unavailable and invalid-hash results.
            _progressScanPerformed.Report(file);
        }

        /// <summary>
        /// The new-file record is deleted before the safe record is written. If the write throws
        /// InvalidDataException, the file ends up in neither table.
        /// </summary>
        private void StoreSafeFile(NewFile nf, string url = "")
        {
            SqLiteAccess.Instance.DeleteNewFile(nf);
            try
            {
                SqLiteAccess.Instance.WriteOrUpdateSafeFile(new SafeFile(nf.Path,
                    DateTime.Now, nf.Filename, nf.DownloadDate, url, 0));
            }
            catch (InvalidDataException)
            {
            }
        }

        /// <summary>
        /// Stops all scanning helper threads
        /// Note: Do NOT call <see cref="System.Diagnostics.Process.Kill()"/> --> Deadlock
        /// </summary>
        public void KillAllScannningThreads()
        {
            // Abort ends the endless new-file loop wherever it currently is, including in the
            // middle of a database or webservice call.
            _newFileQueueThread.Abort();
            // Disposing the timers stops further Elapsed events; a pass that is already running is
            // not interrupted.
            _probablyCleanReScanTimer.Dispose();
            _reScanTimer.Dispose();
            if (_reScanThread != null) _reScanThread.Abort();
            if (_probablyCleanFileQueueThread != null) _probablyCleanFileQueueThread.Abort();
        }
    }
}
