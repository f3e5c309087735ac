using System.Windows.Input;
using AbCommons.Commands;
using AbCommons.ViewModels;
using ActiveProtect.View.Windows;
using ActiveProtect.ViewModel.Commands;

namespace ActiveProtect.ViewModel.ViewModels
{
    /// <summary>
    /// The menus window: which page it shows, the navigation and the window commands. Created
    /// with true, it opens the window, after the start-up popup when the settings ask for it.
    /// </summary>
    public class MenuesViewModel : NotifyingValueObject
    {
        private ActiveProtectStates _state = ActiveProtectStates.Statistics;

        public MenuesViewModel(bool showWindow)
        {
            NavigateCommand = new RelayCommandGeneric<ActiveProtectStates>(state => State = state);
            if (!showWindow) return;
            if (Model.Settings.Instance.IsStartupWindow) new StartupPopupViewModel().ShowView();
            new MenuesView(this).Show();
        }

        public ActiveProtectStates State
        {
            get { return _state; }
            set
            {
                if (_state == value) return;
                _state = value;
                OnPropertyChanged(nameof(State));
            }
        }

        public ICommand NavigateCommand { get; }
        public ICommand CloseCommand { get; } = new CloseApplicationCommand();
        public ICommand MinimizeCommand { get; } = new MinimizeApplicationCommand();
    }
}
