using System.Drawing;
using System.IO;
using SharpShell.Interop;
using SharpShell.SharpIconOverlayHandler;

namespace ActiveProtect.Overlay.Hit
{
    /// <summary>
    ///     The Hit Overlay Shell Handler.
    /// </summary>
    public class ObrotiaHitFileIconOverlayHandler : SharpIconOverlayHandler
    {
        /// <summary>
        ///     The priority of the handler.
        /// </summary>
        /// <returns></returns>
        protected override int GetPriority()
        {
            // SharpShell passes this to Explorer as the overlay priority, where 0 is the highest.
            return 0;
        }

        /// <summary>
        ///     Determines whether we can show the overlay handler for the specified path and file attributes.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="attributes">The attributes.</param>
        /// <returns>
        ///     <c>true</c> if we can show the path; otherwise, <c>false</c>.
        /// </returns>
        protected override bool CanShowOverlay(string path, FILE_ATTRIBUTE attributes)
        {
            // Explorer calls this for every path it displays, so the list file is reopened and
            // scanned each time. If the file or folder is missing, there is no overlay.
            try
            {
                using (var fileStream = new FileStream(
                    Path.Combine(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), @"Obrotia\ActiveProtect"),
                    @"infected.cry"),
                    FileMode.Open, FileAccess.Read))
                {
                    // read each listed path from the stream and compare it with the given path
                    using (var streamReader = new StreamReader(fileStream))
                    {
                        while (!streamReader.EndOfStream)
                        {
                            var line = streamReader.ReadLine();
                            // The match is exact and ordinal, so any difference in letter case,
                            // separators or trailing spaces between the listed line and Explorer's
                            // path means no overlay.
                            if ((line != null) && line.Equals(path))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch (IOException)
            {
                // no list file yet, or it cannot be read now: no overlay
                return false;
            }
            // Reached on an empty list or when no line matches.
            return false;
        }

        /// <summary>
        ///     Gets the overlay icon.
        /// </summary>
        /// <returns>
        ///     The icon used for the overlay.
        /// </returns>
        protected override Icon GetOverlayIcon()
        {
            return Properties.Resources.hit;
        }
    }
}
