/*
 * A window, centred on screen, that takes its TutorialViewModel from the DataContext set in XAML
 * and gives that view model a way to close the window.
 */
using System.ComponentModel;
using System.Windows;
using ActiveProtect.ViewModel.ViewModels;
using System;

namespace ActiveProtect.View.PopUps.Tutorials
{
    /// <summary>
    /// Interaction logic for Tutorial.xaml
    /// </summary>
    public partial class Tutorial
    {
        public Action CloseAction { get; set; }

        public Tutorial()
        {
            InitializeComponent();

            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Closing += OnWindowClosing;
            // The cast expects InitializeComponent to have set a TutorialViewModel as DataContext.
            var vm = (TutorialViewModel) DataContext;
            // An existing CloseAction is kept, so only an unset one is pointed at this window's
            // Close.
            if (vm.CloseAction == null)
            {
                vm.CloseAction = Close;
            }
        }

        private void OnWindowClosing(object sender, CancelEventArgs e)
        {
          
        }
    }
}
