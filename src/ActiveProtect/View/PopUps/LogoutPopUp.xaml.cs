using System;
using System.Windows;
using ActiveProtect.ViewModel.ViewModels.Popup;
using Hardcodet.Wpf.TaskbarNotification;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ActiveProtect.View.PopUps
{
    /// <summary>
    /// Interaction logic for LogoutPopUp.xaml
    /// </summary>
    public partial class LogoutPopUp
    {
        public string BalloonText
        {
            get { return (string)GetValue(BalloonTextProperty); }
            set { SetValue(BalloonTextProperty, value); }
        }

        // Using a DependencyProperty as the backing store for BalloonText.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty BalloonTextProperty =
            DependencyProperty.Register("BalloonText", typeof(string), typeof(LogoutPopUp), new FrameworkPropertyMetadata(""));

        private bool _isClosing;

        private readonly RegistryChangedViewModel _registryChangedViewModel;

        /// <summary>
        /// Without a view model argument the field stays null, and DataContext is only what the
        /// XAML supplies.
        /// </summary>
        public LogoutPopUp()
        {
            InitializeComponent();
            // Registering on this control routes the balloon's close request to
            // OnLogoutItemPopUpClosing, which keeps it open for the fade-out.
            TaskbarIcon.AddBalloonClosingHandler(this, OnLogoutItemPopUpClosing);
        }

        public LogoutPopUp(RegistryChangedViewModel registryChangedViewModel)
        {
            InitializeComponent();
            TaskbarIcon.AddBalloonClosingHandler(this, OnLogoutItemPopUpClosing);
            _registryChangedViewModel = registryChangedViewModel;

            // Set after InitializeComponent, so it replaces any DataContext the XAML assigned.
            DataContext = _registryChangedViewModel;
        }

        /// <summary>
        /// By subscribing to the <see cref="TaskbarIcon.BalloonClosingEvent"/>
        /// and setting the "Handled" property to true, we suppress the popup
        /// from being closed in order to display the custom fade-out animation.
        /// </summary>
        private void OnLogoutItemPopUpClosing(object sender, RoutedEventArgs e)
        {
            e.Handled = true; //suppresses the popup from being closed immediately
            _isClosing = true;
        }

        /// <summary>
        /// Closes the hosting popup once the fade-out animation has completed.
        /// </summary>
        private void OnFadeOutCompleted(object sender, EventArgs e)
        {
            // The control must sit directly inside a Popup; any other parent makes this cast
            // throw.
            var popup = (Popup)Parent;
            popup.IsOpen = false;
        }
    }
}
