// Stand-in for the maker's language library: the description of one language file.
using System;
using System.Globalization;

namespace AbLanguage.Model
{
    public class LanguageMeta
    {
        /// <summary>
        /// The two-letter language name, e.g. "en".
        /// </summary>
        public string LanguageName { get; set; } = "";
        public string AssemblyName { get; set; }
        public string FilePath { get; set; }
        public string Translator { get; set; }
        public float Version { get; set; }
        public DateTime DateOfTranslation { get; set; }

        public CultureInfo CultureInfo => new CultureInfo(LanguageName ?? "");

        /// <summary>
        /// Two metas are the same language; callers compare metas of one assembly's files.
        /// </summary>
        public override bool Equals(object obj) =>
            obj is LanguageMeta other && other.LanguageName == LanguageName;

        public override int GetHashCode() => (LanguageName ?? "").GetHashCode();
    }
}
