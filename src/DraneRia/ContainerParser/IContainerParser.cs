using System.Collections.Generic;

namespace DraneRia.ContainerParser
{
    /// <summary>
    /// Reads a downloaded list file and gives the names of the parts it lists, relative to the
    /// list file's URL. Handed in by DownloadContainer's caller.
    /// </summary>
    public interface IContainerParser
    {
        List<string> Parse(string path);
    }
}
