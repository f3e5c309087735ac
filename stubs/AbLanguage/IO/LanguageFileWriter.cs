// Stand-in for the maker's language library: writes a language file, a XAML resource dictionary
// with the LanguageMeta entry (key "<AssemblyName>.LanguageMeta") and one string per key, its
// whitespace preserved so that XAML reads it back unchanged.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Linq;
using AbLanguage.Model;

namespace AbLanguage.IO
{
    public static class LanguageFileWriter
    {
        private static readonly XNamespace Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        private static readonly XNamespace Xaml = "http://schemas.microsoft.com/winfx/2006/xaml";
        private static readonly XNamespace System = "clr-namespace:System;assembly=mscorlib";
        private static readonly XNamespace Model = "clr-namespace:AbLanguage.Model;assembly=AbLanguage";

        /// <summary>
        /// Writes the file at meta.FilePath and returns that path.
        /// </summary>
        public static string Save(LanguageMeta meta, Dictionary<string, string> values)
        {
            var root = new XElement(Presentation + "ResourceDictionary",
                new XAttribute(XNamespace.Xmlns + "x", Xaml), new XAttribute(XNamespace.Xmlns + "sys", System),
                new XAttribute(XNamespace.Xmlns + "meta", Model),
                new XElement(Model + "LanguageMeta",
                    new XAttribute(Xaml + "Key", meta.AssemblyName + ".LanguageMeta"),
                    new XAttribute("LanguageName", meta.LanguageName ?? ""),
                    new XAttribute("AssemblyName", meta.AssemblyName ?? ""),
                    new XAttribute("Translator", meta.Translator ?? ""),
                    new XAttribute("Version", meta.Version.ToString(CultureInfo.InvariantCulture)),
                    new XAttribute("DateOfTranslation", meta.DateOfTranslation.ToString("s", CultureInfo.InvariantCulture))));
            foreach (var pair in values)
                root.Add(new XElement(System + "String", new XAttribute(Xaml + "Key", pair.Key),
                    new XAttribute(XNamespace.Xml + "space", "preserve"), pair.Value));
            Directory.CreateDirectory(Path.GetDirectoryName(meta.FilePath));
            root.Save(meta.FilePath);
            return meta.FilePath;
        }
    }
}
