using System.Windows;
using ActiveProtect.View.PopUps.Tutorials;

namespace ActiveProtect.View.Views
{
    /// <summary>
    /// The settings page: monitored folders and start-up choices, saved on request; opens the
    /// tutorial.
    /// </summary>
    public partial class SettingsView
    {
        public SettingsView()
        {
            InitializeComponent();
        }

        private void Save_Click(object sender, RoutedEventArgs e) => Model.Settings.Instance.Save();

        private void Tutorial_Click(object sender, RoutedEventArgs e) => new Tutorial().Show();
    }
}
