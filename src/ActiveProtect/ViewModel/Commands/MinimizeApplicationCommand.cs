using System;
using System.Windows;
using System.Windows.Input;

namespace ActiveProtect.ViewModel.Commands
{
    public class MinimizeApplicationCommand : ICommand
    {
        #region ICommand Members

        /// <summary>
        /// Raised whenever WPF suggests a re-query, which includes restoring the window, so bound
        /// buttons enable again.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        /// Asks for a re-query after minimizing, so bound buttons re-query CanExecute and
        /// disable while minimized.
        /// </summary>
        public void Execute(object parameter)
        {
            Application.Current.MainWindow.WindowState = WindowState.Minimized;

            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Throws if there is no current Application or MainWindow.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return Application.Current.MainWindow.WindowState != WindowState.Minimized;
        }

        #endregion ICommand Members
    }
}
