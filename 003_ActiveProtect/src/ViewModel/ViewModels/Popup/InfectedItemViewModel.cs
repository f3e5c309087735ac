using System.Diagnostics;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using AbCommons.Commands;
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
            OpenReportCommand = new RelayCommand(o => Process.Start(File.VirusTotalLink),
                o => !string.IsNullOrEmpty(File.VirusTotalLink));
        }

        public InfectedFile File { get; }

        public ICommand OpenReportCommand { get; }

        public void ShowView() =>
            ((TaskbarIcon)Application.Current.FindResource("NotifyIcon"))
                .ShowCustomBalloon(new InfectedItemPopUp(this), PopupAnimation.Slide, 10000);
    }
}
