/*
 * A command that ends the whole WPF application with exit code 1 and can always execute.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace ActiveProtect.ViewModel.Commands
{

    public class CloseApplicationCommand : ICommand
    {
       

        public void Execute(object parameter)
        {
            Application.Current.Shutdown(1);
        }

        #region Events

        /// <summary>
        /// The add and remove accessors are empty, so handlers are never stored; CanExecute always
        /// returns true, so no change is ever raised.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        #endregion Events
        #region IICommand Member

        public bool CanExecute(object parameter)
        {
            return true;
        }

       

        #endregion IICommand Member
    }
}
