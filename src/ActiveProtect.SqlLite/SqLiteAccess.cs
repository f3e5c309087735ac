/*
 * Keeps a local SQLite database of scanned files in three tables (SafeFiles, InfectedFiles and
 * NewFiles), all reached through one lazily created instance that owns a single shared connection.
 * The write methods first refuse paths already in NewFiles or already written by this instance.
 * They then insert or update the row, record the path through OverlayFilePaths, and start a
 * background loop that touches the file's last write time. The read methods turn rows back into
 * SafeFile, InfectedFile and NewFile objects by parsing the stored text with the current culture,
 * and the statistics queries group rows by calendar day. Each command runs through ExecuteCommand
 * or ExecuteSelectCommand, which log a failure and throw a plain Exception carrying the original
 * message. Repair, ReopenConnection and DropAndCreateDb swap the connection, and every other
 * method uses whichever connection is current at the time.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ActiveProtect.Common;
using ActiveProtect.Common.SqlModel;
using ActiveProtect.Filesystem.Watcher;
using ActiveProtect.SqlLite.ApplicationData;
using AbLog;

namespace ActiveProtect.SqlLite
{
    public class SqLiteAccess
    {
        /// <summary>
        /// This one connection is shared by every command. Repair, ReopenConnection and the
        /// constructor replace it, and a command built before a swap keeps the connection it was
        /// given.
        /// </summary>
        private SQLiteConnection _mDbConnection;


        private static SqLiteAccess _instance;

        /// <summary>
        /// The first access runs the private constructor, which creates the database file and its
        /// tables when they are missing.
        /// </summary>
        public static SqLiteAccess Instance => _instance ?? (_instance = new SqLiteAccess());

        /// <summary>
        /// Set by Repair: true only when the database file was missing and had to be created during
        /// that call.
        /// </summary>
        private bool _newFile;
        private List<string> lastSetSafeFiles = new List<string>();
        /// <summary>
        /// The most recent SafeFile accepted by WriteOrUpdateSafeFile. It is compared by path only.
        /// </summary>
        private SafeFile _lastSafeFile;
        /// <summary>
        /// Paths accepted by WriteOrUpdateInfectedFile during this instance's lifetime. Paths are
        /// only added to this list and never removed.
        /// </summary>
        private List<string> lastSetInfectedFiles = new List<string>();
        private List<string> lastSetNewFiles = new List<string>();
        /// <summary>
        /// The most recent NewFile accepted. WriteOrUpdateNewFile compares its path and download
        /// time with each new call.
        /// </summary>
        private NewFile _lastNewFile;

        /// <summary>
        /// Repair opens a connection and creates the tables. That connection is then closed and a
        /// fresh one is opened on the same file, and it stays open for the instance's lifetime.
        /// </summary>
        private SqLiteAccess()
        {
            Repair();
            _mDbConnection.Close();
            _mDbConnection = new SQLiteConnection("Data Source=" + Configuration.ScanningDbFilename + ";Version=3;");
            _mDbConnection.Open();
        }

        /// <summary>
        /// All three CREATE TABLE statements share one try block. On an existing database the first
        /// statement throws because InfectedFiles already exists, the exception is swallowed, and
        /// the two later statements are not attempted. Dates are stored in TEXT columns.
        /// </summary>
        private void CreateDbTables()
        {
            try
            {
                new SQLiteCommand(
                    "CREATE TABLE \"InfectedFiles\" (\t`path`\tTEXT NOT NULL,`lastChecked`\tTEXT NOT NULL,`numberOfScans`\tINTEGER NOT NULL,`id`\tINTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,`filename`\tTEXT NOT NULL,`downloadDate`\tTEXT NOT NULL,`virusTotalLink`\tTEXT NOT NULL)",
                    _mDbConnection).ExecuteNonQuery();

                new SQLiteCommand(
                        "CREATE TABLE \"NewFiles\" (`path`\tTEXT NOT NULL,`id`\tINTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,`filename`\tTEXT NOT NULL,`downloadDate` TEXT NOT NULL, `uploaded`\tINTEGER DEFAULT - 1  )",
                        _mDbConnection)
                    .ExecuteNonQuery();

                new SQLiteCommand(
                        "CREATE TABLE \"SafeFiles\" (`path`\tTEXT NOT NULL, `lastChecked`\tTEXT NOT NULL,`id`\tINTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,`filename`\tTEXT NOT NULL,`downloadDate`\tTEXT NOT NULL,`virusTotalLink`\tTEXT NOT NULL,`numberOfScans`\tINTEGER DEFAULT 0);",
                        _mDbConnection)
                    .ExecuteNonQuery();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Creates the database file when it is missing, then closes any current connection and
        /// opens a new one before creating the tables. An error while opening is logged at Info
        /// level and not rethrown, so callers carry on.
        /// </summary>
        public void Repair()
        {
            _newFile = false;
            if (!File.Exists(Configuration.ScanningDbFilename))
            {
                _newFile = true;
                SQLiteConnection.CreateFile(Configuration.ScanningDbFilename);
            }

            try
            {
                _mDbConnection?.Close();
                _mDbConnection = new SQLiteConnection("Data Source=" + Configuration.ScanningDbFilename + ";Version=3;");
                _mDbConnection.Open();

                CreateDbTables();
            }
            catch (Exception e)
            {
                Log.Instance.Info(e);
            }
        }

        /// <summary>
        /// A failure to close is only logged. The connection object stays in the field, and the
        /// next Repair or ReopenConnection replaces it.
        /// </summary>
        public void CloseConnection()
        {
            try
            {
                _mDbConnection.Close();
            }
            catch (Exception e)
            {
                Log.Instance.Info("SQLite CloseConnection -" + e);
            }
        }


        public long WriteOrUpdateSafeFile(SafeFile file)
        {
            // A path is refused if any of these holds: it is already in NewFiles, it was written
            // as safe earlier by this instance, or it matches the last safe file written. Nothing
            // removes a path from lastSetSafeFiles, so each path is accepted once per
            // instance.
            if (CheckIfFileExists(file) || lastSetSafeFiles.Contains(file.Path) || _lastSafeFile != null && _lastSafeFile.Path == file.Path)
            {
                throw new InvalidDataException("AlreadyStored");
            }

            // The file is remembered, and its path recorded, before the database is touched. An
            // insert that later throws therefore still leaves the path blocked for every later
            // call on this instance.
            _lastSafeFile = file;

            lastSetSafeFiles.Add(file.Path);


            // A row with the same id is updated here, and no other row is inserted.
            if (SelectSafeFile(file.Id) != null)
            {
                UpdateSafeFile(file);
                return file.Id;
            }




            // This point is reached only when no SafeFiles row has the given id. The id is not
            // inserted, so SQLite assigns the next AUTOINCREMENT value.
            var cmd =
                new SQLiteCommand(
                    "INSERT INTO SafeFiles (Path,lastChecked,Filename,DownloadDate,VirusTotalLink,numberOfScans) VALUES (@pathParam,@lastChecked,@Filename,@DownloadDate,@VirusTotalLink,@numberOfScans)",
                    _mDbConnection);

            // A download date in any earlier calendar year is replaced by the current time, even
            // when it was the previous day across a new year. This changes the caller's object as
            // well.
            if (file.DownloadDate.Year < DateTime.Now.Year)
                file.DownloadDate = DateTime.Now;

            cmd.Parameters.AddWithValue("@pathParam", file.Path);
            // The DateTime goes through current-culture text and is parsed back. The default
            // general format carries whole seconds only, so fractions of a second are dropped
            // before the value is stored.
            cmd.Parameters.AddWithValue("@lastChecked",
                DateTime.Parse(file.LastChecked.ToString(), CultureInfo.CurrentCulture));
            cmd.Parameters.AddWithValue("@Filename", file.Filename);
            cmd.Parameters.AddWithValue("@DownloadDate",
                DateTime.Parse(file.DownloadDate.ToString(), CultureInfo.CurrentCulture));
            cmd.Parameters.AddWithValue("@VirusTotalLink", file.VirusTotalLink);
            cmd.Parameters.AddWithValue("@numberOfScans", file.NumberOfScans);

            // The overlay entry is written before the insert runs, so an insert that throws leaves
            // the overlay entry in place.
            WriteOverlayChanges(file.Path, FileType.SafeFile);

            // With insert true, ExecuteCommand returns select max(id) on SafeFiles. That is the
            // new row's id as long as no other insert lands on the table in between.
            long returnValue = (long)ExecuteCommand(cmd, true, "SafeFiles");

            // ResetFileProperties runs on this thread until its first wait; a file that cannot be
            // opened yet is retried every 5 seconds without holding up the insert call.
            ResetFileProperties(file.Path);

            return returnValue;
        }

        /// <summary>
        /// The FileStream only checks that the file exists and can be opened with write access. It
        /// reads and writes nothing. If the path stays locked, every pass fails and the loop keeps
        /// retrying. A successful open followed by a new last write time, or a file that no longer
        /// exists, ends it.
        /// </summary>
        private async Task ResetFileProperties(String path)
        {
            while (true)
            {
                try
                {
                    using (FileStream fs = new FileStream(path, FileMode.Open))
                    {
                        /* so that this filestream doesn't destroy/alter anything */
                    }

                    File.SetLastWriteTime(path, DateTime.Now);
                    break;
                }
                catch
                {
                    if (!File.Exists(path)) break;
                    await Task.Delay(5000);
                }
            }
        }

        /// <summary>
        /// Returns the id that ExecuteCommand reads back after the insert. An existing row with the
        /// same id is updated first, but that update does not end the method.
        /// </summary>
        public long WriteOrUpdateInfectedFile(InfectedFile file)
        {
            // When a row with this id exists, its stored scan count is raised by one and written
            // back. Control then continues to the duplicate check and may insert another row for
            // the same path.
            var oldFile = SelectInfectedFile(file.Id);
            if (oldFile != null)
            {
                oldFile.NumberOfScans++;
                UpdateInfectedFile(oldFile);
            }

            // CheckIfFileExists looks only in NewFiles. A path already in InfectedFiles is caught
            // only by lastSetInfectedFiles, which covers this instance's lifetime.
            if (CheckIfFileExists(file) || lastSetInfectedFiles.Contains(file.Path))
            {
                throw new InvalidDataException("AlreadyStored");
            }

            // The path is recorded before the insert, so a failing insert still blocks that path
            // for the rest of this instance's life.
            lastSetInfectedFiles.Add(file.Path);

            var cmd =
                new SQLiteCommand(
                    "INSERT INTO InfectedFiles (Path,lastChecked,numberOfScans,filename,downloadDate,virustotallink) VALUES (@pathParam,@lastChecked,@numberOfScans,@filename,@downloadDate,@virustotallink)",
                    _mDbConnection);

            cmd.Parameters.AddWithValue("@pathParam", file.Path);
            cmd.Parameters.AddWithValue("@lastChecked",
                DateTime.Parse(file.LastChecked.ToString(), CultureInfo.CurrentCulture));
            cmd.Parameters.AddWithValue("@numberOfScans",
                file.NumberOfScans);
            // The INSERT text has no @idParam placeholder, so the new row's id comes from
            // AUTOINCREMENT.
            cmd.Parameters.AddWithValue("@idParam", file.Id);
            cmd.Parameters.AddWithValue("@filename", file.Filename);
            cmd.Parameters.AddWithValue("@downloadDate", DateTime.Parse(file.DownloadDate.ToString(), CultureInfo.CurrentCulture));
            cmd.Parameters.AddWithValue("@virustotallink", file.VirusTotalLink);

            // As with safe files, the overlay entry is written before the insert, so it stays in
            // place even if the insert throws.
            WriteOverlayChanges(file.Path, FileType.InfectedFile);

            long returnValue = (long)ExecuteCommand(cmd, true, "InfectedFiles");

            ResetFileProperties(file.Path);

            return returnValue;
        }

        /// <summary>
        /// When external is true, ExecuteCommand does not log a failed insert. The exception is
        /// still thrown to the caller.
        /// </summary>
        public long WriteOrUpdateNewFile(NewFile file, bool external = false)
        {
            // The path is refused when it is already in NewFiles or was accepted before by this
            // instance. It is also refused when it equals the last new file's path and the Seconds
            // component of (last download date minus this download date) is below 60.
            if (CheckIfFileExists(file) || lastSetNewFiles.Contains(file.Path) || _lastNewFile != null && _lastNewFile.Path == file.Path && TimeDifference(_lastNewFile.DownloadDate, file.DownloadDate).Seconds < 60)
            {
                throw new InvalidDataException("AlreadyStored");
            }
            _lastNewFile = file;

            lastSetNewFiles.Add(file.Path);

            // When a row with this id exists, UpdateNewFile rewrites it and the given id is
            // returned without an insert. UpdateNewFile does not change the filename column.
            if (SelectNewFile(file.Id) != null)
            {
                UpdateNewFile(file);
                return file.Id;
            }
            var cmd =
                new SQLiteCommand(
                    "INSERT INTO NewFiles (path,filename,downloaddate,uploaded) VALUES (@pathParam,@filename,@downloaddate,@uploaded)",
                    _mDbConnection);

            cmd.Parameters.AddWithValue("@pathParam", file.Path);
            cmd.Parameters.AddWithValue("@filename", file.Filename);
            cmd.Parameters.AddWithValue("@downloaddate",
                DateTime.Parse(file.DownloadDate.ToString(), CultureInfo.CurrentCulture));
            cmd.Parameters.AddWithValue("@uploaded", file.Uploaded);

            // The overlay entry is written before the insert, so an insert that throws leaves the
            // overlay entry in place.
            WriteOverlayChanges(file.Path, FileType.NewFile);

            long returnValue = (long)ExecuteCommand(cmd, true, "NewFiles", external);

            ResetFileProperties(file.Path);

            return returnValue;
        }

        /// <summary>
        /// Searches only NewFiles, whatever subtype is passed in. A path waiting there as a new
        /// file therefore blocks it from being written as safe, infected or new. The reader is
        /// disposed before the method returns.
        /// </summary>
        private bool CheckIfFileExists(SqlEntry file)
        {
            var cmd = new SQLiteCommand("select * from NewFiles where path = @path",
                _mDbConnection);
            cmd.Parameters.AddWithValue("@path", file.Path);
            using (var reader = ExecuteSelectCommand(cmd))
            if (reader.HasRows)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Changes only numberOfScans, matched by id. When no row has that id, nothing changes and
        /// no error is raised.
        /// </summary>
        public void UpdateSafeFileNumberOfScans(SafeFile file)
        {
            var cmd =
                new SQLiteCommand(
                    "Update SafeFiles set numberOfScans=@numberOfScansParam where Id = @idParam",
                    _mDbConnection);
            cmd.Parameters.AddWithValue("@numberOfScansParam", file.NumberOfScans);


            cmd.Parameters.AddWithValue("@idParam", file.Id);

            ExecuteCommand(cmd);
        }

        /// <summary>
        /// Rewrites every column except numberOfScans, matched by id. UpdateSafeFileNumberOfScans
        /// is the only place that writes the scan count.
        /// </summary>
        public void UpdateSafeFile(SafeFile file)
        {
            var cmd =
                new SQLiteCommand(
                    "Update SafeFiles set Path = @pathParam, lastChecked=@lastChecked, filename=@filename, downloaddate=@downloaddate, virusTotalLink=@virusTotalLink where Id = @idParam",
                    _mDbConnection);

            cmd.Parameters.AddWithValue("@idParam", file.Id);
            cmd.Parameters.AddWithValue("@pathParam", file.Path);
            cmd.Parameters.AddWithValue("@filename", file.Filename);
            cmd.Parameters.AddWithValue("@lastChecked",
                DateTime.Parse(file.LastChecked.ToString(), CultureInfo.CurrentCulture));
            cmd.Parameters.AddWithValue("@downloaddate",
                DateTime.Parse(file.DownloadDate.ToString(), CultureInfo.CurrentCulture));
            cmd.Parameters.AddWithValue("@virusTotalLink", file.VirusTotalLink);

            ExecuteCommand(cmd);
        }

        /// <summary>
        /// Rewrites every column of the row with this id, including numberOfScans. An id with no
        /// matching row is a silent no-op.
        /// </summary>
        public void UpdateInfectedFile(InfectedFile file)
        {
            var cmd =
                new SQLiteCommand(
                    "Update InfectedFiles set Path = @pathParam, lastChecked =@lastChecked,numberOfScans=@numberOfScans, filename=@filename, downloadDate=@downloadDate, virusTotalLink=@virusTotalLink where Id =  @idParam",
                    _mDbConnection);

            cmd.Parameters.AddWithValue("@pathParam", file.Path);
            cmd.Parameters.AddWithValue("@lastChecked",
                DateTime.Parse(file.LastChecked.ToString(), CultureInfo.CurrentCulture));
            cmd.Parameters.AddWithValue("@numberOfScans",
                file.NumberOfScans);
            cmd.Parameters.AddWithValue("@idParam", file.Id);
            cmd.Parameters.AddWithValue("@filename", file.Filename);
            cmd.Parameters.AddWithValue("@downloadDate",
                DateTime.Parse(file.DownloadDate.ToString(), CultureInfo.CurrentCulture));
            cmd.Parameters.AddWithValue("@virusTotalLink", file.VirusTotalLink);

            ExecuteCommand(cmd);
        }

        /// <summary>
        /// Rewrites path, download date and uploaded state. The filename column keeps its stored
        /// value.
        /// </summary>
        public void UpdateNewFile(NewFile file)
        {
            var cmd =
                new SQLiteCommand(
                    "Update NewFiles set Path = @pathParam, downloadDate = @downloadDate,uploaded=@uploaded where Id =@idParam",
                    _mDbConnection);

            cmd.Parameters.AddWithValue("@idParam", file.Id);
            cmd.Parameters.AddWithValue("@pathParam", file.Path);
            cmd.Parameters.AddWithValue("@uploaded", file.Uploaded);
            cmd.Parameters.AddWithValue("@downloadDate",
                DateTime.Parse(file.DownloadDate.ToString(), CultureInfo.CurrentCulture));

            ExecuteCommand(cmd);
        }

        /// <summary>
        /// Removes at most one row, since id is the primary key. The overlay entry for the path is
        /// left in place.
        /// </summary>
        public void DeleteSafeFile(SafeFile file)
        {
            var cmd = new SQLiteCommand("DELETE FROM SafeFiles where Id = @idParam", _mDbConnection);
            cmd.Parameters.AddWithValue("@idParam", file.Id);

            ExecuteCommand(cmd);
        }

        /// <summary>
        /// Removes every SafeFiles row with this exact path. The overlay entries are left in place.
        /// </summary>
        public void DeleteSafeFile(string path)
        {
            var cmd = new SQLiteCommand("DELETE FROM SafeFiles where path = @pathParam", _mDbConnection);
            cmd.Parameters.AddWithValue("@pathParam", path);

            ExecuteCommand(cmd);
        }

        public void DeleteInfectedFile(InfectedFile file)
        {
            var cmd = new SQLiteCommand("DELETE FROM InfectedFiles where Id = @idParam", _mDbConnection);
            cmd.Parameters.AddWithValue("@idParam", file.Id);

            ExecuteCommand(cmd);
        }

        /// <summary>
        /// Removes every InfectedFiles row with this exact path. Rows with the same path in the
        /// other tables stay.
        /// </summary>
        public void DeleteInfectedFile(string path)
        {
            var cmd = new SQLiteCommand("DELETE FROM InfectedFiles where path = @pathParam", _mDbConnection);
            cmd.Parameters.AddWithValue("@pathParam", path);

            ExecuteCommand(cmd);
        }

        public void DeleteNewFile(NewFile file)
        {
            var cmd = new SQLiteCommand("DELETE FROM NewFiles where Id = @idParam", _mDbConnection);
            cmd.Parameters.AddWithValue("@idParam", file.Id);

            ExecuteCommand(cmd);
        }

        /// <summary>
        /// Removes every NewFiles row with this exact path. Once removed, CheckIfFileExists no
        /// longer blocks that path for the other tables.
        /// </summary>
        public void DeleteNewFile(string path)
        {
            var cmd = new SQLiteCommand("DELETE FROM NewFiles where path = @pathParam", _mDbConnection);
            cmd.Parameters.AddWithValue("@pathParam", path);

            ExecuteCommand(cmd);
        }

        /// <summary>
        /// Returns the first matching row, or null when none matches. The scan count is always
        /// built as 0 whatever is stored, which WriteOrUpdateSafeFile relies on only to test
        /// whether the row exists.
        /// </summary>
        public SafeFile SelectSafeFile(long id)
        {
            var command =
                new SQLiteCommand("select * from SafeFiles where Id = @idParam", _mDbConnection);
            command.Parameters.AddWithValue("@idParam", id);

            using (var result = ExecuteSelectCommand(command))
            while (result.Read())
            {
                // Convert.ToInt32 throws OverflowException for an id beyond the int range, and
                // that exception is not caught here.
                var id2 = Convert.ToInt32(result["id"].ToString());
                var path = result["Path"].ToString();
                var lastChecked =
                    DateTime.Parse(result["lastChecked"].ToString(),
                        CultureInfo.CurrentCulture);
                var filename = result["filename"].ToString();
                var downloaddate =
                    DateTime.Parse(result["downloadDate"].ToString(),
                        CultureInfo.CurrentCulture);
                var virusTotalLink = result["virusTotalLink"].ToString();

                return new SafeFile(id2, path, lastChecked, filename, downloaddate, virusTotalLink, 0);
            }

            return null;
        }

        /// <summary>
        /// Returns the row with this id and its stored scan count, or null when none exists.
        /// WriteOrUpdateInfectedFile increments that count.
        /// </summary>
        public InfectedFile SelectInfectedFile(long id)
        {
            var command =
                new SQLiteCommand("select * from InfectedFiles where Id = @idParam",
                    _mDbConnection);
            command.Parameters.AddWithValue("@idParam", id);

            using (var result = ExecuteSelectCommand(command))
            while (result.Read())
            {
                var id2 = Convert.ToInt32(result["id"].ToString());
                var path = result["Path"].ToString();
                var lastChecked =
                    DateTime.Parse(result["lastChecked"].ToString(),
                        CultureInfo.CurrentCulture);
                var numberOfScans = Convert.ToInt32(result["numberOfScans"].ToString());
                var filename = result["filename"].ToString();
                var downloaddate =
                    DateTime.Parse(result["downloadDate"].ToString(),
                        CultureInfo.CurrentCulture);
                var virusTotalLink = result["virusTotalLink"].ToString();

                return new InfectedFile(id2, path, lastChecked, numberOfScans, filename, downloaddate, virusTotalLink);
            }

            return null;
        }

        /// <summary>
        /// Takes ownership of the reader and disposes it after reading every row. The caller must
        /// not use the reader afterwards.
        /// </summary>
        private List<InfectedFile> ProcessInfectedFileResult(SQLiteDataReader rdr)
        {
            var resultList = new List<InfectedFile>();
            using (rdr)
            while (rdr.Read())
            {
                var id = Convert.ToInt32(rdr["id"].ToString());
                var path = rdr["Path"].ToString();
                var lastChecked =
                    DateTime.Parse(rdr["lastChecked"].ToString(),
                        CultureInfo.CurrentCulture);
                var numberOfScans = Convert.ToInt32(rdr["numberOfScans"].ToString());
                var filename = rdr["filename"].ToString();
                var downloaddate =
                    DateTime.Parse(rdr["downloadDate"].ToString(),
                        CultureInfo.CurrentCulture);
                var virusTotalLink = rdr["virusTotalLink"].ToString();

                resultList.Add(new InfectedFile(id, path, lastChecked, numberOfScans, filename, downloaddate, virusTotalLink));
            }

            return resultList;
        }

        /// <summary>
        /// Both sides are zero-padded day.month.year text, so a date with day 5 and month 3
        /// compares as "05.03." followed by the year. Any stored value that strftime cannot read
        /// gives NULL and never matches.
        /// </summary>
        public List<InfectedFile> SelectInfectedFilesForDownloadDate(DateTime date)
        {
            var command =
                new SQLiteCommand(
                    "select * from InfectedFiles where strftime('%d.%m.%Y',downloadDate) = @downloadDate",
                    _mDbConnection);
            command.Parameters.AddWithValue("@downloadDate", date.ToString("dd.MM.yyyy"));
            // The reader is not wrapped here because ProcessInfectedFileResult disposes it.
            var result = ExecuteSelectCommand(command);
            return ProcessInfectedFileResult(result);
        }

        public List<IScannFile> SelectInfectedFiles()
        {
            var command =
                new SQLiteCommand(
                    "select * from InfectedFiles ",
                    _mDbConnection);
         
            var result = ExecuteSelectCommand(command);
            return new List<IScannFile>(ProcessInfectedFileResult(result));
        }

        /// <summary>
        /// Unlike SelectSafeFile, this method reads the stored numberOfScans. On a parse error the
        /// reader is closed and the exception rethrown, and the using block then disposes it again.
        /// </summary>
        public List<IScannFile> SelectSafeFiles()
        {
            var command =
                new SQLiteCommand("select * from SafeFiles",
                    _mDbConnection);
            var resultList = new List<IScannFile>();
            using (var result = ExecuteSelectCommand(command))
            try
            {
                while (result.Read())
                {
                    var id = Convert.ToInt32(result["id"].ToString());
                    var path = result["Path"].ToString();
                    var lastChecked =
                        DateTime.Parse(result["lastChecked"].ToString(),
                            CultureInfo.CurrentCulture);
                    var filename = result["filename"].ToString();
                    var downloaddate =
                        DateTime.Parse(result["downloadDate"].ToString(),
                            CultureInfo.CurrentCulture);
                    var virusTotalLink = result["virusTotalLink"].ToString();
                    var numberOfScans =
                        Convert.ToInt32(result["numberOfScans"].ToString());
                    resultList.Add(new SafeFile(id, path, lastChecked, filename, downloaddate, virusTotalLink, numberOfScans));
                }
            }
            catch (Exception)
            {
                result.Close();

                throw;
            }

            return resultList;
        }

        /// <summary>
        /// The uploaded column must hold integer text, since int.Parse throws on anything else.
        /// That error closes the reader and is rethrown.
        /// </summary>
        public List<IScannFile> SelectNewFiles()
        {
            var command =
                new SQLiteCommand("select * from NewFiles",
                    _mDbConnection);
            var resultList = new List<IScannFile>();
            using (var result = ExecuteSelectCommand(command))
            try
            {
                while (result.Read())
                {
                    var id = Convert.ToInt32(result["id"].ToString());
                    var path = result["path"].ToString();
                    var filename = result["filename"].ToString();
                    var downloaddate =
                        DateTime.Parse(result["downloadDate"].ToString(),
                            CultureInfo.CurrentCulture);
                    var uploaded = int.Parse(result["uploaded"].ToString());
                    resultList.Add(new NewFile(id, path, filename, downloaddate, uploaded));
                }
            }
            catch (Exception)
            {
                result.Close();

                throw;
            }

            return resultList;
        }

        /// <summary>
        /// An id of -1, the default, selects all rows and returns the first one the reader yields.
        /// Any other id returns that row. Both return null when nothing matches.
        /// </summary>
        public NewFile SelectNewFile(long id = -1)
        {
            SQLiteCommand command;
            if (id != -1)
            {
                command = new SQLiteCommand(
                "select * from NewFiles where Id =@idParam",
                _mDbConnection);
                command.Parameters.AddWithValue("@idParam", id);
            }
            else
            {
                command = new SQLiteCommand("select * from NewFiles", _mDbConnection);
            }
            using (var result = ExecuteSelectCommand(command))
            try
            {
                while (result.Read())
                {
                    var id2 = Convert.ToInt32(result["id"].ToString());
                    var path = result["path"].ToString();
                    var filename = result["filename"].ToString();
                    var downloaddate =
                        DateTime.Parse(result["downloadDate"].ToString(),
                            CultureInfo.CurrentCulture);
                    var uploaded = int.Parse(result["uploaded"].ToString());
                    return new NewFile(id2, path, filename, downloaddate, uploaded);
                }
            }
            catch (Exception)
            {
                result.Close();

                throw;
            }

            return null;
        }

        /// <summary>
        /// The LIKE pattern '%.MM.yyyy' on day.month.year text matches this month of this year.
        /// Rows are grouped per day, and column 2 holds that day's count.
        /// </summary>
        public List<StatisticsData> SelectInfectedDataForStatistics()
        {
            // For month 3 of year Y this gives "03.Y", so the pattern below becomes '%.03.Y' and
            // matches every day of that month.
            var thisMonth = DateTime.Now.ToString("MM.yyyy");


            // The FileType name is placed in double quotes as a constant Filetype column. Each day
            // group reports the downloadDate of one of its rows.
            var command =
                new SQLiteCommand(
                    "select filename ,downloadDate, count(downloadDate) as sumItems," + "\"" +
                    FileType.InfectedFile + "\" as Filetype" +
                    " from InfectedFiles where strftime('%d.%m.%Y',downloadDate) like '%." + thisMonth +
                    "'group by strftime('%d.%m.%Y',downloadDate), Filetype"
                        , _mDbConnection);


            var resultList = new List<StatisticsData>();
            using (var result = ExecuteSelectCommand(command))
            while (result.Read())
            {
                var data = int.Parse(result[2].ToString());
                var date = DateTime.Parse(result["downloadDate"].ToString(),
                    CultureInfo.CurrentCulture);
                resultList.Add(new StatisticsData(date, data, FileType.InfectedFile));
            }

            return resultList;
        }

        /// <summary>
        /// Adds up the row counts of all three tables. Any failure while reading returns 0. An
        /// error thrown while running the query is not caught, because it happens in the using
        /// header, outside the try.
        /// </summary>
        public int CountAllEntries()
        {
            using (var result =
                ExecuteSelectCommand(new SQLiteCommand(
                    "select sum(a) from (select count(*) as a from NewFiles union all select count(*) as a from InfectedFiles union all select count(*) as a from SafeFiles)"
                        , _mDbConnection)))
            try
            {
                result.Read();
                return int.Parse(result[0].ToString());
            }
            catch (Exception)
            {
            }

            return 0;
        }

        /// <summary>
        /// The inner queries count rows per day in each table. The outer query groups only by day,
        /// so each day yields one total across all three tables, with downloadDate and Filetype
        /// taken from one of that day's rows.
        /// </summary>
        public List<StatisticsData> SelectDownloadDataForStatistics()
        {
            var command =
                new SQLiteCommand(
                    "select sum(sumItems),downloadDate,Filetype from (select downloadDate, count(id) as sumItems, '" + FileType.SafeFile +
                    "' as Filetype from SafeFiles " +
                    " group by strftime('%d.%m.%Y',downloadDate), Filetype " +
    
                    "UNION ALL " +
                    "select downloadDate, count(id) as sumItems, '" + FileType.InfectedFile +
                    "' as Filetype from InfectedFiles " +
                    "group by strftime('%d.%m.%Y',downloadDate), Filetype " +
    
                    "UNION ALL " +
                    "select downloadDate, count(id) as sumItems, '" + FileType.NewFile +
                    "' as Filetype from NewFiles " +
                    "group by strftime('%d.%m.%Y',downloadDate), Filetype) group by strftime('%d.%m.%Y',downloadDate)", _mDbConnection);

            var resultList = new List<StatisticsData>();
            using (var result = ExecuteSelectCommand(command))
            while (result.Read())
            {
                var data = int.Parse(result[0].ToString());
                var date = DateTime.Parse(result["downloadDate"].ToString(),
                    CultureInfo.CurrentCulture);
                // Enum.Parse throws ArgumentException when the stored text is not a FileType
                // member name.
                var fileType = (FileType) Enum.Parse(typeof(FileType), result[2].ToString());
                resultList.Add(new StatisticsData(date, data, fileType));
            }

            return resultList;
        }

       

        /// <summary>
        /// Returns a lightweight object holding only the path and its type, or null when no table
        /// holds the path. UNION removes identical path and type pairs, and a path found in several
        /// tables yields the first row read.
        /// </summary>
        public IScannFile GetFileByPath(string path)
        {
            var command =
                new SQLiteCommand("select * from (select s.path, 'SafeFile'  as Filetype from SafeFiles s " +
                                  " UNION " +
                                  "select i.path, 'InfectedFile' as Filetype from InfectedFiles i " +
                                  " UNION " +
                                  "select n.path, 'NewFile' as Filetype from NewFiles n " +
                                  ") a where a.path = @path"
                    , _mDbConnection);

            command.Parameters.AddWithValue("@path", path);

            using (var result = ExecuteSelectCommand(command))
            {
            // HasRows is checked before Read, so a path found in no table returns null instead of
            // reading an empty result.
            if(!result.HasRows)
            {
                return null;
            }

            result.Read();
                switch ((FileType) Enum.Parse(typeof(FileType), result[1].ToString()))
                {
                    case FileType.InfectedFile:
                        return new InfectedFile(result[0].ToString(), FileType.InfectedFile);
                    case FileType.NewFile:
                        return new NewFile(result[0].ToString(), FileType.NewFile, -1);
                    case FileType.SafeFile:
                        return new SafeFile(result[0].ToString(), FileType.SafeFile);
                    default:
                        throw new NotImplementedException("There is an unknown type in the database");
                }
            }
        }





        
        /// <summary>
        /// With insert true, returns select max(id) from the named table, which the insert methods
        /// cast to long. Otherwise it returns null. Any failure is logged unless external is true,
        /// then thrown as a new Exception keeping only the message, without the original type or
        /// stack.
        /// </summary>
        private object ExecuteCommand(IDbCommand command, bool insert = false, string tableName = "", bool external = false)
        {
            try
            {
                command.ExecuteNonQuery();

                if (insert)
                {
                    // The table name is joined into the SQL text. Callers pass only the three
                    // fixed table names.
                    var cmd = new SQLiteCommand("select max(id) from " + tableName, _mDbConnection);
                    return (long) cmd.ExecuteScalar();
                }
            }
            catch (Exception e)
            {
                if (!external)
                {
                    Log.Instance.Info("SQLite ExecuteCommand -" + e);
                }

                throw new Exception(e.Message);
            }

            return null;
        }

        /// <summary>
        /// Returns an open reader that the caller must close or dispose. Failures are logged and
        /// thrown again as a plain Exception carrying the message.
        /// </summary>
        private static SQLiteDataReader ExecuteSelectCommand(SQLiteCommand command)
        {
            try
            {
                return command.ExecuteReader();
            }
            catch (Exception e)
            {
                Log.Instance.Info("SQLite ExecuteSelectCommand -" + e);
                throw new Exception(e.Message);
            }
        }


        /// <summary>
        /// Passes the path and its table type on to OverlayFilePaths.WriteNewEntry, which the
        /// insert methods call before running their insert.
        /// </summary>
        private static void WriteOverlayChanges(string path, FileType fileType)
        {
            OverlayFilePaths.WriteNewEntry(path, fileType);
        }

        /// <summary>
        /// Returns time1 minus time2, which is negative when time2 is later. WriteOrUpdateNewFile
        /// reads only its Seconds component.
        /// </summary>
        private TimeSpan TimeDifference(DateTime time1, DateTime time2)
        {
            return time1 - time2;
        }

        /// <summary>
        /// A fresh connection drops all three tables, and each reader is closed at once. Repair
        /// then recreates the tables. The overlay entries and the per-instance path lists are left
        /// as they are, so earlier paths are still refused as AlreadyStored.
        /// </summary>
        public void DropAndCreateDb()
        {
            ReopenConnection();
            ExecuteSelectCommand(new SQLiteCommand("DROP TABLE IF EXISTS SafeFiles;", _mDbConnection)).Close();
            ExecuteSelectCommand(new SQLiteCommand("DROP TABLE IF EXISTS NewFiles;", _mDbConnection)).Close();
            ExecuteSelectCommand(new SQLiteCommand("DROP TABLE IF EXISTS InfectedFiles;", _mDbConnection)).Close();
            Repair();
        }

        /// <summary>
        /// Closes the current connection, with any error only logged, and opens a new one on the
        /// same file without creating tables.
        /// </summary>
        private void ReopenConnection()
        {
            CloseConnection();
            _mDbConnection = new SQLiteConnection("Data Source=" + Configuration.ScanningDbFilename + ";Version=3;");
            _mDbConnection.Open();
        }

        /// <summary>
        /// Each table is emptied before the overlay entries of its type are cleaned. If one delete
        /// throws, the tables after it and their overlays stay untouched. The per-instance path
        /// lists are not cleared.
        /// </summary>
        public void ClearDb()
        {
            ExecuteSelectCommand(new SQLiteCommand("Delete from SafeFiles;", _mDbConnection)).Close();
            OverlayFilePaths.Clean(FileType.SafeFile);
            ExecuteSelectCommand(new SQLiteCommand("Delete from NewFiles;", _mDbConnection)).Close();
            OverlayFilePaths.Clean(FileType.NewFile);
            ExecuteSelectCommand(new SQLiteCommand("Delete from InfectedFiles;", _mDbConnection)).Close();
            OverlayFilePaths.Clean(FileType.InfectedFile);
        }

        /// <summary>
        /// Puts every NewFiles row on the new-file queue as an operation on its path. Any failure
        /// stops the loop silently, and the entries already queued stay queued.
        /// </summary>
        public void CheckNewFiles()
        {
            try
            {
                var newFiles = Instance.SelectNewFiles();
                foreach (var entry in newFiles)
                {
                    FileQueue.Instance.NewFileQueue.Enqueue(new FsOperation(((NewFile) entry).Path, entry));
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
