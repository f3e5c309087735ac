/*
 * Exercises the download file handler in a throwaway folder. Each test builds handlers, appends
 * text through short-lived writers and checks the ".part" file on disk. A handler creates
 * "<destination>.part" as soon as it is made, writers append to it, and finishing moves it onto
 * the destination. Finishing and resetting both throw while any writer is open, so each writer has
 * to be disposed first. Download items are also round-tripped through a DataContractSerializer to
 * show that a restored item still reaches its part file.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using DraneRia.Core;
using DraneRia.Data;
using DraneRia.FileHandler;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The downloader's file side, as HttpHandler and DownloadContainer use it. (Its state
    /// notifications go through WPF's dispatcher, which does not run here.)
    /// </summary>
    public class DownloadFileTests
    {
        /// <summary>
        /// The folder name holds a fresh GUID, so each test instance gets its own folder and runs
        /// never share part files or clash on names.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "downloads-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Opens a writer, appends the bytes and disposes the writer at once, so no writer stays
        /// open to block finishing or resetting. The count passed equals text.Length because ASCII
        /// encodes every char as one byte.
        /// </summary>
        private static void Append(DownloadFileHandler handler, string text)
        {
            using (var writer = handler.CreateFileWriter())
                writer.Write(Encoding.ASCII.GetBytes(text), text.Length);
        }

        [Fact]
        public void PartFileIsWrittenResumedAndMovedIntoPlace()
        {
            var data = new DownloadItemData(new Uri("http://downloads.example/files/setup.exe"), _folder);
            var handler = data.CreateFileHandler();
            Assert.Equal("setup.exe", data.FileName);
            // Creating the handler has already created the empty part file beside the destination.
            Assert.True(File.Exists(data.FileDestination + ".part"));
            Assert.False(handler.IsAlreadyStarted());

            Append(handler, "first ");
            Append(handler, "second");
            Assert.True(handler.IsAlreadyStarted());
            // The two appends add up: "first " is 6 bytes and "second" is 6 more, giving 12.
            Assert.Equal(12, handler.GetAlreadyDownloadedSize());

            var open = handler.CreateFileWriter();
            // An open writer makes finishing throw; disposing it on the next line is what lets the
            // move go through.
            Assert.Throws<InvalidOperationException>(() => handler.FinishDownloadFile());
            open.Dispose();
            handler.FinishDownloadFile();

            Assert.False(File.Exists(data.FileDestination + ".part"));
            Assert.Equal("first second", File.ReadAllText(data.FileDestination));
            Assert.True(handler.IsFinished(new DownloadItemState()));
        }

        /// <summary>
        /// Writes the value to memory and reads it back. Rewinding to 0 is needed because
        /// WriteObject leaves the stream at its end, where ReadObject would find nothing.
        /// </summary>
        private static T SavedAndLoaded<T>(T value)
        {
            var serializer = new DataContractSerializer(typeof(T));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, value);
                stream.Position = 0;
                return (T)serializer.ReadObject(stream);
            }
        }

        [Fact]
        public void SavedDownloadComesBackWithItsStateAndPartFile()
        {
            var state = new DownloadItemState();
            // The change is made without notification so no dispatcher is needed to apply it.
            state.ChangeWithoutNotification(DownloadState.Finished, 5, 5);
            Assert.Equal(DownloadState.Finished, SavedAndLoaded(state).State);

            var data = SavedAndLoaded(new DownloadItemData(new Uri("http://downloads.example/files/saved.exe"), _folder));
            var moved = Path.Combine(_folder, "moved", "saved.exe");
            // The "moved" subfolder was never created here. Only the part file arrives there,
            // because the download was never finished.
            data.CreateFileHandler().MoveDownloadFile(moved);
            Assert.True(File.Exists(moved + ".part"));
            Assert.False(File.Exists(moved));
        }

        [Fact]
        public void SecondHandlerForTheSameNameGetsANumberedName()
        {
            var first = new DownloadFileHandler(_folder, "Test1.part", true);
            // The second handler asks for the same name, so its destination gets "(1)" before the
            // extension: "Test1.part" becomes "Test1(1).part", with its own part file
            // "Test1(1).part.part".
            var second = new DownloadFileHandler(_folder, "Test1.part", true);

            Assert.Equal(Path.Combine(_folder, "Test1.part"), first.DestinationPath);
            Assert.Equal(Path.Combine(_folder, "Test1(1).part"), second.DestinationPath);
            Assert.True(File.Exists(second.DestinationPath + ".part"));

            // Not a new file: what was there is deleted and the name is kept.
            var again = new DownloadFileHandler(_folder, "Test1.part", false);
            Assert.Equal(first.DestinationPath, again.DestinationPath);
        }

        [Fact]
        public void ResetEmptiesTheDownloadUnlessAWriterIsOpen()
        {
            var handler = new DownloadFileHandler(_folder, "reset.bin", true);
            Append(handler, "partial data");

            var open = handler.CreateFileWriter();
            Assert.Throws<InvalidOperationException>(() => handler.ResetFile());
            open.Dispose();
            // Reset succeeds only once the open writer is disposed. It empties the download, so
            // the downloaded size and FileSize both drop to 0.
            handler.ResetFile();

            Assert.Equal(0, handler.GetAlreadyDownloadedSize());
            Assert.Equal(0, handler.FileSize);
        }
    }
}
