/*
 * A command that locks itself for five seconds after it runs with a string parameter, raising
 * CanExecuteChanged when it locks and again when it unlocks. The flag is static, so every instance
 * shares the same lockout.
 */
using System;
using System.Windows.Input;
using Artefact.Animation;

namespace PrinoTia.ViewModel.Commands
{
    public class ResetPasswordCommand : ICommand
    {
        private static bool _canExecuteAgain = true;

        public bool CanExecute(object parameter)
        {
            return _canExecuteAgain;
        }

        public void Execute(object parameter)
        {
            // Any parameter that is not a string, including null, is ignored and does not start
            // the lockout.
            if (!(parameter is string)) return;
            
            _canExecuteAgain = false;

            // The Timeout callback clears the flag after 5000 ms. The event below fires
            // immediately, so the UI disables the command right away.
            new Timeout(5000, true).OnComplete((timeout) =>
            {
                _canExecuteAgain = true;
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            });

            var handler = CanExecuteChanged;
            handler?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler CanExecuteChanged;
    }
}
