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
			// Raising this makes bound controls query CanExecute again, which is false while
			// minimised.
			CanExecuteChanged?.Invoke(this, EventArgs.Empty);
		}

		public bool CanExecute(object parameter)
		{
			return Application.Current.MainWindow.WindowState != WindowState.Minimized;
		}

		public event EventHandler CanExecuteChanged;
	}
}
