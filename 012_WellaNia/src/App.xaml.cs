using System.Windows;
using AbGui.Controls.Dialogs.InternalMessageBox;

namespace WellaNia
{
    /// <summary>
    /// The language-file editor; starts MainWindow.
    /// </summary>
    public partial class App
    {
        /// <summary>
        /// Tells the user that some language files could not be read.
        /// </summary>
        public static void ShowErrorDialog() =>
            InternalMessageBoxHelper.Show(Current.FindResource("WellaNia.LoadError") as string,
                InternalMessageBoxImage.Error, MessageBoxButton.OK);
    }
}
