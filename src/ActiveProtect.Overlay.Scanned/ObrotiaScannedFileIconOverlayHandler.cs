using System.Runtime.InteropServices;
using System;
using System.IO;
using SharpShell.SharpIconOverlayHandler;

namespace ActiveProtect.Overlay.Scanned
{
    [ComVisible(true)]
    public class ObrotiaScannedFileIconOverlayHandler : SharpIconOverlayHandler

    {
        /// <summary>
        /// Zero is the highest priority the shell accepts.
        /// </summary>
        protected override int GetPriority()
        {
            return 0;
        }

        protected override bool CanShowOverlay(string path, SharpShell.Interop.FILE_ATTRIBUTE attributes)
        {
            // The list is reopened on every call. FileMode.Open requires the file to exist rather
            // than creating it; without it there is no overlay.
            try
            {
                using (FileStream fs = new FileStream(Path.Combine(Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Obrotia"), "ActiveProtect"), "scanned.cry"), FileMode.Open, FileAccess.Read))
                {
                    using (StreamReader reader = new StreamReader(fs))
                    {
                        // Reading stops at the first matching line.
                        while (!reader.EndOfStream)
                        {
                            string line = reader.ReadLine();
                            // Equals is an exact, case-sensitive comparison, so a listed path
                            // differing only in letter case or trailing spaces gets no overlay.
                            if (line != null && line.Equals(path))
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
            return false;
        }

        protected override System.Drawing.Icon GetOverlayIcon()
        {
            return Properties.Resources.check;
        }

    }
}
