/*
 * Tests the SQLite store of scanned files through one shared SqLiteAccess. A file is recorded as
 * new and later written as safe or infected. Each table has its list file in app data, and the
 * statistics group stored rows by download day. A path has to be deleted from NewFiles before it
 * is written to another table, because a path still waiting there is refused. The database lives
 * on across the class, so tests that count rows start with DropAndCreateDb.
 */
using System;
using System.IO;
using System.Linq;
using ActiveProtect.Common;
using ActiveProtect.Common.SqlModel;
using ActiveProtect.SqlLite;
using ActiveProtect.SqlLite.ApplicationData;
using Xunit;

namespace Security.Tests
{
    [Collection("AppData")]
    public class ScanDatabaseTests
    {
        /// <summary>
        /// Static, so every test in this class shares one database.
        /// </summary>
        private static readonly SqLiteAccess Db = TestFolders.Database();

        /// <summary>
        /// A list file that does not exist reads as empty instead of throwing.
        /// </summary>
        private static string[] List(string name) =>
            File.Exists(Path.Combine(TestFolders.AppData, name))
                ? File.ReadAllLines(Path.Combine(TestFolders.AppData, name))
                : new string[0];

        [Fact]
        public void NewFileMovesToSafeAndInfectedAndIsCountedAndListed()
        {
            Db.DropAndCreateDb();
            var now = DateTime.Now;
            var fresh = TestFolders.NewFile("download.exe");
            var safe = TestFolders.NewFile("safe.exe");
            var bad = TestFolders.NewFile("bad.exe");

            // The returned Id is the new row's key, which SelectNewFile looks up.
            var id = Db.WriteOrUpdateNewFile(new NewFile(fresh, "download.exe", now));
            Assert.Equal(fresh, Db.SelectNewFile(id).Path);
            Assert.IsType<NewFile>(Db.GetFileByPath(fresh));

            Db.WriteOrUpdateNewFile(new NewFile(safe, "safe.exe", now));
            // Removing the row from NewFiles first is the only order in which the safe write below
            // is accepted.
            Db.DeleteNewFile(safe);
            Db.WriteOrUpdateSafeFile(new SafeFile(safe, now, "safe.exe", now, "http://report/safe", 1));
            Db.WriteOrUpdateNewFile(new NewFile(bad, "bad.exe", now));
            Db.DeleteNewFile(bad);
            Db.WriteOrUpdateInfectedFile(new InfectedFile(bad, now, 1, "bad.exe", now, "http://report/bad"));

            // Only the file that was never judged remains new.
            Assert.Equal(new[] { fresh }, Db.SelectNewFiles().Cast<NewFile>().Select(f => f.Path));
            Assert.Equal("http://report/safe", Db.SelectSafeFiles().Cast<SafeFile>().Single().VirusTotalLink);
            Assert.Equal(bad, Db.SelectInfectedFilesForDownloadDate(now).Single().Path);
            Assert.IsType<SafeFile>(Db.GetFileByPath(safe));
            Assert.IsType<InfectedFile>(Db.GetFileByPath(bad));
            Assert.Null(Db.GetFileByPath(Path.Combine(TestFolders.Downloads, "unknown.exe")));
            // One row in each of the three tables, 3 in all.
            Assert.Equal(3, Db.CountAllEntries());

            var day = Db.SelectDownloadDataForStatistics().Single();
            // All three rows carry the same download date, so they form one day with 3 downloads.
            Assert.Equal(3, day.NumberOfDownloads);
            Assert.Equal(now.Date, day.DownloadDate.Date);
            var infected = Db.SelectInfectedDataForStatistics().Single();
            // Only infected rows enter this statistic, and there is one so far.
            Assert.Equal(1, infected.NumberOfDownloads);
            Assert.Equal(FileType.InfectedFile, infected.Filetype);
            // the same month of last year is not this month
            Db.WriteOrUpdateInfectedFile(new InfectedFile(TestFolders.NewFile("old.exe"), now, 1, "old.exe", now.AddYears(-1), ""));
            // The year-old infected row does not add a second entry.
            Assert.Single(Db.SelectInfectedDataForStatistics());

            // scanning.cry lists new files, scanned.cry safe ones and infected.cry infected ones.
            Assert.Contains(fresh, List("scanning.cry"));
            Assert.Contains(safe, List("scanned.cry"));
            Assert.Contains(bad, List("infected.cry"));
        }

        [Fact]
        public void SamePathIsRefusedAsAlreadyStored()
        {
            var path = TestFolders.NewFile("twice.exe");
            Db.WriteOrUpdateNewFile(new NewFile(path, "twice.exe", DateTime.Now));

            var newAgain = Assert.Throws<InvalidDataException>(() =>
                Db.WriteOrUpdateNewFile(new NewFile(path, "twice.exe", DateTime.Now)));
            // The refusal is an InvalidDataException whose message is "AlreadyStored".
            Assert.Equal("AlreadyStored", newAgain.Message);
            // A path still waiting in NewFiles is refused as safe and as infected.
            Assert.Throws<InvalidDataException>(() =>
                Db.WriteOrUpdateSafeFile(new SafeFile(path, DateTime.Now, "twice.exe", DateTime.Now, "")));
            Assert.Throws<InvalidDataException>(() =>
                Db.WriteOrUpdateInfectedFile(new InfectedFile(path, DateTime.Now, 1, "twice.exe", DateTime.Now, "")));
        }

        [Fact]
        public void SafeFileWithAStoredIdIsUpdatedNotInsertedAgain()
        {
            Db.DropAndCreateDb();
            var id = Db.WriteOrUpdateSafeFile(new SafeFile(TestFolders.NewFile("first.exe"), DateTime.Now, "first.exe", DateTime.Now, ""));
            // Setting Id to the stored row makes the write an update, even though the path
            // differs.
            var renamed = new SafeFile(TestFolders.NewFile("renamed.exe"), DateTime.Now, "renamed.exe", DateTime.Now, "") { Id = id };

            Assert.Equal(id, Db.WriteOrUpdateSafeFile(renamed));

            // The update replaced the row's path rather than adding a second row.
            Assert.Equal(new[] { renamed.Path }, Db.SelectSafeFiles().Cast<SafeFile>().Select(f => f.Path));
        }

        [Fact]
        public void StoringAFileThatIsGoneDoesNotWaitForIt()
        {
            var gone = Path.Combine(TestFolders.Downloads, "gone.exe");
            // The path does not exist. Running on a task with a 20 s limit means a store that
            // waits for the file fails instead of hanging.
            var store = System.Threading.Tasks.Task.Run(() =>
                Db.WriteOrUpdateSafeFile(new SafeFile(gone, DateTime.Now, "gone.exe", DateTime.Now, "")));

            Assert.True(store.Wait(TimeSpan.FromSeconds(20)), "the store call did not return");
            // The missing file is stored as a SafeFile anyway.
            Assert.IsType<SafeFile>(Db.GetFileByPath(gone));
        }

        [Fact]
        public void DropAndCreateDbLeavesEmptyTables()
        {
            Db.WriteOrUpdateNewFile(new NewFile(TestFolders.NewFile("dropped.exe"), "dropped.exe", DateTime.Now));
            Assert.NotEqual(0, Db.CountAllEntries());
            // Called without an Id, SelectNewFile returns some stored new file, or null when there
            // is none.
            Assert.NotNull(Db.SelectNewFile());
            // no reader is left open to hold the tables
            Db.DropAndCreateDb();

            Assert.Equal(0, Db.CountAllEntries());
            Assert.Empty(Db.SelectSafeFiles());
            Assert.Empty(Db.SelectInfectedFiles());
            Assert.Null(Db.SelectNewFile());
        }

        [Fact]
        public void CleanRebuildsTheListFromItsTable()
        {
            Db.DropAndCreateDb();
            var kept = TestFolders.NewFile("kept.exe");
            Db.WriteOrUpdateSafeFile(new SafeFile(kept, DateTime.Now, "kept.exe", DateTime.Now, ""));
            // A stale line for a path that is in no table is appended by hand.
            File.AppendAllText(Path.Combine(TestFolders.AppData, "scanned.cry"), "/gone/stale.exe\n");

            // Clean rebuilds the safe list from the safe table, which drops the stale line.
            OverlayFilePaths.Clean(FileType.SafeFile);

            Assert.Equal(new[] { kept }, List("scanned.cry"));
        }
    }
}
