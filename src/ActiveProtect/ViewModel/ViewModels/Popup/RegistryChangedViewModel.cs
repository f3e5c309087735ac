using System.Windows;
using System.Windows.Controls.Primitives;
using ActiveProtect.View.PopUps;
using Hardcodet.Wpf.TaskbarNotification;

namespace ActiveProtect.ViewModel.ViewModels.Popup
{
    /// <summary>
    /// The popup telling that the overlay handlers were installed again, shown as a balloon of the
    /// tray icon; the change shows after the user logs out and in again.
    /// </summary>
    public class RegistryChangedViewModel
    {
        public string Text { get; } =
            "ActiveProtect has set up its file icons again. Log out and in again to see them.";

        public void ShowView() =>
            ((TaskbarIcon)Application.Current.FindResource("NotifyIcon"))
                .ShowCustomBalloon(new LogoutPopUp(this), PopupAnimation.Slide, 10000);
    }
}
