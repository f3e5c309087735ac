/*
 * Pairs a filesystem path with the IScannFile it concerns; neither is checked, so either may be
 * null.
 */
using ActiveProtect.Common.SqlModel;

namespace ActiveProtect.Filesystem.Watcher
{
    public class FsOperation
    {
        public FsOperation(string path, IScannFile file)
        {
            Path = path;
            File = file;
        }

        public string Path { get; set; }
        public IScannFile File { get; set; }
    }
}
