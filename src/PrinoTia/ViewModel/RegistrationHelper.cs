/*
 * Runs the lite-registration flow through the shared RegistrationViewModel singleton.
 * StartRegistration stores the inputs, validates them and registers the program. It then succeeds
 * at once if no lite registration is needed, one already exists, or the stored email is on the
 * newsletter; otherwise it either resumes activation polling or shows the registration UI. The
 * online, offline and resend entry points share RequestActivationLink and CheckForActivation.
 * Every success goes through LiteRegistrationSuccess, which starts a 3-second timer that ends in
 * CloseRegistraiton; that method closes the window, saves the user, ends the wait in
 * RegisterProgram and runs the completion command. All state is static and shared by every caller.
 */
using System;
using System.Globalization;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using AbCommons.Helper;
using AbCommons.Models;
using PrinoTia.Model.Api;
using PrinoTia.View.Windows;

namespace PrinoTia.ViewModel
{
    public static class RegistrationHelper
    {
        /// <summary>
        /// Guard flag that stops a second polling loop from starting while CheckForActivation is
        /// already running.
        /// </summary>
        private static bool _checkForActivation;
        /// <summary>
        /// The open modal window, or null when none is open. ShowRegistration and CloseRegistraiton
        /// both clear it, so the close handling runs only once per window.
        /// </summary>
        private static RegistrationWindow _registrationWindow;
        /// <summary>
        /// CloseRegistraiton cancels this to end the wait loop in RegisterProgram.
        /// </summary>
        private static CancellationTokenSource _registerProgramCts;

        private static ICommand RegistrationCompleteCommand { get; set; }

        /// <summary>
        /// Registers the program.
        /// </summary>
        /// <param name="appInformation">The app information.</param>
        /// <returns>Task.</returns>
        public static async Task<bool> RegisterProgram(AppInformation appInformation, CultureInfo cultureInfo, 
            ICommand registrationSuccessfulCommand = null, bool showInNewWindow = true)
        {
            // Each call gets a fresh source, so a cancellation from an earlier run does not end
            // this one.
            _registerProgramCts = new CancellationTokenSource();

            var result = await StartRegistration(appInformation, cultureInfo, registrationSuccessfulCommand, showInNewWindow);
            if (!result)
            {
                // wait until the registration gets closed
                try
                {
                    // Wakes every 5 seconds until CloseRegistraiton cancels the token. The
                    // cancellation surfaces as TaskCanceledException, which is the normal way out
                    // of the loop. If CloseRegistraiton is never called, this method never
                    // returns.
                    while (true)
                    {
                        await Task.Delay(5000, _registerProgramCts.Token);
                    }
                }
                catch (TaskCanceledException)
                {
                    
                }
            }
            // The result is read from the view model, so it is true only if some path set Success
            // before the window was closed.
            return RegistrationViewModel.Instance.Success;
        }

        /// <summary>
        /// Starts the registration process
        /// </summary>
        /// <returns>True, if user got registered</returns>
        public static async Task<bool> StartRegistration(AppInformation appInformation, CultureInfo cultureInfo,
            ICommand registrationSuccessfulCommand = null, bool showInNewWindow = true)
        {
            // The inputs must be stored before CheckModelParameter runs, because it reads them
            // from the view model rather than from the arguments.
            RegistrationCompleteCommand = registrationSuccessfulCommand;
            RegistrationViewModel.Instance.AppInformation = appInformation;
            RegistrationViewModel.Instance.CultureInfo = cultureInfo;
            RegistrationViewModel.Instance.ShowInNewWindow = showInNewWindow;

            // Throws ArgumentException before any API call if a required value or resource is
            // missing.
            CheckModelParameter();

            RegistrationApi.RegisterProgram(appInformation);
#pragma warning disable 4014
            RegistrationApi.TrackPrograms().ConfigureAwait(false);
#pragma warning restore 4014

            // A user loaded in an earlier run is kept; the API is queried only when none is set
            // yet.
            RegistrationViewModel.Instance.User = RegistrationViewModel.Instance.User ?? RegistrationApi.GetUser();

            // Three checks run in turn: no lite registration needed, a lite registration already
            // recorded locally, and then the newsletter lookup by email. Each success sets Success
            // and returns true without showing any UI.
            if (!LiteRegistrationApi.NeedLiteRegistration(appInformation))
            {
                RegistrationViewModel.Instance.Success = true;
                return true;
            }

            if (LiteRegistrationApi.HasLiteReg(appInformation))
            {
                RegistrationViewModel.Instance.Success = true;
                return true;
            }

            // we have a local email - check whether it is already registered
            if (RegistrationApi.HasLocalEmail())
            {
                // Because of ConfigureAwait(false), the rest of this method may continue off the
                // UI thread; ShowRegistration marshals its UI work itself.
                var registered = await IsUserInNewsLetter().ConfigureAwait(false);
                if (registered)
                {
                    RegistrationViewModel.Instance.Success = true;
                    return true;
                }

                // If an activation link is already pending for this app, the method resumes
                // polling instead of showing the form again.
                RegistrationViewModel.Instance.IsWatingForActivation = 
                    LiteRegistrationApi.WasActivationLinkSendForProgram(appInformation.AppId, 14);
                
                if (RegistrationViewModel.Instance.IsWatingForActivation)
                {
#pragma warning disable 4014
                    CheckForActivation().ConfigureAwait(false);
#pragma warning restore 4014
                    // Polling continues in the background. RegisterProgram then waits until
                    // CloseRegistraiton is called.
                    return false;
                }
            }

            ShowRegistration();
            return false;
        }

        public static async Task<bool> RegisterProgramOffline()
        {
            // IsChecking stays raised for both the validation and the fixed delay below.
            RegistrationViewModel.Instance.IsChecking++;

            RegistrationViewModel.Instance.User = RegistrationViewModel.Instance.User ?? RegistrationApi.GetUser();
            // The key is checked against the app name using the unlock code the user typed into
            // the view model.
            var isValid = LiteRegistrationApi.ValidateProgramByKey(
                RegistrationViewModel.Instance.AppInformation.AppName,
                RegistrationViewModel.Instance.UnlockCode);

            // The result is already known here; the 5-second delay runs whether the code was valid
            // or not.
            await Task.Delay(5000);

            RegistrationViewModel.Instance.IsChecking--;

            // An invalid code leaves Success unchanged and returns false, so the user can try
            // again.
            if(!isValid)
                return false;

            LiteRegistrationSuccess();
            return true;
        }

        private static async Task<bool> IsUserInNewsLetter()
        {
            // Uses the email of the view model's User, which StartRegistration loads beforehand.
            if (!await LiteRegistrationApi.IsUserInNewsletter(RegistrationViewModel.Instance.User.Email))
                return false;

            LiteRegistrationSuccess();
            return true;
        }

        public static async Task RegisterProgramOnline()
        {
            RegistrationViewModel.Instance.IsChecking++;
            RegistrationViewModel.Instance.User = RegistrationViewModel.Instance.User ?? RegistrationApi.GetUser();

            // The user is saved before the newsletter check, so the entered details persist even
            // if activation is still pending.
            RegistrationApi.UpdateOrRegisterUser(RegistrationViewModel.Instance.User);

            var registered = await LiteRegistrationApi.IsUserInNewsletter(RegistrationViewModel.Instance.User.Email);
            if (registered)
            {
                // IsChecking is decremented before LiteRegistrationSuccess, so the busy state ends
                // before the close timer starts.
                RegistrationViewModel.Instance.IsChecking--;
                LiteRegistrationSuccess();
                return;
            }

            // try to send it up to 3 times until we get a response
            var sendActivationLink = await RequestActivationLink(3);
            if (sendActivationLink)
                CheckForActivation().ConfigureAwait(false);

            RegistrationViewModel.Instance.IsChecking--;
        }

        /// <summary>
        /// Restores the view model to its initial online state and clears the stored
        /// activation-link date, so the next StartRegistration does not find a pending link.
        /// </summary>
        public static void ResetActivationRequest()
        {
            RegistrationViewModel.Instance.Success = false;
            RegistrationViewModel.Instance.UseOnlineLiteReg = true;
            RegistrationViewModel.Instance.NoInternet = false;
            RegistrationViewModel.Instance.IsWatingForActivation = false;
            RegistrationViewModel.Instance.TermsAndPrivacyPolicyChecked = false;

            LiteRegistrationApi.ResetActivationLinkDateForProgram(RegistrationViewModel.Instance.AppInformation.AppId);
        }

        public static async Task ResendActivationLink()
        {
            RegistrationViewModel.Instance.IsChecking++;
            RegistrationViewModel.Instance.Success = false;
            RegistrationViewModel.Instance.NoInternet = false;
            // The flags are cleared first, and waiting is set to true only after a 500 ms pause.
            await Task.Delay(500);

            // Set before sending; RequestActivationLink then overwrites it with the result of each
            // attempt.
            RegistrationViewModel.Instance.IsWatingForActivation = true;

            var sendActivationLink = await RequestActivationLink(3);
            if (sendActivationLink)
                CheckForActivation().ConfigureAwait(false);

            RegistrationViewModel.Instance.IsChecking--;
        }

        private static async Task<bool> RequestActivationLink(int maxTries = 3)
        {
            RegistrationViewModel.Instance.IsChecking++;
            // The assignment inside the condition stores each attempt's result in
            // IsWatingForActivation. A false result or a WebException moves on to the next try,
            // while any other exception propagates.
            for (var counter = 0; counter< maxTries; counter++)
            {
                try
                {
                    if (RegistrationViewModel.Instance.IsWatingForActivation = await LiteRegistrationApi.SendActivationLink(
                                    RegistrationViewModel.Instance.User, RegistrationViewModel.Instance.AppInformation, RegistrationViewModel.Instance.CultureInfo)
                        )
                    {
                        RegistrationViewModel.Instance.IsChecking--;
                        return true;
                    }
                }
                catch (WebException){}
            }
            // With maxTries 3, three failed attempts set NoInternet and return false, which
            // switches the view to the no-internet state.
            RegistrationViewModel.Instance.NoInternet = true;
            RegistrationViewModel.Instance.IsChecking--;
            return false;
        }

        private static async Task<bool> CheckForActivation(int pollingTimeout = 2500)
        {
            // A second caller returns false immediately while a loop is already running.
            if (_checkForActivation) return false;
            _checkForActivation = true;
            var counter = 0;
            // The loop ends when the flag is cleared, either by success below or by
            // CloseRegistraiton or ResetActivationRequest, after the current delay.
            while (RegistrationViewModel.Instance.IsWatingForActivation)
            {
                try
                {
                    if (await LiteRegistrationApi.IsApplicationActivatedForUser(
                            RegistrationViewModel.Instance.AppInformation.AppId,
                            RegistrationViewModel.Instance.User.Email))
                    {
                        RegistrationViewModel.Instance.IsWatingForActivation = false;
                        _checkForActivation = false;
                        LiteRegistrationSuccess();
                        break;
                    }
                    // A reply without activation counts as a working connection, so the failure
                    // counter resets. ShowRegistration makes the panel visible again and opens no
                    // second window if one is already open.
                    counter = 0;
                    RegistrationViewModel.Instance.NoInternet = false;

                    ShowRegistration();
                }
                catch
                {
                    // The check compares the value before the increment. Consecutive failures one
                    // to three continue polling, and the fourth gives up with NoInternet set.
                    if (counter++ > 2)
                    {
                        RegistrationViewModel.Instance.NoInternet = true;
                        _checkForActivation = false;
                        // the user can still register offline with an unlock code
                        ShowRegistration();
                        return false;
                    }
                }

                // The delay also applies after a failure, so retries are spaced pollingTimeout
                // milliseconds apart (2500 by default).
                await Task.Delay(pollingTimeout);
            }
            // Reached after the break on activation or when the flag was cleared from outside;
            // both cases return true.
            _checkForActivation = false;
            return true;
        }

        private static void ShowRegistration()
        {
            // Callers may be on thread-pool threads after ConfigureAwait(false), so all UI work is
            // sent to the GUI thread.
            ViewHelper.ExecuteOnGuiThread(() =>
            {
                RegistrationViewModel.Instance.LiteRegistrationVisibility = Visibility.Visible;

                // In embedded mode only the panel's visibility changes; in window mode, at most
                // one window is open at a time.
                if (!RegistrationViewModel.Instance.ShowInNewWindow) return;
                if (_registrationWindow != null) return;

                _registrationWindow = new RegistrationWindow
                {
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    ShowInTaskbar = true
                };

                _registrationWindow.Activate();
                _registrationWindow.Focus();
                // ShowDialog blocks until the window closes.
                _registrationWindow.ShowDialog();
                // CloseRegistraiton clears the field when it closed the window itself, and has run.
                if (_registrationWindow == null) return;
                _registrationWindow = null;
                CloseRegistraiton();
            });
        }

        private static void LiteRegistrationSuccess()
        {
#pragma warning disable 4014
            // Tracking is sent again, fire-and-forget, so the completed registration is reported.
            RegistrationApi.TrackPrograms().ConfigureAwait(false);
#pragma warning restore 4014

            LiteRegistrationApi.MarkLiteRegistrationForProgram(RegistrationViewModel.Instance.AppInformation);
            RegistrationViewModel.Instance.Success = true;

            // The timer is reused if it already exists. Removing the handler before adding it
            // again means repeated successes attach it only once, and AutoReset false makes it
            // fire once, 3000 ms later.
            RegistrationViewModel.Instance.CloseTimer = RegistrationViewModel.Instance.CloseTimer ?? new System.Timers.Timer(3000);
            RegistrationViewModel.Instance.CloseTimer.Elapsed -= CloseTimerOnElapsed;
            RegistrationViewModel.Instance.CloseTimer.Elapsed += CloseTimerOnElapsed;
            RegistrationViewModel.Instance.CloseTimer.AutoReset = false;
            RegistrationViewModel.Instance.CloseTimer.Enabled = true;
            RegistrationViewModel.Instance.CloseTimer.Start();
        }

        /// <summary>
        /// Elapsed is raised on a thread-pool thread, which is why CloseRegistraiton sends
        /// window.Close to the GUI thread.
        /// </summary>
        private static void CloseTimerOnElapsed(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            CloseRegistraiton();
        }

        public static void CloseRegistraiton()
        {
            // Stopping and disposing the timer means it cannot close the registration a second
            // time after an explicit close; the next success creates a new one.
            if (RegistrationViewModel.Instance.CloseTimer != null)
            {
                RegistrationViewModel.Instance.CloseTimer.Stop();
                RegistrationViewModel.Instance.CloseTimer.Close();
                RegistrationViewModel.Instance.CloseTimer = null;
            }

            // Clearing this flag makes any running CheckForActivation loop exit.
            RegistrationViewModel.Instance.IsWatingForActivation = false;
            var window = _registrationWindow;
            if (window != null)
            {
                // The field is cleared before Close, so ShowRegistration's check after ShowDialog
                // sees null and does not call this method again.
                _registrationWindow = null;
                ViewHelper.ExecuteOnGuiThread(window.Close);
            }
            // The user is saved on every close, whether or not registration succeeded.
            RegistrationApi.UpdateOrRegisterUser(RegistrationViewModel.Instance.User);

            // Ends the wait in RegisterProgram; the source is null if only StartRegistration was
            // ever called.
            _registerProgramCts?.Cancel();
            ExecuteRegistrationCompleteCommand();
        }

        private static void ExecuteRegistrationCompleteCommand()
        {
            // A null command is skipped, and the command runs only if CanExecute(null) allows it.
            if (RegistrationCompleteCommand != null && RegistrationCompleteCommand.CanExecute(null))
            {
                RegistrationCompleteCommand.Execute(null);
            }
        }

        /// <summary>
        /// Checks the values in order and throws ArgumentException on the first one that is
        /// missing.
        /// </summary>
        private static void CheckModelParameter()
        {
            if (RegistrationViewModel.Instance == null)
                throw new ArgumentException("model - is null");
            if (RegistrationViewModel.Instance.CultureInfo == null)
                throw new ArgumentException("CultureInfo is null");
            if (RegistrationViewModel.Instance.AppInformation == null)
                throw new ArgumentException("AppInformation - is null");
            if (string.IsNullOrWhiteSpace(RegistrationViewModel.Instance.AppInformation.AppName))
                throw new ArgumentException("AppInformation - AppName is missing");
            if (RegistrationViewModel.Instance.AppInformation.Features == null)
                throw new ArgumentException("Features - Name is missing");
            if (string.IsNullOrWhiteSpace(RegistrationViewModel.Instance.AppInformation.Version))
                throw new ArgumentException("AppInformation - Version is missing");
            if (string.IsNullOrWhiteSpace(RegistrationViewModel.Instance.AppInformation.Affiliate))
                throw new ArgumentException("AppInformation - Affiliate is missing");
            if (string.IsNullOrWhiteSpace(RegistrationViewModel.Instance.AppInformation.AppId))
                throw new ArgumentException("AppInformation -  is missing");
            if (string.IsNullOrWhiteSpace(RegistrationViewModel.Instance.AppInformation.Title))
                throw new ArgumentException("AppInformation - Title is missing");

            // Without a WPF Application, the resource checks are skipped entirely.
            if (Application.Current == null)
                return;

            // FindResource throws when the key is not found at all; a value that is not a string,
            // or is blank, leads to ArgumentException instead.
            if (string.IsNullOrWhiteSpace(Application.Current.FindResource("LocalizedInformation.PrivacyPolicyUrl") as string))
                throw new ArgumentException("PrivacyPolicyUrl Resource is missing");
            if (string.IsNullOrWhiteSpace(Application.Current.FindResource("LocalizedInformation.TermsUrl") as string))
                throw new ArgumentException("TermsUrl Resource is missing");
            if (string.IsNullOrWhiteSpace(Application.Current.FindResource("LocalizedInformation.ContactUrl") as string))
                throw new ArgumentException("ContactUrl Resource is missing");
        }
    }
}
