using System.Collections.Generic;
using System.Windows;
using AbLanguage.Model;

namespace WellaNia.Model
{
    /// <summary>
    /// One loaded language file: its meta entry and its resource dictionary.
    /// </summary>
    public class Language
    {
        public Language(LanguageMeta languageMeta, ResourceDictionary languageDictionary)
        {
            LanguageMeta = languageMeta;
            LanguageDictionary = languageDictionary;
        }

        public LanguageMeta LanguageMeta { get; }
        public ResourceDictionary LanguageDictionary { get; }
    }

    /// <summary>
    /// The entry of the target language list that adds a new language.
    /// </summary>
    public class NewLanguageMeta : LanguageMeta
    {
        public NewLanguageMeta()
        {
            LanguageName = "+";
        }
    }

    /// <summary>
    /// Orders languages by name; an empty entry comes first.
    /// </summary>
    public class LanguageMetaComparer : IComparer<LanguageMeta>
    {
        public int Compare(LanguageMeta x, LanguageMeta y) =>
            string.CompareOrdinal(x?.LanguageName, y?.LanguageName);
    }
}
