// Stand-in for the maker's AbCommons library: commands that run a delegate.
using System;
using System.Windows.Input;

namespace AbCommons.Commands
{
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        public RelayCommand(Action<object> execute, Predicate<object> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute(parameter);

        public void Execute(object parameter) => _execute(parameter);
    }

    /// <summary>
    /// A command whose parameter is of type T.
    /// </summary>
    public class RelayCommandGeneric<T> : RelayCommand
    {
        public RelayCommandGeneric(Action<T> execute, Predicate<T> canExecute = null)
            : base(o => execute((T)o), canExecute == null ? (Predicate<object>)null : o => canExecute((T)o))
        {
        }
    }
}
