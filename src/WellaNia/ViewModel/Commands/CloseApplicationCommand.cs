/*
 * Shuts the application down with exit code 1. It is always executable, so CanExecuteChanged keeps
 * no handlers.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace WellaNia.ViewModel.Commands
{
	public class CloseApplicationCommand : ICommand
	{
		public void Execute(object parameter)
		{
			Application.Current.Shutdown(1);
		}

		public bool CanExecute(object parameter)
		{
			return true;
		}

		public event EventHandler CanExecuteChanged { add { } remove { } }
	}
}
