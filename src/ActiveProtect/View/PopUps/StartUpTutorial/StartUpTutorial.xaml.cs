/*
 * A tutorial window, centered on screen, that gives its Close method to its view model's
 * CloseAction unless one is already set, so the view model can close the window.
 */
using ActiveProtect.ViewModel.ViewModels;
using System.ComponentModel;
using System.Windows;

namespace ActiveProtect.View.PopUps.StartUpTutorial
{
    /// <summary>
    ///     Interaction logic for StartUpTutorial.xaml
    /// </summary>
    public partial class StartUpTutorial
    {
        public StartUpTutorial()
        {
            InitializeComponent();

            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            Closing += OnWindowClosing;

            // The XAML must set a StartUpTutorialViewModel as the DataContext during
            // InitializeComponent; otherwise this cast or the next line fails.
            StartUpTutorialViewModel context = (StartUpTutorialViewModel)this.DataContext;

            if (context.CloseAction == null)
                context.CloseAction = Close;
        }

        void OnWindowClosing(object sender, CancelEventArgs e)
        {

        }
    }
}
