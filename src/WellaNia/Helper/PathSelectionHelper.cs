/*
 * Wraps the WinForms folder dialog and the WPF open-file dialog, which lists only .lang files.
 */
using System.Windows.Forms;

namespace WellaNia.Helper
{
    /// <summary>
    /// The folder and file dialogs; each returns null when cancelled.
    /// </summary>
    public static class PathSelectionHelper
    {
        public static string SelectFolderPath(string description)
        {
            // The WinForms dialog is disposed after use; the selected path is returned only when
            // the result is OK.
            using (var dialog = new FolderBrowserDialog { Description = description })
                return dialog.ShowDialog() == DialogResult.OK ? dialog.SelectedPath : null;
        }

        public static string SelectLanguageFilePath(string title)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog { Title = title, Filter = "Language files (*.lang)|*.lang" };
            // ShowDialog returns a nullable bool, and only true counts as a choice.
            return dialog.ShowDialog() == true ? dialog.FileName : null;
        }
    }
}
