using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;

using AbCommons.Commands;

using AbGui;
using AbGui.Controls.Dialogs.InternalMessageBox;

using AbLanguage;
using AbLanguage.Helper;
using AbLanguage.IO;
using AbLanguage.Model;

using AbLog;

using WellaNia.Helper;
using WellaNia.Legacy;
using WellaNia.Model;

namespace WellaNia.ViewModel.ViewModels
{
	/// <summary>
	/// Editor which provides some functionality to edit language files
	/// </summary>
	internal class MainViewModel : INotifyPropertyChanged
	{
		#region private fields

		/// <summary>
		/// Currently selected target language, to which other values are translated.
		/// </summary>
		private LanguageMeta _targetLanguage;

		/// <summary>
		/// Currently source language, from which other values are translated.
		/// </summary>
		private LanguageMeta _sourceLanguage;

		/// <summary>
		/// Currently selected application, which was translated.
		/// </summary>
		private string _appName;

		/// <summary>
		/// Name of translator.
		/// </summary>
		private string _translator;

		/// <summary>
		/// Version of translation.
		/// </summary>
		private float _version;

		/// <summary>
		/// Dictionary containing all language resources, which are specified by a assembly.
		/// </summary>
		private Dictionary<string, List<Language>> _languages;

		/// <summary>
		/// Collection of all language rows.
		/// </summary>
		private ObservableCollection<LanguageRow> _rows;

		/// <summary>
		/// Indicates if developer mode is enabled. Developermode shows languages which are not relevant for usage by end user.
		/// This languages will still be shown, when a language is loaded by language file.
		/// </summary>
		private bool _developerMode;

		/// <summary>
		/// Indicates if load button should be shown.
		/// </summary>
		private bool _showLoadButton;

		private string _errorText;
		private bool _isError;

		#endregion

		#region public properties

		/// <summary>
		/// Contains the error text to show.
		/// </summary>
		public string ErrorText
		{
			get { return this._errorText; }
			set
			{
				this._errorText = value;
				this.OnPropertyChanged(nameof(this.ErrorText));
			}
		}

		/// <summary>
		/// Indicates if an error is occured.
		/// </summary>
		public bool IsError
		{
			get { return this._isError; }
			set
			{
				this._isError = value;
				this.OnPropertyChanged(nameof(this.IsError));
			}
		}

		#endregion

		#region ctor

		/// <summary>
		/// Initializes a new instance of the <see cref="MainViewModel" /> class.
		/// </summary>
		/// <param name="lang">The lang.</param>
		public MainViewModel(string lang)
		{
			this.Init();

			this.ShowLoadButton = true;
			this.InitLanguage(lang);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MainViewModel" /> class.
		/// </summary>
		/// <param name="langFolderPath">The langFile.</param>
		/// <param name="lang">The lang.</param>
		public MainViewModel(string langFolderPath, string lang)
		{
			this.Init();

			var languageMeta = this.LoadFiles(langFolderPath);

			if (string.IsNullOrEmpty(lang))
			{
				lang = languageMeta?.LanguageName;
			}

			this.InitLanguage(lang);

			this.FillMetadata(languageMeta);
		}

		private async void InitLanguage(string lang)
		{
			await LanguageHelper.Instance.Init(lang);
		}

		private void Init()
		{
			var allCultures = CultureInfo.GetCultures(CultureTypes.AllCultures);

			Languages = new ObservableCollection<KeyValuePair<string, CultureInfo>>(
				allCultures
					.Select(p => new KeyValuePair<string, CultureInfo>(p.DisplayName, p))
					.Where(p => !string.IsNullOrEmpty(p.Value.Name))
					.OrderBy(p => p.Key));
		}

		#endregion

		#region properties

		/// <summary>
		/// Available languages, which are supported by .Net Framework.
		/// Inizialized with CultureInfo.GetCultures(CultureTypes.AllCultures)
		/// </summary>
		public ObservableCollection<KeyValuePair<string, CultureInfo>> Languages
		{
			get;
			set;
		} = new ObservableCollection<KeyValuePair<string, CultureInfo>>();

		/// <summary>
		/// Gets or sets the name of the application for which a translation is used.
		/// </summary>
		public string AppName
		{
			get { return this._appName; }
			set
			{
				this._appName = value;
				this.OnPropertyChanged(nameof(this.AppName));
			}
		}

		/// <summary>
		/// Gets or sets if developer mode is enabled. Developermode shows languages which are not relevant for usage by end user.
		/// This languages will still be shown, when a language is loaded by language file.
		/// </summary>
		public bool DeveloperMode
		{
			get { return this._developerMode; }
			set
			{
				this._developerMode = value;
				this.OnPropertyChanged(nameof(this.DeveloperMode));
				this.OnPropertyChanged(nameof(this.ShowLoadButton));
			}
		}


		/// <summary>
		/// Gets the indicator if load button should be shown.
		/// </summary>
		public bool ShowLoadButton
		{
			get { return this._showLoadButton || this._developerMode; }
			set
			{
				this._showLoadButton = value;
				this.OnPropertyChanged(nameof(this.ShowLoadButton));
			}
		}

		/// <summary>
		/// Gets the source languages. The source languages are all languages, which have been build by developer and so the source values are found.
		/// </summary>
		public ObservableCollection<LanguageMeta> SourceLanguages => _languagesToSelect;

		/// <summary>
		/// Gets the destination languages, which has been build by developer and so the source values are found, 
		/// plus one <see cref="NewLanguageMeta" /> instance to add a new language.
		/// </summary>
		public ObservableCollection<LanguageMeta> DestinationLanguages
		{
			get
			{
				var resultList = new List<LanguageMeta>(_languagesToSelect);
				if (!resultList.Contains(_targetLanguage))
				{
					resultList.Add(_targetLanguage);
					resultList.Sort(new LanguageMetaComparer());
				}

				return new ObservableCollection<LanguageMeta>(resultList)
				{
					new NewLanguageMeta()
				};
			}
		}

		/// <summary>
		/// Gets or sets the selected source language.
		/// </summary>
		public LanguageMeta SelectedSourceLanguage
		{
			get { return this._sourceLanguage; }
			set
			{
				_sourceLanguage = value;
				SetSourceLanguageEx(value);
				OnPropertyChanged(nameof(SelectedSourceLanguage));
			}
		}


		public void AddNewSelectedTargetLanguage(CultureInfo culture)
		{
			if (culture == null)
			{
				return;
			}

			var languageMeta = new LanguageMeta
			{
				LanguageName = culture.Name
			};

			if (this._languages[this.AppName].Select(p => p.LanguageMeta).Contains(languageMeta))
			{
				this.SetTargetLanguage(this._languages[this.AppName].Select(p => p.LanguageMeta).First(languageMeta.Equals));
			}
			else
			{
				languageMeta.FilePath = Path.GetDirectoryName(_targetLanguage.FilePath)
					+ Path.DirectorySeparatorChar
					+ Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(_targetLanguage.FilePath))
					+ "." + culture.TwoLetterISOLanguageName + ".lang";

				languageMeta.AssemblyName = this._targetLanguage.AssemblyName;

				_targetLanguage = languageMeta;

				OnPropertyChanged(nameof(this.DestinationLanguages));
				OnPropertyChanged(nameof(this.SelectedTargetLanguage));
			}

			this.SetTargetLanguage(_targetLanguage);

			OnPropertyChanged(nameof(this.SelectedTargetLanguage));

			this.IsModified = false;
		}

		public LanguageMeta SelectedTargetLanguage
		{
			get { return this._targetLanguage; }
			set
			{
				if (value is NewLanguageMeta)
				{
					_targetLanguage = _sourceLanguage;
					SetTargetLanguage(_targetLanguage);
					OnPropertyChanged(nameof(SelectedTargetLanguage));
					ShowChooseLanguageDialog();
					IsModified = false;
				}
				else
				{
					_targetLanguage = value;
					SetTargetLanguage(_targetLanguage);
					OnPropertyChanged(nameof(this.SelectedTargetLanguage));
					IsModified = false;
				}
			}
		}

		private CultureInfo ShowChooseLanguageDialog()
		{
			ShowLanguageSelectionDialog = true;
			return new CultureInfo("DE");
		}

		/// <summary>
		/// Gets or sets the name of the translator.
		/// </summary>
		public string Translator
		{
			get { return this._translator; }
			set
			{
				this._translator = value;
				this.OnPropertyChanged(nameof(this.Translator));
			}
		}

		/// <summary>
		/// Gets or sets the version of the translation.
		/// </summary>
		public float Version
		{
			get { return this._version; }
			set
			{
				this._version = value;
				this.OnPropertyChanged(nameof(this.Version));
			}
		}

		/// <summary>
		/// All the languages of a project.
		/// </summary>
		public ObservableCollection<LanguageRow> Rows
		{
			get { return this._rows; }
		}

		#endregion

		#region Commands

		private RelayCommand _targetChangedCommand;
		private RelayCommand _languageChangeCancelCommand;
		private RelayCommandGeneric<CultureInfo> _languageChangedCommand;
		private bool _isModified;

		public ICommand TargetChangedCommand
		{
			get
			{
				return this._targetChangedCommand ??
					(this._targetChangedCommand = new RelayCommand(o =>
					{
						this.IsModified = true;
					}));
			}
		}

		public ICommand LanguageChangeCancelCommand
		{
			get
			{
				return this._languageChangeCancelCommand ??
					(this._languageChangeCancelCommand = new RelayCommand(o =>
					{
						this.ShowLanguageSelectionDialog = false;
					}));
			}
		}

		public ICommand LanguageChangedCommand
		{
			get
			{
				return this._languageChangedCommand ??
					   (this._languageChangedCommand = new RelayCommandGeneric<CultureInfo>(selectedLanguage =>
					   {
						   this.AddNewSelectedTargetLanguage(selectedLanguage);
						   this.ShowLanguageSelectionDialog = false;
					   }));
			}
		}

		public bool IsModified
		{
			get { return this._isModified; }
			set
			{
				this._isModified = value;
				this.OnPropertyChanged(nameof(this.IsModified));
			}
		}

		private RelayCommand _loadFileCommand;

		public ICommand LoadFileCommand
			=> this._loadFileCommand ??
				(this._loadFileCommand = new RelayCommand(o =>
				{
					if (this.SelectedTargetLanguage == null || !this.IsModified
						|| MessageBox.Show(Application.Current.FindResource("WellaNia.PossibleDataLossDescription") as string,
							Application.Current.FindResource("WellaNia.PossibleDataLoss") as string,
							MessageBoxButton.YesNo) == MessageBoxResult.Yes)
					{
						var fileDialogLanguageFileString = Application.Current.FindResource("WellaNia.SelectLanguageFile") as string;

						string langFile = PathSelectionHelper.SelectLanguageFilePath(fileDialogLanguageFileString);

						var selectedLanguage = this.LoadFiles(langFile);
						this.FillMetadata(selectedLanguage);
					}
				}));

		/// <summary>
		/// Loads all available languages from the folder of a specific language file.
		/// </summary>
		/// <param name="langFilePath">Application language file.</param>
		/// <returns>
		///   The <see cref="LanguageMeta" /> of the selected file, otherwise <c>null</c>.
		/// </returns>
		private LanguageMeta LoadFiles(string langFilePath)
		{
			// Check if file exists
			if (File.Exists(langFilePath))
			{
				var hasError = false;
				// Initialize languages dictionary which contains all loaded languages of application
				this._languages = new Dictionary<string, List<Language>>();

				// Initialize result which contains informations about file which has been selected initialy
				LanguageMeta selectedMainLanguageMeta = null;
				// Get all other lang files besides selected language file
				string[] langFiles = Directory.GetFiles(Path.GetDirectoryName(langFilePath), "*.lang");

				// Check if other lang files exist
				if (langFiles.Length > 0)
				{
					// Iterate through all lang files
					foreach (string file in langFiles)
					{
						try
						{
							// Initialize a variable for the loaded language resource
							ResourceDictionary xamlLangResource = null;

							bool isOldLangFile = false;

							// Try to parse languagefile
							try
							{
								// Read all content of language file into a object of type ResourceDictionary
								using (var reader = new System.Xaml.XamlXmlReader(file))
									xamlLangResource = XamlReader.Load(reader) as ResourceDictionary;
							}
							catch (XamlParseException e)
							{
								Log.Instance.Error($"{file} could not be loaded as new language file.{Environment.NewLine}Exception: {e}");
								try
								{
									xamlLangResource = LegacyLanguageSerializationHelper.ConvertOldLanguageFile(file);
									isOldLangFile = true;
								}
								catch (Exception ex)
								{
									Log.Instance.Error($"{file} could not be loaded as old language file.{Environment.NewLine}Exception: {ex}");
									hasError = true;
								}
							}


							// Check langResource
							if (xamlLangResource != null)
							{
								// Get LanguageMeta informations from loaded langResource
								var languageMeta = InternalLanguageHelper.GetLanguageMetaObjectFromLanguageResource(xamlLangResource);

								// Check if LanguageMeta informations were found
								if (languageMeta != null)
								{
									// Save selectedLanguageInfo if lang file is relevant language file
									if (file.Equals(langFilePath, StringComparison.InvariantCultureIgnoreCase))
									{
										selectedMainLanguageMeta = languageMeta;
									}

									// Set file path which has been found for languageMeta
									if (!isOldLangFile)
									{
										languageMeta.FilePath = file;
									}

									// Check if language key already exists for application
									if (this._languages.ContainsKey(languageMeta.AssemblyName))
									{
										// Add Language to existing language list
										this._languages[languageMeta.AssemblyName].Add(new Language(languageMeta, xamlLangResource));
									}
									else
									{
										// Add new Language to new language list
										this._languages.Add(
											languageMeta.AssemblyName,
											new List<Language>
											{
												new Language(languageMeta, xamlLangResource)
											});
									}
								}
							}
						}
						catch (Exception e)
						{
							Log.Instance.Error("Error loading lang file: " + file + Environment.NewLine + "Exception: " + e);
							hasError = true;
						}
					}

					if (hasError)
					{
						App.ShowErrorDialog();
					}

					// Return the meta informations of the selected file
					return selectedMainLanguageMeta;
				}
			}

			// Return null if no language files found
			return null;
		}

		private void FillMetadata(LanguageMeta selected)
		{
			if (selected != null)
			{
				this.AppName = selected.AssemblyName;
				this.Translator = selected.Translator;
				this.Version = selected.Version;

				if (this._languages != null && this._languages.ContainsKey(selected.AssemblyName))
				{
					var translations = this._languages[selected.AssemblyName];

					this._languagesToSelect =
						new ObservableCollection<LanguageMeta>(translations.Select(x => x.LanguageMeta).ToList());

					this.LoadKeys();

					this.SetSourceLanguageEx(selected);
					this.SetTargetLanguage(selected);
				}

				this.OnPropertyChanged(nameof(SourceLanguages));
				this.OnPropertyChanged(nameof(this.DestinationLanguages));
			}
		}

		private void LoadKeys()
		{
			this._rows = new ObservableCollection<LanguageRow>();

			foreach (var pair in this._languages)
			{
				LoadKeysForProject(pair.Key, pair.Value);
			}

			this.OnPropertyChanged(nameof(this.Rows));
		}

		private void LoadKeysForProject(string project, List<Language> list)
		{
			if (list != null && list.Count > 0)
			{
				foreach (var language in list)
				{
					var dic = language.LanguageDictionary;

					if (dic != null)
					{
						foreach (DictionaryEntry item in dic)
						{
							if (!item.Key.ToString().EndsWith(".LanguageMeta") && !item.Key.ToString().Equals("LanguageMeta"))
							{
								var tmpRow = new LanguageRow { Key = item.Key.ToString(), Project = project };

								if (!this._rows.Contains(tmpRow))
								{
									this._rows.Add(tmpRow);
								}
							}
						}
					}
				}
			}
		}

		private void SetSourceLanguageEx(LanguageMeta source)
		{
			if (this.Rows != null && this.Rows.Count > 0)
			{
				if (source != null && this._languages != null && this._languages.Count > 0)
				{
					foreach (var pair in this._languages)
					{
						var sourceTranslation = pair.Value.Find(p => p.LanguageMeta.LanguageName.Equals(source.LanguageName));
						var english = pair.Value.Find(p => p.LanguageMeta.LanguageName.Equals("en"));

						ResourceDictionary sourceDictionary = null;
						ResourceDictionary englishDictionary = null;

						if (sourceTranslation != null)
						{
							sourceDictionary = sourceTranslation.LanguageDictionary;
						}
						if (english != null)
						{
							englishDictionary = english.LanguageDictionary;
						}

						var rowsToSet = this.Rows.Where(p => pair.Key.Equals(p.Project)).ToList();

						if (rowsToSet.Count > 0)
						{
							foreach (var row in rowsToSet)
							{
								string value = null;
								if (sourceDictionary != null)
									value = sourceDictionary[row.Key] as string;
								if (value == null && englishDictionary != null)
									value = englishDictionary[row.Key] as string;
								row.Source = value;
							}
						}
					}
				}
				else
				{
					foreach (var row in this.Rows)
					{
						row.Source = null;
					}
				}
			}

			this._sourceLanguage = source;
			this.OnPropertyChanged(nameof(this.SelectedSourceLanguage));
		}

		private void SetTargetLanguage(LanguageMeta target)
		{
			if (target != null)
			{
				if (this.Rows != null && this.Rows.Count > 0)
				{
					foreach (var row in this.Rows)
					{
						row.Target = null;
					}

					if (this._languages != null && this._languages.Count > 0)
					{
						foreach (var pair in this._languages)
						{
							var lang = pair.Value.Find(p => p.LanguageMeta.LanguageName.Equals(target.LanguageName));

							if (lang != null)
							{
								var dic = new ResourceDictionary();
								if (lang.LanguageDictionary != null)
								{
									dic = lang.LanguageDictionary;
								}

								var rowsToSet = this.Rows.Where(p => lang.LanguageMeta.AssemblyName.Equals(p.Project)).ToList();

								if (rowsToSet.Count > 0)
								{
									foreach (var row in rowsToSet)
									{
										row.Target = dic[row.Key] as string;
									}
								}
							}
						}
					}
				}

				this._targetLanguage = target;
				this.Translator = target.Translator;

				this.Version = target.Version;

				this.OnPropertyChanged(nameof(this.SelectedTargetLanguage));
			}
		}

		private static bool ChangesExist(ResourceDictionary oldDictionary, Dictionary<string, string> newValues)
		{
			if (oldDictionary == null)
			{
				return true;
			}

			var metaKey = InternalLanguageHelper.GetMetaKey(oldDictionary);

			foreach (DictionaryEntry entry in oldDictionary)
			{
				var oldKey = (string)entry.Key;

				if (oldKey.Equals(metaKey))
				{
					continue;
				}

				if (!newValues.ContainsKey(oldKey))
				{
					return true;
				}

				var newValue = newValues[oldKey];

				var oldValue = entry.Value as string;
				if (!newValue.Equals(oldValue))
				{
					return true;
				}
			}

			foreach (var newValue in newValues)
			{
				if (!oldDictionary.Contains(newValue.Key))
				{
					return true;
				}
			}

			return false;
		}

		private void SaveMainAssemblyLanguageFile(
			LanguageMeta selectedMainLanguageMeta,
			ref List<string> filesToStore)
		{
			var result = this.Rows.Where(p => (string.IsNullOrEmpty(p.Project) || p.Project.Equals(this.AppName)) && !string.IsNullOrEmpty(p.Target));
			var activeLanguage = this._languages[this.AppName].Find(p => p.LanguageMeta.CultureInfo.Equals(selectedMainLanguageMeta.CultureInfo));

			Dictionary<string, string> dictionary = result.ToDictionary(p => p.Key, s => s.Target);

			if (dictionary.Count > 0)
			{
				if (ChangesExist(activeLanguage?.LanguageDictionary, dictionary))
				{
					selectedMainLanguageMeta.Translator = this.Translator;
					
					++this.SelectedTargetLanguage.Version;
					this.Version = this.SelectedTargetLanguage.Version;

					selectedMainLanguageMeta.DateOfTranslation = DateTime.Now;

					filesToStore.Add(LanguageFileWriter.Save(selectedMainLanguageMeta, dictionary));
				}
			}
		}

		private void SaveOtherLanguageFile(string assemblyName, LanguageMeta selectedMainLanguageMeta, ref List<string> filesToStore)
		{
			var result = this.Rows.Where(p => assemblyName.Equals(p.Project) && !string.IsNullOrEmpty(p.Target));

			var dictionary = result.ToDictionary(p => p.Key, s => s.Target);
			var activeLanguage = this._languages[assemblyName].Find(p => p.LanguageMeta.CultureInfo.Equals(selectedMainLanguageMeta.CultureInfo));

			if (dictionary.Count > 0)
			{
				if (ChangesExist(activeLanguage?.LanguageDictionary, dictionary))
				{
					var langMeta =
						InternalLanguageHelper.GetLanguageMetaObjectFromLanguageResource(activeLanguage?.LanguageDictionary);

					if (langMeta != null)
					{
						++langMeta.Version;
						langMeta.Translator = this.Translator;
						langMeta.DateOfTranslation = DateTime.Now;
					}
					else
					{
						langMeta = new LanguageMeta
						{
							LanguageName = selectedMainLanguageMeta.LanguageName,
							AssemblyName = assemblyName,
							Version = 1.0f,
							Translator = this.Translator,
							DateOfTranslation = DateTime.Now
						};
						langMeta.FilePath = Path.Combine(Path.GetDirectoryName(selectedMainLanguageMeta.FilePath), assemblyName + "." + langMeta.CultureInfo.TwoLetterISOLanguageName + ".lang");
					}

					filesToStore.Add(LanguageFileWriter.Save(langMeta, dictionary));
				}
			}
		}

		private RelayCommand _saveCommand;

		public ICommand SaveCommand
			=> this._saveCommand ??
				(this._saveCommand = new RelayCommand(o =>
				{
					var languageMeta = this.SelectedTargetLanguage;
					var filesToStore = new List<string>();

					try
					{
						// This has to be saved at first!
						this.SaveMainAssemblyLanguageFile(languageMeta, ref filesToStore);

						foreach (var allLanguages in this._languages)
						{
							if (!allLanguages.Key.Equals(this.AppName))
							{
								this.SaveOtherLanguageFile(allLanguages.Key, languageMeta, ref filesToStore);
							}
						}
					}
					catch (Exception)
					{
						filesToStore.Clear();
						InternalMessageBoxHelper.Show(Application.Current.FindResource("WellaNia.ErrorWhileSaving") as string, InternalMessageBoxImage.Error, MessageBoxButton.OK);
						// the changes are not saved, so they stay marked
						return;
					}

					if (filesToStore.Count > 0)
					{
						InternalMessageBoxHelper.Show("Info", Application.Current.FindResource("WellaNia.SaveToDesktop") as string, InternalMessageBoxImage.Question, MessageBoxButton.YesNo, result =>
						{
							if (result == MessageBoxResult.Yes)
							{
								var zipPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), languageMeta.AssemblyName + ".zip");
								// an export from an earlier save is replaced
								File.Delete(zipPath);
								using (var archive = ZipFile.Open(zipPath, ZipArchiveMode.Create))
								{
									foreach (var toStore in filesToStore)
									{
										archive.CreateEntryFromFile(toStore, Path.GetFileName(toStore));
									}
								}
							}
						});
					}

					this.IsModified = false;
				}, o => this._targetLanguage != null));

		#endregion

		#region INotifyPropertyChanged-implementation

		/// <summary>
		/// Event to notify object has been change.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Called when [changed].
		/// </summary>
		/// <param name="propertyName">Name of the property.</param>
		protected virtual void OnPropertyChanged(string propertyName)
		{
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion






		private bool? _showLanguageSelectionDialog;

		/// <summary>
		/// Indicates if the language selection dialog is shown.
		/// </summary>
		public bool? ShowLanguageSelectionDialog
		{
			get { return this._showLanguageSelectionDialog; }
			set
			{
				this._showLanguageSelectionDialog = value;
				this.OnPropertyChanged(nameof(this.ShowLanguageSelectionDialog));
			}
		}

		private ObservableCollection<LanguageMeta> _languagesToSelect = new ObservableCollection<LanguageMeta>();
	}
}
