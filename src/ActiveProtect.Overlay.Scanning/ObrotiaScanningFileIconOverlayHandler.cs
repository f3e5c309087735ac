using System;
using System.IO;
using System.Runtime.InteropServices;
using SharpShell.Interop;
using SharpShell.SharpIconOverlayHandler;

namespace ActiveProtect.Overlay.Scanning
{
    /// <summary>
    /// The ObrotiaScanningFileIconOverlayHandler is an icon overlay handler that marks
    /// files that are listed as currently being scanned.
    /// </summary>
    [ComVisible(true)]
    public class ObrotiaScanningFileIconOverlayHandler : SharpIconOverlayHandler
    {
        /// <summary>
        /// Gets the icon overlay handler priority.
        /// </summary>
        /// <returns>Overlay handler priority</returns>
        protected override int GetPriority()
        {
            // SharpShell passes this value to Explorer as the overlay priority.
            return 90;
        }

        /// <summary>
        /// Determines whether the overlay can be shown for the specified path.
        /// </summary>
        /// <param name="path">The full path to the file.</param>
        /// <param name="attributes">The file attributes.</param>
        /// <returns>
        /// <c>true</c> if the overlay should be shown; otherwise, <c>false</c>.
        /// </returns>
        protected override bool CanShowOverlay(string path, FILE_ATTRIBUTE attributes)
        {
            // Read for every path Explorer asks about, so each check opens and scans the whole
            // list again. If the file is missing or locked, there is no overlay.
            try
            {
                using (FileStream fileStream = new FileStream(Path.Combine(Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Obrotia"), "ActiveProtect"), "scanning.cry"), FileMode.Open, FileAccess.Read))
                {
                    using (StreamReader data = new StreamReader(fileStream))
                    {
                        //while there are lines to be read
                        while (!data.EndOfStream)
                        {
                            //read the current line
                            var line = data.ReadLine();

                            // ReadLine returns null only at end of stream, which EndOfStream already
                            // guards, so this check never skips a real line.
                            if (line != null)
                            {
                                // Equals is ordinal and case-sensitive, so a listed path must match
                                // Explorer's spelling and casing exactly, with no trailing spaces.
                                if (line.Equals(path)) return true;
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
            // An empty list file means no file is ever marked.
            return false;

        }

        /// <summary>
        /// Gets the overlay icon.
        /// </summary>
        /// <returns>The icon that should be overlayed</returns>
        protected override System.Drawing.Icon GetOverlayIcon()
        {
            return Properties.Resources.rotate;
        }
    }
}
