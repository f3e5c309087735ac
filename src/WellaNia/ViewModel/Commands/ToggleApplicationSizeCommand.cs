/*
 * Switches the main window to Normal when it is maximized and to Maximized from any other state,
 * minimized included. It then raises CanExecuteChanged, although CanExecute is always true.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace WellaNia.ViewModel.Commands
{
	public class ToggleApplicationSizeCommand : ICommand
	{
		public void Execute(object parameter)
		{
			Application.Current.MainWindow.WindowState = Application.Current.MainWindow.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
			CanExecuteChanged?.Invoke(this, EventArgs.Empty);
		}

		public bool CanExecute(object parameter)
		{
			return true;
		}

		public event EventHandler CanExecuteChanged;
	}
}
