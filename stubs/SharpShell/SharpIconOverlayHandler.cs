// Stand-in for SharpShell's icon-overlay server base class. Explorer, the host that loads these
// handlers, does not exist here: the three calls by which it asks a handler (IsMemberOf,
// GetPriority, GetOverlayInfo) reach the handler's overrides and answer with shell HRESULTs.
using System;
using System.Drawing;
using System.IO;
using System.Text;
using SharpShell.Interop;

namespace SharpShell.Interop
{
    [Flags]
    public enum FILE_ATTRIBUTE : uint
    {
        FILE_ATTRIBUTE_READONLY = 0x1,
        FILE_ATTRIBUTE_HIDDEN = 0x2,
        FILE_ATTRIBUTE_SYSTEM = 0x4,
        FILE_ATTRIBUTE_DIRECTORY = 0x10,
        FILE_ATTRIBUTE_ARCHIVE = 0x20,
        FILE_ATTRIBUTE_NORMAL = 0x80
    }

    [Flags]
    public enum ISIOI : uint
    {
        ISIOI_ICONFILE = 0x1,
        ISIOI_ICONINDEX = 0x2
    }

    /// <summary>
    /// What the shell asks an icon overlay identifier.
    /// </summary>
    public interface IShellIconOverlayIdentifier
    {
        int IsMemberOf(string path, FILE_ATTRIBUTE attributes);
        int GetOverlayInfo(StringBuilder iconFile, int maxLength, out int index, out ISIOI flags);
        int GetPriority(out int priority);
    }
}

namespace SharpShell.SharpIconOverlayHandler
{
    public abstract class SharpIconOverlayHandler : IShellIconOverlayIdentifier
    {
        public const int S_OK = 0;
        public const int S_FALSE = 1;

        private string _iconFile;

        protected abstract int GetPriority();

        protected abstract bool CanShowOverlay(string path, FILE_ATTRIBUTE attributes);

        protected abstract Icon GetOverlayIcon();

        int IShellIconOverlayIdentifier.IsMemberOf(string path, FILE_ATTRIBUTE attributes) =>
            CanShowOverlay(path, attributes) ? S_OK : S_FALSE;

        int IShellIconOverlayIdentifier.GetPriority(out int priority)
        {
            priority = GetPriority();
            return S_OK;
        }

        /// <summary>
        /// The shell takes the overlay as an icon file: the handler's icon is written to a
        /// temporary .ico file once, and its path is handed over.
        /// </summary>
        int IShellIconOverlayIdentifier.GetOverlayInfo(StringBuilder iconFile, int maxLength, out int index, out ISIOI flags)
        {
            if (_iconFile == null)
            {
                var file = Path.Combine(Path.GetTempPath(), GetType().FullName + ".ico");
                using (var stream = File.Create(file))
                    GetOverlayIcon().Save(stream);
                _iconFile = file;
            }
            iconFile.Clear();
            iconFile.Append(_iconFile.Length < maxLength ? _iconFile : _iconFile.Substring(0, maxLength - 1));
            index = 0;
            flags = ISIOI.ISIOI_ICONFILE | ISIOI.ISIOI_ICONINDEX;
            return S_OK;
        }
    }
}
