// Stand-in for the maker's language library: reads the LanguageMeta entry of a language file.
using System.Linq;
using System.Windows;
using AbLanguage.Model;

namespace AbLanguage.Helper
{
    public static class InternalLanguageHelper
    {
        /// <summary>
        /// The key of the meta entry: "LanguageMeta" or one ending in ".LanguageMeta"; null if none.
        /// </summary>
        public static object GetMetaKey(ResourceDictionary dictionary) =>
            dictionary?.Keys.Cast<object>().FirstOrDefault(key =>
                key.ToString() == "LanguageMeta" || key.ToString().EndsWith(".LanguageMeta"));

        public static LanguageMeta GetLanguageMetaObjectFromLanguageResource(ResourceDictionary dictionary)
        {
            var key = GetMetaKey(dictionary);
            return key == null ? null : dictionary[key] as LanguageMeta;
        }
    }
}
