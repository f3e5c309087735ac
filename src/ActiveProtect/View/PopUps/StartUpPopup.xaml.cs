/*
 * A user control that shows startup content bound to a StartupPopupViewModel and reports a button
 * click to subscribers of OnButtonClicked as MessageBoxResult.OK.
 */
using System.Windows;
using System.Windows.Controls;
using AbGui.Controls.Dialogs.InternalMessageBox;
using ActiveProtect.ViewModel.ViewModels;

namespace ActiveProtect.View.PopUps
{
    /// <summary>
    /// Interaction logic for StartUpPopup.xaml
    /// </summary>
    public partial class StartupPopup : UserControl, IMessageBoxButtonEvents
    {
        public event OnButtonClicked OnButtonClicked;

        public StartupPopup()
        {
            InitializeComponent();
            // This constructor creates its own view model, while the other one uses the caller's.
            DataContext = new StartupPopupViewModel();
        }

        public StartupPopup(StartupPopupViewModel vm)
        {
            InitializeComponent();
            DataContext = vm;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // With no subscriber, the click is simply ignored.
            if (OnButtonClicked != null)
            {
                OnButtonClicked(MessageBoxResult.OK);
            }
        }
    }
}
