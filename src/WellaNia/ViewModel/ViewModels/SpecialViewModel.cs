using System;
using System.ComponentModel;
using System.IO;
using System.Windows;

using AbCommons.Commands;

using WellaNia.Helper;
using WellaNia.Legacy;

namespace WellaNia.ViewModel.ViewModels
{
	internal class SpecialViewModel : INotifyPropertyChanged
	{
		/// <summary>
		/// Converts all lang files of a specified folder into new language files
		/// </summary>
		private RelayCommand _convertLangFilesCommand;

		/// <summary>
		/// Gets the convert lang files command.
		/// </summary>
		/// <value>
		/// The convert lang files command.
		/// </value>
		public System.Windows.Input.ICommand ConvertLangFilesCommand
		{
			get
			{
				// The command is created on first access and the same instance is returned
				// afterwards.
				return this._convertLangFilesCommand ??
					(this._convertLangFilesCommand = new RelayCommand(o =>
					{
						string folderPath = PathSelectionHelper.SelectFolderPath(Application.Current.FindResource("WellaNia.SelectFolderToConvert") as string);

						// An empty path or a folder that does not exist ends the command without
						// converting anything.
						if (!string.IsNullOrEmpty(folderPath) && Directory.Exists(folderPath))
						{
							// Only files directly in the folder match; subfolders are not
							// searched.
							string[] langFiles = Directory.GetFiles(folderPath, "*.lang");

							if (langFiles.Length > 0)
							{
								foreach (string langFile in langFiles)
								{
									// Each file gets its own try, so a failure is shown and the
									// remaining files are still converted.
									try
									{
										LegacyLanguageSerializationHelper.ConvertOldLanguageFile(langFile);
									}
									catch (Exception ex)
									{
										MessageBox.Show(ex.ToString());
									}
								}
							}
						}
					}));
			}
		}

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
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion
	}
}
