/*
 * Builds the MainViewModel from the command line once the window has loaded. It also switches
 * between the main and special pages and toggles the language selection dialog. Closing with
 * unsaved changes is cancelled and goes through a Yes/No message box instead. The Ctrl+D gesture
 * for developer mode is added only on load, and the developer mode handler is what adds Ctrl+N for
 * new entries, so keyboard entry of new rows needs developer mode first.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Input;
using AbGui.Controls.Dialogs.InternalMessageBox;
using WellaNia.ViewModel.ViewModels;

namespace WellaNia.View.Windows
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow
	{
		/// <summary>
		/// Set just before the second Close call so that call skips the unsaved-changes check
		/// instead of prompting again.
		/// </summary>
		public bool ForceClose = false;
		public static RoutedCommand DeveloperMode = new RoutedCommand();
		public static RoutedCommand NewEntry = new RoutedCommand();

		private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			var vm = (MainViewModel) DataContext;
			vm.DeveloperMode = true;
			NewEntry.InputGestures.Add( new KeyGesture(Key.N, ModifierKeys.Control ));
		}

		private void CommandBinding_New_Entry(object sender, ExecutedRoutedEventArgs e)
		{
			var vm = (MainViewModel)DataContext;
			// The key is AppName, a dot and the current row count. For example, AppName "Demo"
			// with 3 rows gives "Demo.3", and source and target start empty.
			vm.Rows.Add(new LanguageRow(vm.AppName + "." + vm.Rows.Count, string.Empty, string.Empty));
		}

		public MainWindow()
		{
			InitializeComponent();
		}

		private void MainWindow_OnClosing(object sender, CancelEventArgs e)
		{
			if (!ForceClose)
			{
				MainViewModel vm = (MainViewModel)DataContext;

				// Only a selected target language with modifications blocks closing. The window
				// stays open until the message box answers, and No leaves it open.
				if (vm.SelectedTargetLanguage != null)
				{
					if (vm.IsModified)
					{
						e.Cancel = true;

						var title = Application.Current.FindResource("WellaNia.PossibleDataLoss") as string;
						var message = Application.Current.FindResource("WellaNia.PossibleDataLossAppClosing") as string;

						InternalMessageBoxHelper.Show(title, message, InternalMessageBoxImage.Warning, MessageBoxButton.YesNo, result =>
						{
							if (result == MessageBoxResult.Yes)
							{
								ForceClose = true;
								Close();
							}
						});
					}
				}
			}
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			if (MainPage.Visibility == Visibility.Visible)
			{
				MainPage.Visibility = Visibility.Hidden;
				SpecialPage.Visibility = Visibility.Visible;
				SpecialButton.Visibility = Visibility.Hidden;
				MainButton.Visibility = Visibility.Visible;
			}
			else
			{
				MainPage.Visibility = Visibility.Visible;
				SpecialPage.Visibility = Visibility.Hidden;
				SpecialButton.Visibility = Visibility.Visible;
				MainButton.Visibility = Visibility.Hidden;
			}
		}

		private void AddNewLanguageEventHandlerMethod(object sender, RoutedEventArgs e)
		{
			if (LanguageSelectionDialog.Visibility == Visibility.Visible)
			{
				MainWindowDockPanel.Opacity = 1.0;
				MainWindowDockPanel.IsEnabled = true;
				LanguageSelectionDialog.Visibility = Visibility.Hidden;
			}
			else
			{
				// Dimming and disabling the main panel keeps input on the dialog while the dialog
				// is visible.
				MainWindowDockPanel.Opacity = 0.3;
				MainWindowDockPanel.IsEnabled = false;
				LanguageSelectionDialog.Visibility = Visibility.Visible;
			}
		}

		private void MainWindow_OnLoaded(object sender, RoutedEventArgs e)
		{
			// Index 0 is the executable. Index 1 is the file to open and index 2 the optional
			// language.
			string[] commandLineArgs = Environment.GetCommandLineArgs();

			string language = null;

			if (commandLineArgs.Length > 2)
			{
				language = commandLineArgs[2];
			}

			if (commandLineArgs.Length > 1)
			{
				if (File.Exists(commandLineArgs[1]))
				{
					DataContext = new MainViewModel(commandLineArgs[1], language);
				}
				else
				{
					string wrongParameterHeader = Application.Current.TryFindResource("WellaNia.WrongParameter") as string;
					string wrongParameterContent = Application.Current.TryFindResource("WellaNia.ParameterError") as string;

					// The warning appears only when the message resource is found, and its {0}
					// receives the path that was passed.
					if (!string.IsNullOrEmpty(wrongParameterContent))
					{
						InternalMessageBoxHelper.Show(wrongParameterHeader, string.Format(wrongParameterContent, commandLineArgs[1]), InternalMessageBoxImage.Warning, MessageBoxButton.OK, null);
					}

					// A missing file still starts the editor, with the language but without a
					// file.
					DataContext = new MainViewModel(language);
				}
			}
			else
			{
				DataContext = new MainViewModel(language);
			}
			
			DeveloperMode.InputGestures.Add(new KeyGesture(Key.D, ModifierKeys.Control));
		}
	}
}
