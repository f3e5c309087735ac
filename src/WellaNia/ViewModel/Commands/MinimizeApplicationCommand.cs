using System;
using System.Windows;
using System.Windows.Input;

namespace WellaNia.ViewModel.Commands
{
	public class MinimizeApplicationCommand : ICommand
	{
		public void Execute(object parameter)
		{
			Application.Current.MainWindow.WindowState = WindowState.Minimized;
			// Asking for a re-query makes bound controls query CanExecute again, which is false
			// while minimised.
			CommandManager.InvalidateRequerySuggested();
		}

		public bool CanExecute(object parameter)
		{
			return Application.Current.MainWindow.WindowState != WindowState.Minimized;
		}

		// WPF suggests a re-query on restoring too, so the control enables again.
		public event EventHandler CanExecuteChanged
		{
			add { CommandManager.RequerySuggested += value; }
			remove { CommandManager.RequerySuggested -= value; }
		}
	}
}
