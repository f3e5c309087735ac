using System.ComponentModel;
using System.Windows;
using PrinoTia.Model.Api;
using PrinoTia.ViewModel;

namespace PrinoTia.View.Windows
{
    /// <summary>
    /// The lite registration: shows the view that StateConverter names for the view model's state
    /// and starts the registration steps of RegistrationHelper.
    /// </summary>
    public partial class RegistrationWindow : Window
    {
        public RegistrationWindow()
        {
            InitializeComponent();
            RegistrationViewModel.Instance.PropertyChanged += OnStateChanged;
            Closed += (s, e) => RegistrationViewModel.Instance.PropertyChanged -= OnStateChanged;
        }

        /// <summary>
        /// StateConverter reads the whole view model, so its binding is read again when one of the
        /// properties it looks at changes.
        /// </summary>
        private void OnStateChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "Success" && e.PropertyName != "UseOnlineLiteReg" &&
                e.PropertyName != "NoInternet" && e.PropertyName != "IsWatingForActivation") return;
            Dispatcher.BeginInvoke(new System.Action(() =>
            {
                StateView.DataContext = null;
                StateView.DataContext = RegistrationViewModel.Instance;
            }));
        }

        private async void RegisterOnline_Click(object sender, RoutedEventArgs e)
        {
            if (!RegistrationApi.IsValidEmail(RegistrationViewModel.Instance.User?.Email))
            {
                MessageBox.Show(this, "Please enter a valid e-mail address.");
                return;
            }
            await RegistrationHelper.RegisterProgramOnline();
        }

        private async void RegisterOffline_Click(object sender, RoutedEventArgs e)
        {
            if (!await RegistrationHelper.RegisterProgramOffline())
                MessageBox.Show(this, "This unlock code is not valid.");
        }

        private void UseOffline_Click(object sender, RoutedEventArgs e) => RegistrationViewModel.Instance.UseOnlineLiteReg = false;

        private void UseOnline_Click(object sender, RoutedEventArgs e) => RegistrationViewModel.Instance.UseOnlineLiteReg = true;

        private async void Resend_Click(object sender, RoutedEventArgs e) => await RegistrationHelper.ResendActivationLink();

        private void Reset_Click(object sender, RoutedEventArgs e) => RegistrationHelper.ResetActivationRequest();
    }
}
