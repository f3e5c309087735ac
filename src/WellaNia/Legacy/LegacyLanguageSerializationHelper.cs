using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using System.Xml.Linq;
using AbLanguage.Helper;
using AbLanguage.IO;
using AbLanguage.Model;

namespace WellaNia.Legacy
{
    /// <summary>
    /// Reads language files of the old format and writes them as new language files. The old
    /// format is XML that is no XAML:
    /// &lt;Language LanguageName="de" AssemblyName="App" Translator="..." Version="1.0"&gt;
    ///   &lt;Entry Key="App.Save"&gt;Speichern&lt;/Entry&gt; ...
    /// &lt;/Language&gt;
    /// </summary>
    public static class LegacyLanguageSerializationHelper
    {
        /// <summary>
        /// Writes the old file as "&lt;AssemblyName&gt;.&lt;language&gt;.lang" in its folder (in
        /// place when it has that name) and returns the new file's dictionary, whose LanguageMeta
        /// carries the new file's path.
        /// </summary>
        public static ResourceDictionary ConvertOldLanguageFile(string path)
        {
            var meta = ReadOldLanguageFile(path, out var values);
            meta.FilePath = Path.Combine(Path.GetDirectoryName(path),
                meta.AssemblyName + "." + meta.CultureInfo.TwoLetterISOLanguageName + ".lang");
            var newFile = LanguageFileWriter.Save(meta, values);
            var dictionary = (ResourceDictionary)XamlReader.Load(new System.Xaml.XamlXmlReader(newFile));
            InternalLanguageHelper.GetLanguageMetaObjectFromLanguageResource(dictionary).FilePath = newFile;
            return dictionary;
        }

        /// <summary>
        /// The meta data and the entries of an old language file; a file of another form throws
        /// InvalidDataException.
        /// </summary>
        public static LanguageMeta ReadOldLanguageFile(string path, out Dictionary<string, string> values)
        {
            var root = XDocument.Load(path).Root;
            if (root?.Name != "Language" || string.IsNullOrEmpty((string)root.Attribute("LanguageName"))
                || string.IsNullOrEmpty((string)root.Attribute("AssemblyName")))
                throw new InvalidDataException(path + " is not an old language file");
            values = root.Elements("Entry").ToDictionary(entry => (string)entry.Attribute("Key"), entry => entry.Value);
            return new LanguageMeta
            {
                LanguageName = (string)root.Attribute("LanguageName"),
                AssemblyName = (string)root.Attribute("AssemblyName"),
                Translator = (string)root.Attribute("Translator"),
                Version = float.Parse((string)root.Attribute("Version") ?? "1", CultureInfo.InvariantCulture),
                DateOfTranslation = DateTime.Now
            };
        }
    }
}
