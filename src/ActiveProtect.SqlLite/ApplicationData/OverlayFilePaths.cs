/*
 * Keeps three per-category text files under the local application data folder in step with scan
 * records held in the SQLite store. GetPath maps each FileType to its file. WriteNewEntry appends
 * one path line, and Clean rewrites a whole file from the store's current records. CleanDataBase
 * deletes store records whose files no longer exist on disk. Write failures are logged or ignored,
 * not rethrown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using ActiveProtect.Common.SqlModel;



namespace ActiveProtect.SqlLite.ApplicationData
{
    public class OverlayFilePaths
    {
        
        /// <summary>
        /// Any FileType other than the three handled values throws InvalidEnumArgumentException;
        /// the folder itself is not created here.
        /// </summary>
        private static string GetPath(FileType fType)
        {
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Obrotia");
            path = Path.Combine(path, "ActiveProtect");
            switch (fType)
            {
                case FileType.SafeFile:
                    return Path.Combine(path, "scanned.cry");
                case FileType.InfectedFile:
                    return Path.Combine(path, "infected.cry");
                case FileType.NewFile:
                    return Path.Combine(path, "scanning.cry");
                default:
                   throw new InvalidEnumArgumentException();
            } 
        }

        public static void WriteNewEntry(string path, FileType t)
        {
            try
            {
                var filePath = GetPath(t);
                // Entries are separated by "\n" rather than Environment.NewLine, so each path sits
                // on its own line; AppendAllText creates the file if it is missing.
                File.AppendAllText(filePath, path + "\n");
            }
            catch (Exception)
            {
                // Only the path and type are logged, not the exception; an unknown FileType also
                // ends up here, since GetPath runs inside the try.
                AbLog.Log.Instance.Error("WriteNewEntry - " + Environment.NewLine + "path: " + path + Environment.NewLine + "Filetype: " + t);
                return;
            }
        }

        

        public static void CleanDataBase()
        {
            // Where is deferred, so File.Exists runs per record as the loop enumerates; a record
            // that is not a SafeFile makes the cast throw uncaught.
            var safeFiles = SqLiteAccess.Instance.SelectSafeFiles().Select(scannFile => (SafeFile)scannFile).Where(s => !File.Exists(s.Path));
            foreach (var safeFile in safeFiles)
            {
                SqLiteAccess.Instance.DeleteSafeFile(safeFile.Path);
            }

            var infected = SqLiteAccess.Instance.SelectInfectedFiles().Select(scannFile => (InfectedFile)scannFile).Where(s => !File.Exists(s.Path));
            foreach (var infectedFile in infected)
            {
                SqLiteAccess.Instance.DeleteInfectedFile(infectedFile.Path);
            }

            var newFiles = SqLiteAccess.Instance.SelectNewFiles().Select(scannFile => (NewFile)scannFile).Where(s => !File.Exists(s.Path));
            foreach (var newFile in newFiles)
            {
                SqLiteAccess.Instance.DeleteNewFile(newFile.Path);
            }
        }

        public static void Clean(FileType t)
        {
            // Outside the try, so an unknown FileType throws to the caller.
            var filePath = GetPath(t);
            try
            {
                // Truncating first means the file ends up holding only the store's records; if
                // this fails, the store is never read.
                File.WriteAllText(filePath, string.Empty);
            }
            catch (Exception e)
            {
                AbLog.Log.Instance.Error(e);
                return;
            }
            List<IScannFile> files;
            switch (t)
            {
                case FileType.SafeFile:
                    files = SqLiteAccess.Instance.SelectSafeFiles();
                    break;
                case FileType.InfectedFile:
                    files = SqLiteAccess.Instance.SelectInfectedFiles();
                    break;
                case FileType.NewFile:
                    files = SqLiteAccess.Instance.SelectNewFiles();
                    break;
                default:
                    throw new InvalidEnumArgumentException();
            }
            foreach (var scannFile in files)
            {
                // A failed write skips just that record, so the remaining records are still
                // appended.
                try
                {
                    File.AppendAllText(filePath, ((SqlEntry)scannFile).Path + "\n");
                    File.SetLastAccessTime(filePath, DateTime.Now);
                }
                catch (Exception)
                {
                }
            }
        }

    }

   
}
