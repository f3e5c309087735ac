/*
 * Code-behind for the menus window. The constructor that takes a view model hooks the closing and
 * closed events, centres the window on screen and binds the view model. When the window closes, it
 * passes the close on to the view models of its statistics and protocol child views, so they can
 * react before the window goes away.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using ActiveProtect.ViewModel.ViewModels;

namespace ActiveProtect.View.Windows
{
    /// <summary>
    /// Interaction logic for MenuesView.xaml
    /// </summary>
    public partial class MenuesView
    {
        private readonly MenuesViewModel _menuesViewModel;

        public MenuesView()
        {
            InitializeComponent();
        }

        public MenuesView(MenuesViewModel vm)
        {
            InitializeComponent();
            Closing += OnWindowClosing;
            // A second instance has only this window: it ends with it.
            Closed += (sender, e) => { if (((App)Application.Current).secondProcess) Application.Current.Shutdown(); };

            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            DataContext = vm;
        }

        public void OnWindowClosing(object sender, CancelEventArgs e)
        {
            var statistics = (StatisticsViewModel)Statistics.DataContext;
            var protocol = (ProtocolViewModel)Protocol.DataContext;
            statistics.CloseWindowEvent(null, null);
            protocol.CloseWindowEvent(null, null);
        }

        private void OnListViewItemPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Handling the preview event stops right-button presses from reaching the list items.
            e.Handled = true;
        }
        
    }
}
