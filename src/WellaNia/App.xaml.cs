using System.Windows;
using AbCommons.Models;
using AbGui.Controls.Dialogs.InternalMessageBox;
using AbLog.Enumerations;

namespace WellaNia
{
    /// <summary>
    /// The language-file editor; starts MainWindow.
    /// </summary>
    public partial class App
    {
        /// <summary>
        /// Starts the log, as ActiveProtect does, so that the errors met while loading reach its file.
        /// </summary>
        private void App_OnStartup(object sender, StartupEventArgs e) =>
            AbLog.Log.Instance.Startup(new AppInformation { AppName = "WellaNia", Title = "WellaNia", CompanyName = "Obrotia", Version = "1.0" },
                AbLogLevel.LogLevelMax);

        /// <summary>
        /// Tells the user that some language files could not be read.
        /// </summary>
        public static void ShowErrorDialog() =>
            InternalMessageBoxHelper.Show(Current.FindResource("WellaNia.LoadError") as string,
                InternalMessageBoxImage.Error, MessageBoxButton.OK);
    }
}
