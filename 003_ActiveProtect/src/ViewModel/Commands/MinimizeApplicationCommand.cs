using System;
using System.Windows;
using System.Windows.Input;

namespace ActiveProtect.ViewModel.Commands
{
    public class MinimizeApplicationCommand : ICommand
    {
        #region ICommand Members

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Raises CanExecuteChanged after minimizing, so bound buttons re-query CanExecute and
        /// disable while minimized.
        /// </summary>
        public void Execute(object parameter)
        {
            Application.Current.MainWindow.WindowState = WindowState.Minimized;

            if (CanExecuteChanged != null)
                CanExecuteChanged(this, EventArgs.Empty);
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
