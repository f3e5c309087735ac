/*
 * Plain holder pairing a folder path with a folder name.
 */
namespace ActiveProtect.Common
{
    public class MonitoredFolder
    {
        public MonitoredFolder(string path, string foldername)
        {
            Path = path;
            Foldername = foldername;
        }

        /// <summary>
        /// Leaves Path and Foldername null until they are set.
        /// </summary>
        public MonitoredFolder()
        {
        }

        public string Path { get; set; }
        public string Foldername { get; set; }
    }
}
