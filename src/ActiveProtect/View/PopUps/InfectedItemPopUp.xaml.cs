using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using ActiveProtect.ViewModel.ViewModels.Popup;
using Hardcodet.Wpf.TaskbarNotification;

namespace ActiveProtect.View.PopUps
{
    /// <summary>
    /// Interaction logic for InfectedItemPopUp.xaml
    /// </summary>
    public partial class InfectedItemPopUp
    {
        public string BalloonText
        {
            get { return (string)GetValue(BalloonTextProperty); }
            set { SetValue(BalloonTextProperty, value); }
        }

        // Using a DependencyProperty as the backing store for BalloonText.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty BalloonTextProperty =
            DependencyProperty.Register("BalloonText", typeof(string), typeof(InfectedItemPopUp), new FrameworkPropertyMetadata(""));

        private bool _isClosing;

        private InfectedItemViewModel infectedItemViewModel;

        public InfectedItemPopUp()
        {
            InitializeComponent();
            TaskbarIcon.AddBalloonClosingHandler(this, OnInfectedItemPopUpClosing);
        }

        public InfectedItemPopUp(InfectedItemViewModel infectedItemViewModel)
        {
            // An exception here is caught and ignored, so the control may be left without a
            // handler or DataContext.
            try
            {
                InitializeComponent();
                // Without this registration the balloon would close at once instead of waiting for
                // the fade-out.
                TaskbarIcon.AddBalloonClosingHandler(this, OnInfectedItemPopUpClosing);
                this.infectedItemViewModel = infectedItemViewModel;

                // Set after InitializeComponent, so it replaces any DataContext the XAML assigned.
                DataContext = this.infectedItemViewModel;
            } catch (Exception)
            {
              
            }
        }

        /// <summary>
        /// By subscribing to the <see cref="TaskbarIcon.BalloonClosingEvent"/>
        /// and setting the "Handled" property to true, we suppress the popup
        /// from being closed in order to display the custom fade-out animation.
        /// </summary>
        private void OnInfectedItemPopUpClosing(object sender, RoutedEventArgs e)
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
