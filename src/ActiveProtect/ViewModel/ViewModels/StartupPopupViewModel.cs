/*
 * Shows the start-up popup as a modal window and binds its choice to the IsStartupWindow setting,
 * which is saved on every change.
 */
using System.Windows;
using AbCommons.ViewModels;
using ActiveProtect.View.PopUps;

namespace ActiveProtect.ViewModel.ViewModels
{
    /// <summary>
    /// The start-up popup: whether it shows again at the next start.
    /// </summary>
    public class StartupPopupViewModel : NotifyingValueObject
    {
        public bool ShowOnStartup
        {
            get { return Model.Settings.Instance.IsStartupWindow; }
            set
            {
                Model.Settings.Instance.IsStartupWindow = value;
                // Saved at once, so the choice is kept even if nothing else saves the settings.
                Model.Settings.Instance.Save();
                OnPropertyChanged(nameof(ShowOnStartup));
            }
        }

        public void ShowView()
        {
            var popup = new StartupPopup(this);
            var window = new Window
            {
                Content = popup, SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterScreen, Title = "ActiveProtect"
            };
            popup.OnButtonClicked += result => window.Close();
            // ShowDialog blocks until the popup's button closes the window, so MenuesViewModel
            // opens the menus window only after that.
            window.ShowDialog();
        }
    }
}
