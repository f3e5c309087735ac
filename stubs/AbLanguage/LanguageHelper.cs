// Stand-in for the maker's language library: finds the program's language files
// (<program folder>/Languages/<AppName>.<language>.lang, XAML resource dictionaries holding a
// LanguageMeta entry), selects the wanted one (else the system's, else English) and merges it into
// the application's resources.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Markup;
using AbCommons.Helper;
using AbCommons.Models;
using AbLanguage.Model;

namespace AbLanguage
{
    public class LanguageHelper
    {
        private static LanguageHelper _instance;

        public static LanguageHelper Instance => _instance ?? (_instance = new LanguageHelper());

        public LanguageMeta SelectedLanguage { get; private set; } = new LanguageMeta();

        public List<LanguageMeta> Languages { get; } = new List<LanguageMeta>();

        public Task Init(AppInformation appInformation, string language) =>
            Init(Path.Combine(ApplicationHelper.GetApplicationPath(), "Languages"), appInformation.AppName, language);

        /// <summary>
        /// The running program's own language files, named after its assembly.
        /// </summary>
        public Task Init(string language) =>
            Init(Path.Combine(ApplicationHelper.GetApplicationPath(), "Languages"),
                (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Name, language);

        private Task Init(string folder, string appName, string language)
        {
            Languages.Clear();
            var dictionaries = new Dictionary<LanguageMeta, ResourceDictionary>();
            if (Directory.Exists(folder))
            {
                foreach (var file in Directory.GetFiles(folder, appName + ".*.lang"))
                {
                    ResourceDictionary dictionary;
                    using (var stream = File.OpenRead(file)) dictionary = (ResourceDictionary)XamlReader.Load(stream);
                    var meta = Helper.InternalLanguageHelper.GetLanguageMetaObjectFromLanguageResource(dictionary);
                    if (meta == null) continue;
                    meta.FilePath = file;
                    Languages.Add(meta);
                    dictionaries[meta] = dictionary;
                }
            }
            var wanted = string.IsNullOrEmpty(language) ? CultureInfo.CurrentUICulture.TwoLetterISOLanguageName : language;
            var selected = Languages.FirstOrDefault(l => l.LanguageName == wanted) ?? Languages.FirstOrDefault(l => l.LanguageName == "en");
            if (selected == null) return Task.CompletedTask;
            SelectedLanguage = selected;
            Application.Current?.Resources.MergedDictionaries.Add(dictionaries[selected]);
            return Task.CompletedTask;
        }
    }
}
