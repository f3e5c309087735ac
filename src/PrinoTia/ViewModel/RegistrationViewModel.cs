/*
 * Singleton that holds all the state of the registration flow: RegistrationHelper writes to it,
 * while bindings and StateConverter read from it. Every property raises PropertyChanged by name
 * only when its value actually changes. Setters that steer the flow are internal, while the fields
 * the UI edits, such as the terms checkbox and the unlock code, have public setters.
 */
using System.Globalization;
using System.Timers;
using System.Windows;
using AbCommons.Models;
using AbCommons.ViewModels;

namespace PrinoTia.ViewModel
{
    public class RegistrationViewModel : NotifyingValueObject
    {
        /// <summary>
        /// Created eagerly by the static initializer; the private constructor makes this the only
        /// instance.
        /// </summary>
        public static readonly RegistrationViewModel Instance = new RegistrationViewModel();

        private RegistrationViewModel()
        {
            // Starts in online mode with the registration panel hidden.
            UseOnlineLiteReg = true;
            NoInternet = false;
            DaysSinceActivationLinkWasSent = -1;
            LiteRegistrationVisibility = Visibility.Hidden;
        }

        /// <summary>
        /// Managed by RegistrationHelper and null when no automatic close is pending; it raises no
        /// change notification.
        /// </summary>
        public Timer CloseTimer { get; set; }

        /// <summary>
        /// A counter rather than a bool, so nested operations stay busy until all of them finish.
        /// For example, RegisterProgramOnline raises it to 1 and RequestActivationLink to 2; it
        /// then drops back to 1 and finally to 0.
        /// </summary>
        private int _isChecking;
        public int IsChecking
        {
            get { return _isChecking; }
            internal set
            {
                // Returning early on an equal value avoids redundant change notifications to
                // bindings.
                if (value.Equals(_isChecking)) return;
                _isChecking = value;
                OnPropertyChanged("IsChecking");
            }
        }

        private bool _isWatingForActivation;
        public bool IsWatingForActivation
        {
            get { return _isWatingForActivation; }
            internal set
            {
                if (value.Equals(_isWatingForActivation)) return;
                _isWatingForActivation = value;
                OnPropertyChanged("IsWatingForActivation");
            }
        }

        /// <summary>
        /// Raises no notification; RegistrationHelper sets it before validation.
        /// </summary>
        public AppInformation AppInformation { get; set; }

        #region User properties
        private Model.DataTransferObjects.User _user;
        public Model.DataTransferObjects.User User
        {
            get { return _user; }
            set
            {
                // User does not override Equals, so this compares references: a new User with the
                // same content still raises a notification.
                if (Equals(value, _user)) return;
                _user = value;
                OnPropertyChanged("User");
            }
        }

        private bool _useOnlineLiteReg;
        public bool UseOnlineLiteReg
        {
            get { return _useOnlineLiteReg; }
            internal set
            {
                if (value.Equals(_useOnlineLiteReg)) return;
                _useOnlineLiteReg = value;
                OnPropertyChanged("UseOnlineLiteReg");
            }
        }

        private bool _termsAndPrivacyPolicyChecked;
        public bool TermsAndPrivacyPolicyChecked
        {
            get { return _termsAndPrivacyPolicyChecked; }
            set
            {
                if (value.Equals(_termsAndPrivacyPolicyChecked)) return;
                _termsAndPrivacyPolicyChecked = value;
                OnPropertyChanged("TermsAndPrivacyPolicyChecked");
            }
        }

        private bool _noInternet;
        public bool NoInternet
        {
            get { return _noInternet; }
            set
            {
                if (value.Equals(_noInternet)) return;
                _noInternet = value;
                OnPropertyChanged("NoInternet");
            }
        }

        private int _daysSinceActivationLinkWasSent;
        public int DaysSinceActivationLinkWasSent
        {
            get { return _daysSinceActivationLinkWasSent; }
            internal set
            {
                if (value.Equals(_daysSinceActivationLinkWasSent)) return;
                _daysSinceActivationLinkWasSent = value;
                OnPropertyChanged("DaysSinceActivationLinkWasSent");
            }
        }

        private bool _success;
        /// <summary>
        /// Checked first by StateConverter, and returned by RegisterProgram as its result.
        /// </summary>
        public bool Success
        {
            get { return _success; }
            internal set
            {
                if (value.Equals(_success)) return;
                _success = value;
                OnPropertyChanged("Success");
            }
        }

        private bool _showInNewWindow;
        public bool ShowInNewWindow
        {
            get { return _showInNewWindow; }
            set
            {
                if (value == _showInNewWindow) return;
                _showInNewWindow = value;
                OnPropertyChanged("ShowInNewWindow");
            }
        }

        private CultureInfo _cultureInfo;
        public CultureInfo CultureInfo
        {
            get { return _cultureInfo; }
            set
            {
                // Compares references, so two equal cultures held as separate instances still
                // raise a notification.
                if (ReferenceEquals(value, _cultureInfo)) return;
                _cultureInfo = value;
                OnPropertyChanged("CultureInfo");
            }
        }

        private string _unlockCode;
        public string UnlockCode
        {
            get { return _unlockCode; }
            set
            {
                // String equality compares content, so assigning the same text raises no
                // notification.
                if (value == _unlockCode) return;
                _unlockCode = value;
                OnPropertyChanged("UnlockCode");
            }
        }

        /// <summary>
        /// Hidden until ShowRegistration sets it to Visible.
        /// </summary>
        private Visibility _liteRegistrationVisibility;
        public Visibility LiteRegistrationVisibility
        {
            get { return _liteRegistrationVisibility; }
            set
            {
                if (value == _liteRegistrationVisibility) return;
                _liteRegistrationVisibility = value;
                OnPropertyChanged("LiteRegistrationVisibility");
            }
        }
        #endregion
    }
}
