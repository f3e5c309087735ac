/*
 * Checks each shell icon overlay handler against the list for its own file type. A path written to
 * that list is a member and any other path is not. Each handler also reports its expected priority
 * and an icon file that exists on disk.
 */
using System;
using System.IO;
using System.Text;
using ActiveProtect.Common.SqlModel;
using ActiveProtect.Overlay.Hit;
using ActiveProtect.Overlay.Scanned;
using ActiveProtect.Overlay.Scanning;
using ActiveProtect.SqlLite.ApplicationData;
using SharpShell.Interop;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Classes in the AppData collection never run in parallel with each other, which matters
    /// because they share one database and one set of list files.
    /// </summary>
    [Collection("AppData")]
    public class OverlayHandlerTests
    {
        [Theory]
        [InlineData(typeof(ObrotiaScanningFileIconOverlayHandler), FileType.NewFile, 90)]
        [InlineData(typeof(ObrotiaScannedFileIconOverlayHandler), FileType.SafeFile, 0)]
        [InlineData(typeof(ObrotiaHitFileIconOverlayHandler), FileType.InfectedFile, 0)]
        public void HandlerMarksThePathsOfItsListOnly(Type handlerType, FileType list, int priority)
        {
            TestFolders.Database();
            // A GUID file name keeps entries left by earlier runs from matching.
            var listed = Path.Combine(TestFolders.Downloads, Guid.NewGuid() + ".exe");
            OverlayFilePaths.WriteNewEntry(listed, list);
            var shell = (IShellIconOverlayIdentifier)Activator.CreateInstance(handlerType);

            // IsMemberOf answers S_OK (0) for a listed path and S_FALSE (1) otherwise; the
            // ".other" suffix yields a path that is in no list.
            Assert.Equal(0, shell.IsMemberOf(listed, FILE_ATTRIBUTE.FILE_ATTRIBUTE_NORMAL));
            Assert.Equal(1, shell.IsMemberOf(listed + ".other", FILE_ATTRIBUTE.FILE_ATTRIBUTE_NORMAL));
            shell.GetPriority(out var actual);
            Assert.Equal(priority, actual);
            var icon = new StringBuilder();
            shell.GetOverlayInfo(icon, 260, out _, out _);
            Assert.True(File.Exists(icon.ToString()));
        }
    }
}
