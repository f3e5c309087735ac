/*
 * Runs the application's startup and shutdown. With one command-line argument, the process records
 * that path as a new file in the SQLite store and exits. With no arguments, it loads languages and
 * registers the program. If another process with the same name is already running, it only logs
 * and builds the menus view model. Otherwise it sets up folders and autostart on first run, may
 * show the tutorial, checks the database, starts the directory watcher, tray icon and overlay
 * registration, and sends an analytics call on a pool thread. Watcher reports come back through
 * Progress callbacks, which open infection popups and clear overlay files.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using ActiveProtect.Common.Bit;
using ActiveProtect.Common.SqlModel;
using ActiveProtect.Filesystem;
using ActiveProtect.Model;
using ActiveProtect.SqlLite;
using ActiveProtect.SqlLite.ApplicationData;
using ActiveProtect.View.PopUps.StartUpTutorial;
using ActiveProtect.View.Windows;
using ActiveProtect.ViewModel.ViewModels;
using ActiveProtect.ViewModel.ViewModels.Popup;
using AbApi.Helper;
using AbBugReporter;
using AbCommons.Helper;
using AbCommons.Models;
using AbDefault;
using AbLanguage;
using AbLog;
using AbLog.Enumerations;
using ActiveProtect.Model.Api;
using AbApi.Models;
using AbLanguage.Model;
using UserApi = PrinoTia.Model.Api.RegistrationApi;
using static AbLog.Log;
using AbApi.Interfaces;
using AbDefault.Model.AbApi;
using PrinoTia.ViewModel;
using Hardcodet.Wpf.TaskbarNotification;
using Microsoft.Win32;
using Microsoft.Win32.TaskScheduler;
using Task = System.Threading.Tasks.Task;

namespace ActiveProtect
{
    /// <summary>
    ///     Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        #region Public Properties

        /// <summary>
        /// Tray icon taken from the application resources in StartTrayWithScanning; it stays null
        /// until then.
        /// </summary>
        public TaskbarIcon NotifyIcon;
        /// <summary>
        /// The infection last shown in a popup; NewInfectedItem compares each incoming report
        /// against it to drop repeats.
        /// </summary>
        private static InfectedFile _lastInfectedFile;
        /// <summary>
        /// Cache behind the AppInformation property, filled on its first read.
        /// </summary>
        private static AppInformation _appInforamtion;


        /// <summary>
        /// Set to true once startup finds another process with this process's name; MenuesView
        /// reads it to shut the application down when its window closes.
        /// </summary>
        public bool secondProcess;

        #endregion Public Properties

        #region Private Methods

        private void GetInstallationDate()
        {
        }

        #endregion Private Methods

        /// <summary>
        /// Exception handling and logging are set up before anything else, so failures in the later
        /// steps are reported with the shared AppInformation.
        /// </summary>
        private async void App_OnStartup(object sender, StartupEventArgs e)
        {
            GetInstallationDate();
            secondProcess = false;
            AbBugReporterDefault.SetupExceptionHandling(Current, AbBugReporterDefault.GetDefaultExceptionHandler(new AbBugReporterDefault.ShowBugReporter(ShowBugReporter)), true);
            AbLog.Log.Instance.Startup(AppInformation, AbLogLevel.LogLevelMax);
            // Repair runs before both branches, so the argument path and the normal start both
            // work on a repaired database.
            SqLiteAccess.Instance.Repair();
            if (e != null && e.Args.Length > 0)
            {
                // More than one argument ends the handler without recording anything and without
                // exiting.
                if (e.Args.Length != 1) return;

                var arg = e.Args[0];
                try
                {
                    // The path is stored with its file name and the current time; for example, an
                    // argument C:\a\b.docx is stored with the name b.docx.
                    SqLiteAccess.Instance.WriteOrUpdateNewFile(new NewFile(arg, Path.GetFileName(arg), DateTime.Now));
                }
                catch (Exception ex)
                {
                    AbLog.Log.Instance.Error(ex);
                    // a file that is already recorded is no failure
                    if (!(ex is InvalidDataException)) Environment.Exit(1);
                }

                // Both success and an InvalidDataException end with exit code 0, so this kind of
                // invocation never reaches the UI code below.
                Environment.Exit(0);
            }
            else
            {
                try
                {
                    
                    // The analytics call further down reads LanguageHelper's selected language, so
                    // Init has to finish before that call is queued.
                    await LanguageHelper.Instance.Init(AppInformation, Model.Settings.Instance.Language);

                    // With explicit shutdown, the process keeps running when the tutorial closes
                    // or when no window is open at all; only Shutdown calls end it.
                    Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                    // A false result from registration leads to the else branch, which shuts the
                    // application down.
                    if (await RegistrationHelper.RegisterProgram(AppInformation, CultureInfo.CurrentCulture))
                    {
                        var thisprocessname = Process.GetCurrentProcess().ProcessName;
                        // The count includes the current process, so more than one match means
                        // another process with the same name is already running.
                        if (Process.GetProcesses().Count(p => p.ProcessName == thisprocessname) > 1)
                        {
                            secondProcess = true;
                            // The second instance logs under its own fixed application information
                            // instead of the one built from the settings.
                            var secondAppInformation = new AppInformation
                            {
                                Affiliate = "ActiveProtectSecond",
                                Version = "1.0",
                                AppName = "ActiveProtectSecond",
                                Title = "ActiveProtectSecond",
                                CompanyName = "Obrotia",
                                Year = "2016",
                                AppId = "76"
                            };
                            AbLog.Log.Instance.Startup(secondAppInformation, AbLogLevel.LogLevelMax);

                            AbLog.Log.Instance.Info("IsStartupWindow -> " + Model.Settings.Instance.IsStartupWindow.ToString());
                            // Returning right after this skips the first-run setup, tutorial,
                            // database check, watcher, tray icon and analytics for the second
                            // instance.
                            var menuesViewModel = new MenuesViewModel(true);
                            return;
                        }

                        // A missing or empty list of monitored directories is treated as a first
                        // run: folder settings are created and the program is added to autostart.
                        if (Model.Settings.Instance.MonitoredDirectories == null ||
                            Model.Settings.Instance.MonitoredDirectories.Count == 0)
                        {
                            AbLog.Log.Instance.Info("No config files yet - creating basic structure");

                            ActiveProtectHelper.CheckFolderSettings();

                            AbLog.Log.Instance.Info("Adding ActiveProtect to autostart");
                            var registryUtilities = new RegistryUtilities();
                            registryUtilities.AddToAutostart(ApplicationHelper.GetApplicationPath(), false);
                        }

                        if (!Model.Settings.Instance.IsTutorialOnStartup)
                        {
                            // Show does not block, so startup goes on to the database check and
                            // the tray while the tutorial is open.
                            var startUpTutorial = new StartUpTutorial();
                            Current.MainWindow = startUpTutorial;
                            startUpTutorial.Show();
                        }
                        CheckDb();
                        AbLog.Log.Instance.Info("StartTrayWithScanning");
                        StartTrayWithScanning();

                        #region analytics
                        // The analytics call runs on a pool thread, so startup does not wait for
                        // it. It reads _appInforamtion directly; the AppInformation reads earlier
                        // in startup have already filled it.
                        ThreadPool.QueueUserWorkItem(delegate
                        {
                            var abApiCall = new AbApi.Models.AbApiCall(Instance);
                            // An empty selected language name is replaced with "de" before it goes
                            // into the request settings.
                            if (AbLanguage.LanguageHelper.Instance.SelectedLanguage.LanguageName == "") AbLanguage.LanguageHelper.Instance.SelectedLanguage.LanguageName = "de";
                            // The request carries a map from each loaded language name to its
                            // version; ToDictionary throws if two languages share a name.
                            var requestSettings = AbApiDefault.DefaultRequestSettings(_appInforamtion, AbLanguage.LanguageHelper.Instance.SelectedLanguage.LanguageName, AbLanguage.LanguageHelper.Instance.Languages.ToDictionary(languageMeta => languageMeta.LanguageName, languageMeta => languageMeta.Version));
                            abApiCall.Settings = new ActiveProtectRequestSettings(requestSettings, PrinoTia.Model.Api.RegistrationApi.GetUser());
                            abApiCall.ResponseExecution = new AbApiResponseExecution(GetDefaultAbApiEventHandlers());
                            abApiCall.Call();
                        });
                        #endregion analytics
                    }
                    else
                    {
                        AbLog.Log.Instance.Info("Current.Shutdown();");
                        Current.Shutdown();
                    }
                    

                }
                catch (Exception exception)
                {
                    AbLog.Log.Instance.Error(exception);
                    Environment.Exit(0);
                }
            }
        }

        /// <summary>
        /// Recreates the database when all three tables are empty or when reading them throws.
        /// Example: 0 infected, 0 new and 0 safe rows cause a drop and recreate, while a single row
        /// in any table keeps the data.
        /// </summary>
        private void CheckDb()
        {
            try
            {
                var infectedFiles = SqLiteAccess.Instance.SelectInfectedFiles();
                var newFiles = SqLiteAccess.Instance.SelectNewFiles();
                var safeFiles = SqLiteAccess.Instance.SelectSafeFiles();
                if (infectedFiles.Count == 0 && newFiles.Count == 0 && safeFiles.Count == 0)
                {
                    SqLiteAccess.Instance.DropAndCreateDb();
                }
            }
            catch (Exception ex)
            {
                AbLog.Log.Instance.Info("DataBase broke -- recreate");
                SqLiteAccess.Instance.DropAndCreateDb();
            }
            // CheckNewFiles runs in every case, after any recreation.
            SqLiteAccess.Instance.CheckNewFiles();
            AbLog.Log.Instance.Info("DataBase ok");
        }

        /// <summary>
        /// Focuses and activates the first open MenuesView and returns true, or returns false when
        /// none is open; the tray entry relies on this so it opens no second menus window.
        /// </summary>
        public bool IsMainWindowOpen()
        {
            var windows = Application.Current.Windows.OfType<MenuesView>();
            foreach (var window in windows)
            {
                window.Focus();
                window.Activate();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Maps the two update-download API events to handlers: the automatic download uses the
        /// library's default handler, and the manual download uses the model's custom handler.
        /// </summary>
        private Dictionary<AbApi.Helper.ApiEventHandler, IAbApiEventHandler> GetDefaultAbApiEventHandlers()
        {
            return new Dictionary<AbApi.Helper.ApiEventHandler, IAbApiEventHandler>
            {

                {AbApi.Helper.ApiEventHandler.DownloadUpdate, new DefaultDownloadUpdateHandler()},
                {
                    AbApi.Helper.ApiEventHandler.DownloadUpdateManually,
                    new Model.Api.AbApiHandler.CustomDownloadUpdateManuallyHandler()
                }
            };
        }

        #region Public Methods

        /// <summary>
        /// The Progress objects are created here on the UI thread, so the watcher's reports are
        /// posted back to it and the callbacks can create views. Both are assigned before Start, so
        /// reports from the first scans have somewhere to go.
        /// </summary>
        public void StartTrayWithScanning()
        {
            AbLog.Log.Instance.Info("StartTrayWithScanning");

            var newInfectedItem = new Progress<InfectedFile>(NewInfectedItem);
            var newScanPerformed = new Progress<IScannFile>(NewScanPerformed);

            var watcher = DirectoryWatcherManager.Instance;
            watcher.ProgressInfected = newInfectedItem;
            watcher.ProgressScanPerformed = newScanPerformed;
            AbLog.Log.Instance.Info("start directy scanning...");
            watcher.Start();

            // refresh tray icon
            NotifyIcon = (TaskbarIcon) FindResource("myNotifyIcon");
            // Adding under the key NotifyIcon makes the tray icon available as a resource; Add
            // throws if that key already exists, so this method runs once per application.
            Resources.Add("NotifyIcon", NotifyIcon);

            // The balloon uses the text of this resource as its message, under the title
            // ActiveProtect.
            var tray = FindResource("ActiveProtect.Tray.BallonContent");
            
            if (tray != null)
            {
               NotifyIcon.ShowBalloonTip("ActiveProtect", tray.ToString(), BalloonIcon.Info);

            }

            BuildAndCleanupExtensionFiles();
        }

        private void ChangeAutostart()
        {
            using (var ts = new TaskService())
            {
                var activeProtect = ts.FindTask("ActiveProtect", true);
                if (activeProtect == null)
                {
                    var registryUtilities = new RegistryUtilities();
                    registryUtilities.AddToAutostart(ApplicationHelper.GetApplicationPath(), false);
                }
            }
        }

        /// <summary>
        /// Arranges the shell overlay registrations. If that throws, it runs the external registry
        /// scanner instead and compares the overlay keys before and after the scan. The
        /// context-menu step in finally runs even when the scanner cannot be started, but the
        /// overlay cleanup after it is skipped in that case.
        /// </summary>
        public void BuildAndCleanupExtensionFiles()
        {
            AbLog.Log.Instance.Info("BuildActive");
            // Autostart is checked here only while StartupManualChanged is false.
            if (!Model.Settings.Instance.StartupManualChanged)
            {
                ChangeAutostart();
            }
            var registryUtilities = new RegistryUtilities();
            try
            {
                registryUtilities.CheckAndArrangeObrotiaOverlays(false);
            }
            catch (Exception ex)
            {
                // On the fallback path, the 32-bit overlay key is read before the scanner runs, so
                // its subkeys can be checked again afterwards.
                var reg32 = Registry.LocalMachine.OpenSubKey(OsBitHelper.OverlayRegistry32Bit, false);
                string[] subKeys;
                List<bool> registryValues = null;
                if (reg32 != null)
                {
                    subKeys = reg32.GetSubKeyNames();
                    registryValues = new RegistryUtilities().CheckIfRegistryKeyExist(subKeys);
                }
                AbLog.Log.Instance.Info("Registry root exists");

                AbLog.Log.Instance.Info("Start external exe file");

                var scanner = new Process
                {
                    StartInfo =
                    {
                        WorkingDirectory = ApplicationHelper.GetApplicationPath(),
                        FileName = "ActiveProtect.RegistryScanner.exe",
                    }
                };

                // The runas verb asks Windows to start the scanner elevated; it is set only from
                // major version 6 on, where elevation prompts exist.
                if (Environment.OSVersion.Version.Major >= 6)
                {
                    scanner.StartInfo.Verb = "runas";
                }

                scanner.EnableRaisingEvents = true;
                try
                {
                    // The scanner receives the TipScreen flag as text, which is "True" with the
                    // values set in EvaluateCompilerFeatureFlags.
                    scanner.StartInfo.Arguments = AppInformation.Features.TipScreen.ToString();
                    scanner.Start();
                    // the keys are compared once the scanner has made its changes
                    scanner.WaitForExit();
                }
                catch (Exception)
                {
                    // If the scanner cannot be started, for example when the elevation prompt is
                    // declined, the key and the process are released and the method returns. This
                    // skips the comparison, the second autostart check and the cleanup; the
                    // finally block still runs.
                    reg32?.Close();
                    scanner.Dispose();
                    return;
                }

                if (reg32 != null)
                {
                    subKeys = reg32.GetSubKeyNames();
                    var registryValuesAfterScan = new RegistryUtilities().CheckIfRegistryKeyExist(subKeys);

                    // The changed-registry view appears only when every key exists after the scan
                    // and at least one was missing before; for example, before [true, false] and
                    // after [true, true].
                    var allKeysPresent = registryValuesAfterScan.All(c => c);
                    if (allKeysPresent)
                    {
                        if (registryValues.Contains(false))
                        {
                            var regView = new RegistryChangedViewModel();
                            regView.ShowView();
                        }
                    }

                }
                reg32?.Close();
                scanner.Dispose();

                // Autostart is checked again here, even when StartupManualChanged skipped the
                // earlier call.
                ChangeAutostart();
            }
            finally
            {
                try
                {
                    // The context menu is added only when TipScreen is false. Errors here are
                    // swallowed, so the overlay cleanup after the finally block still runs.
                    if (!AppInformation.Features.TipScreen)
                    {
                        AbLog.Log.Instance.Info("Add to contextmenue");
                        registryUtilities.CheckContextMenue(false);
                    }
                }
                catch (Exception e)
                {
                    // ignored
                }
            }
            

            AbLog.Log.Instance.Info("End of external exe file");
            CleanOverlay();
            AbLog.Log.Instance.Info("Cleaned overlay files");
        }

        /// <summary>
        /// Clears the overlay file lists for the safe, infected and new file types.
        /// </summary>
        private void CleanOverlay()
        {
            OverlayFilePaths.Clean(FileType.SafeFile);
            OverlayFilePaths.Clean(FileType.InfectedFile);
            OverlayFilePaths.Clean(FileType.NewFile);
        }

        /// <summary>
        /// Opens a popup for the first infection and for each later one that FileEquals does not
        /// count as a repeat, and makes each shown file the new reference.
        /// </summary>
        private static void NewInfectedItem(InfectedFile value)
        {
            if (_lastInfectedFile == null || !FileEquals(value))
            {
                _lastInfectedFile = value;
                var view = new InfectedItemViewModel(value);
                view.ShowView();
            }
        }

        /// <summary>
        /// Sometimes there is too much files that came in so we have to filter them, even when they are not equal
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static bool FileEquals(InfectedFile value)
        {
            // A report counts as a repeat when it has the same path, compared case-sensitively,
            // and was checked less than 30 seconds after the last shown one. Example: last shown
            // at t; a report for the same path at t+20 s is dropped, while one at t+30 s is shown.
            var lastDetected = _lastInfectedFile.LastChecked;
            lastDetected = lastDetected.Add(new TimeSpan(0, 0, 0, 30));
            if (value.LastChecked < lastDetected && value.Path.Equals(_lastInfectedFile.Path)) 
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs after every scan. Failures are ignored, so a cleanup error does not become an
        /// unhandled exception on the UI thread.
        /// </summary>
        private static void NewScanPerformed(IScannFile obj)
        {
            try
            {
                OverlayFilePaths.Clean(FileType.SafeFile);
                OverlayFilePaths.Clean(FileType.InfectedFile);
                OverlayFilePaths.Clean(FileType.NewFile);
            }
            catch (Exception)
            {
                // Ignored
            }
        }

        /// <summary>
        /// The tray menu's entry: opens the menus window, or brings an open one to the front.
        /// </summary>
        private void OpenMenues_Click(object sender, RoutedEventArgs e)
        {
            if (!IsMainWindowOpen()) new MenuesViewModel(true);
        }

        /// <summary>
        /// Logging is shut down first; then the database connection is closed and the watcher
        /// stopped.
        /// </summary>
        private void App_OnExit(object sender, ExitEventArgs e)
        {
            AbLog.Log.Instance.Shutdown();
            SqLiteAccess.Instance.CloseConnection();
            DirectoryWatcherManager.Instance.StopEverything();
            Current.Shutdown();
        }

        #endregion Public Methods

        #region Private Properties

        /// <summary>
        /// Built on first read from the settings' property collection, after which the feature
        /// flags are overwritten; later reads return the same instance.
        /// </summary>
        public static AppInformation AppInformation
        {
            get
            {
                return _appInforamtion ?? (_appInforamtion =
                           EvaluateCompilerFeatureFlags(
                               ApplicationHelper.CreateAppInformation(ActiveProtect.Properties.Settings.Default.Properties)));
            }
        }

        /// <summary>
        /// Sets fixed feature values whatever the settings hold: lite registration, advertisements
        /// and tip screen on, expiry off.
        /// </summary>
        private static AppInformation EvaluateCompilerFeatureFlags(AppInformation appInformation)
        {
            appInformation.Features.LiteRegistration = true;
            appInformation.Features.Advertisements = true;
            appInformation.Features.TipScreen = true;
            appInformation.Features.Expires = false;
            return appInformation;
        }

        #endregion Private Properties

        /// <summary>
        /// Bug-reporter callback registered at startup. It logs the exception, then builds a report
        /// with the buffered log items, the user's email and id when a user exists, and the
        /// selected language. The null-conditional calls let it run even before logging or
        /// languages are set up.
        /// </summary>
        private void ShowBugReporter(Exception ex)
        {
            AbLog.Log.Instance?.Error(ex);
            BugReporter.ShowBugReporterPopup(BugReporter.CreateBugReport(AppInformation, ex, AbLog.Log.Instance?.FetchBufferedLogItems(), UserApi.GetUser()?.Email, "installationId", UserApi.GetUser()?.AbUserId,  AbLanguage.LanguageHelper.Instance?.SelectedLanguage?.LanguageName), AbLog.Log.Instance);
        }

    }
}
