/*
 * Reads a language file in the older XML form. The Language element's attributes become the
 * returned metadata, and each Entry's Key and text fill the values dictionary. A file with any
 * other root element is refused with InvalidDataException.
 */
using System.IO;
using WellaNia.Legacy;
using Xunit;

namespace Security.Tests
{
    public class LegacyLanguageFileTests
    {
        [Fact]
        public void OldFileGivesItsMetaAndEntries()
        {
            var path = TestFolders.NewFile("old.de.lang",
                "<Language LanguageName=\"de\" AssemblyName=\"WellaNia\" Translator=\"Ann\" Version=\"2.5\">" +
                "<Entry Key=\"WellaNia.Save\">Speichern</Entry><Entry Key=\"WellaNia.Load\">Laden</Entry></Language>");

            var meta = LegacyLanguageSerializationHelper.ReadOldLanguageFile(path, out var values);

            Assert.Equal("de", meta.LanguageName);
            Assert.Equal("WellaNia", meta.AssemblyName);
            Assert.Equal("Ann", meta.Translator);
            // The Version attribute text "2.5" comes back as the float 2.5.
            Assert.Equal(2.5f, meta.Version);
            Assert.Equal("Speichern", values["WellaNia.Save"]);
            Assert.Equal(2, values.Count);
        }

        [Fact]
        public void FileOfAnotherFormIsRefused()
        {
            var path = TestFolders.NewFile("new.de.lang",
                "<ResourceDictionary xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" />");

            // A XAML resource dictionary root is not the old form, so reading it throws instead of
            // returning empty values.
            Assert.Throws<InvalidDataException>(() => LegacyLanguageSerializationHelper.ReadOldLanguageFile(path, out _));
        }
    }
}
