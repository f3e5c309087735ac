using System.Windows;
using System.Windows.Controls.Primitives;
using ActiveProtect.Common.SqlModel;
using ActiveProtect.View.PopUps;
using Hardcodet.Wpf.TaskbarNotification;

namespace ActiveProtect.ViewModel.ViewModels.Popup
{
    /// <summary>
    /// The popup for a file found infected, shown as a balloon of the tray icon.
    /// </summary>
    public class InfectedItemViewModel
    {
        public InfectedItemViewModel(InfectedFile file)
        {
            File = file;
        }

        public InfectedFile File { get; }

        public void ShowView() =>
            ((TaskbarIcon)Application.Current.FindResource("NotifyIcon"))
                .ShowCustomBalloon(new InfectedItemPopUp(this), PopupAnimation.Slide, 10000);
    }
}
