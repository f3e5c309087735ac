using System;
using System.IO;
using ActiveProtect.Common;
using ActiveProtect.SqlLite;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The program keeps its data under LocalApplicationData, which the test command points at a
    /// temporary folder (XDG_DATA_HOME); the tests that use it run one after another.
    /// </summary>
    [CollectionDefinition("AppData", DisableParallelization = true)]
    public class AppDataCollection
    {
    }

    internal static class TestFolders
    {
        public static readonly string AppData = Path.GetDirectoryName(Configuration.ScanningDbFilename);

        public static readonly string Downloads = Path.Combine(Path.GetTempPath(), "security-tests-" + Guid.NewGuid().ToString("N"));

        public static SqLiteAccess Database()
        {
            Directory.CreateDirectory(AppData);
            return SqLiteAccess.Instance;
        }

        public static string NewFile(string name, string content = null)
        {
            Directory.CreateDirectory(Downloads);
            var path = Path.Combine(Downloads, name);
            File.WriteAllText(path, content ?? name);
            return path;
        }
    }
}
