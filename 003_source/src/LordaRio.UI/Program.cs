/*
 * Starts the desktop application and picks between a command-line recovery run and the wizard or
 * main licensing form. Main and GetMainForm both funnel into StartApplication. StartApplication
 * registers exception handlers, enforces a single running instance with named mutexes, initializes
 * ProductManager, then runs the license, DLL and command-line checks in that order. If parameters
 * are present, control goes to RunSeltera; otherwise a wizard and/or DbMainForm is run, or
 * returned to a host. The splash screen, exit code, main form and CLI flag live in static fields
 * that these methods share.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using LordaRio.UI.Common;
using LordaRio.UI.UserForms;
using LordaRio.ServiceClasses;
using LordaRio.Resources;
using System.Reflection;
using ZetaLongPaths;
using System.Runtime.InteropServices;
using System.Drawing;
using UiCommon.src;
using System.Linq;
using System.ComponentModel.Design;

namespace LordaRio.UI
{
	/// <summary>
	/// All state is static, so every member works on the same splash screen, the same exit code and
	/// the same main form for the life of the process.
	/// </summary>
	static class Program
    {
        /// <summary>
        /// Number of 300 ms polls that CloseProcess makes before it kills leftover old instances:
        /// 14 × 300 ms gives them about 4.2 seconds to exit on their own.
        /// </summary>
        private const int MaxCloseRetryCount = 14;

        public const string MhdDllName = "mhdll.dll";

        /// <summary>
        /// Keeping the single-instance mutex in a static field keeps it referenced for the whole
        /// run, so the name stays owned while this process lives.
        /// </summary>
        private static Mutex _mInstance;

        /// <summary>
        /// Set by the CloseProcess thread while it waits for or kills older instances. It is
        /// cleared on every exit of that method, including the error path.
        /// </summary>
        public static bool IsCloseThreadRunning;

        private static UGSplashScreen _splashScreen;

        /// <summary>
        /// Exit code that StartApplication copies out on most return paths. RunSeltera sets it to
        /// the ConsoleResult value, to the result of StartRecover, or to 2 when the DLL check
        /// fails.
        /// </summary>
        private static int _runResult = 0;

        /// <summary>
        /// When true after RunSeltera, StartApplication does not return and falls through to the
        /// GUI startup path instead.
        /// </summary>
        public static bool CliNotSupported = false;

        public static float DpiX;
        public static float DpiY;
        public static float ScaleFactor;

        /// <summary>
        /// Filled from Utils.GetTimestamp only for demo builds during startup; otherwise it keeps
        /// the default DateTime value.
        /// </summary>
        public static DateTime SignDate;

        /// <summary>
        /// Copied from the custom license check result, and combined with UGStartup.UseStreamFile
        /// in IsFileOpenDisabled.
        /// </summary>
        public static bool DisableLicenseFileOpenAbility = false;
        /// <summary>
        /// Re-evaluated on every read, so it follows later changes to either the license flag or
        /// the stream-file mode.
        /// </summary>
        public static bool IsFileOpenDisabled
        {
            get { return DisableLicenseFileOpenAbility || UGStartup.UseStreamFile; }
        }

        /// <summary>
        /// Copied from ProductManager just before the main form is built, so forms read a value
        /// that is already settled.
        /// </summary>
        public static bool ShowBannerPanel = false;


        /// <summary>
        /// Process entry point. It returns whatever code StartApplication left in res, which is 0
        /// unless a path sets another value, such as 2 when an existing instance takes over the
        /// launch.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
			int res = 0; // Default return code;
            // Cleared before startup so shared code that checks CommonUtils.IsDesignMode treats
            // this as a live run.
            CommonUtils.IsDesignMode = false;
            Form f = StartApplication(args, ref res);
            return res;
        }

        /// <summary>
        /// Hosting entry point. Setting ReturnMainForm first makes StartApplication skip the
        /// process-wide WinForms setup, the splash display and Application.Run, and hand back the
        /// wizard or DbMainForm for the caller to show. The exit code is dropped.
        /// </summary>
        public static Form GetMainForm(string[] args)
        {
            ProductManager.ReturnMainForm = true;
			int res = 0; // Default return code;
            return StartApplication(args, ref res);
        }

        /// <summary>
        /// Returns null with result set when this process runs the UI itself or stops early, or
        /// returns a form when ReturnMainForm is set. The order matters: ProductManager must be
        /// initialized before any resource is read, and the license and DLL checks must pass before
        /// the command line is acted on.
        /// </summary>
        private static Form StartApplication(string[] args, ref int result)
        {
            // Makes relative paths resolve against the executable's folder, whatever directory the
            // process was launched from.
            Directory.SetCurrentDirectory(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));

            // Process-wide WinForms settings are applied only when this process owns the UI; a
            // host that calls GetMainForm keeps its own. SetCompatibleTextRenderingDefault has to
            // run before any window exists, which is why this block comes before the splash screen
            // is created.
            if (!ProductManager.ReturnMainForm)
            {
                // Routes UI-thread exceptions to Application_ThreadException instead of the
                // default WinForms error dialog.
                Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);

                //those two lines turn on the vizard XP style
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
            }

            // Created on every launch because ConsoleInit, RunSeltera and the form paths all test
            // _splashScreen.Visible. It is only shown later, for demo or splash-enabled builds.
            _splashScreen = new UGSplashScreen("Loading...", 280, 130);       

            // Add the event handler for handling non-UI thread exceptions
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            // Add the event handler for handling UI thread exceptions
            Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);

            // Exit code 2 means another instance handles this launch. An argument list of exactly
            // /showsearchedb or /restartapp may start alongside a running instance.
            if (CheckMultipleProcess() && !ContainsShowSearchEdbParam(args) && !ContainsRestartAppParam(args))
            {
                result = 2;
                return null;
            }

            // The raw arguments are stored for the auto-update code before any parsing, so it sees
            // them even if parsing fails.
            AutoUpdateCommonResources.CommandLineParams = args;

            try
            {
                string exe_name = Application.ExecutablePath;
                ProductManager.Initialize(exe_name);

                Logger.WriteInfo("CMD=" + Environment.CommandLine, false);
                // Written with false at startup, then with true on orderly exits below, such as a
                // failed DLL check or the end of Application.Run.
                ProductManager.WriteTerminationInfo(false);

                if (ProductManager.IsDemo || ProductManager.ShowSplashScreen)
                {
                    if (!ProductManager.ReturnMainForm)
                    {
                        _splashScreen.SetCaption(ProductManager.ReadResource("App/FormTitle").TrimEnd(' '));
                        _splashScreen.SetText(ProductManager.ReadResource("App/Strings/SplashScreenText"));
                        // Shown only for launches without arguments, so command-line runs do not
                        // flash a window. DoEvents lets the splash paint before the slow checks
                        // start.
                        if (args == null || args.Length == 0)
                        {
                            _splashScreen.Show();
                        }
                        Application.DoEvents();
                    }

                    if (ProductManager.IsDemo)
                        SignDate = Utils.GetTimestamp();
                }

                // A failed custom license check ends the run with exit code 0 after a message, not
                // with an error code. The log is flushed first because no normal close path
                // follows.
                if (ProductManager.UseCustomLicenseMode)
                {
                    string cfgFileName = ProductManager.ReadResourceDefault("Options/LicensingFileName", "");
                    CustomLicenseCheckResults res = CommonUtils.CheckCustomLicense(cfgFileName);

                    if (!res.IsLicenseValid)
                    {
                        string productName = ProductManager.ProductName;
                        string message = ProductManager.ReadResource("App/Strings/LicenseManager/NotLicensed");
                        MessageBox.Show(string.Format(message, productName), Resources.Common.CompanyName, MessageBoxButtons.OK, MessageBoxIcon.Error);

                        Logger.FlushXml();
                        result = 0;
                        ProductManager.WriteTerminationInfo(true);
                        return null;
                    }
                    else
                    {
                        DisableLicenseFileOpenAbility = res.DisableFileOpen;
                        CommonUtils.RegistrationText = res.RegistrationText;
                    }
                }
                // Thrown rather than returned so it reaches the general catch below, which logs it
                // and shows the message through HandleMainException.
                if (ProductManager.IsInvalidXml)
                {
                    throw new InvalidSignException("The program was unable to load required XML data. \nPlease contact our support team.");
                }
                // Missing dependencies end the run with exit code 2, the same code used for the
                // single-instance exit.
                if (!Utils.CheckDllDependencies(UGStartup.RunMode))
                {
                    ProductManager.WriteTerminationInfo(true);
                    result = 2;
                    return null;
                }

                string[] sParams;

                // A normal launch lets UGStartup read the process command line itself. A hosted
                // launch rebuilds it from args: for example, {"/a","/b"} becomes "/a /b " with a
                // trailing space.
                if (!ProductManager.ReturnMainForm)
                {
                    sParams = UGStartup.ParseCommandLine();
                }
                else
                {
                    string cmd = "";
                    foreach (String s in args)
                        cmd += s + " ";
                    sParams = UGStartup.ParseCommandLine(cmd);
                }
                // sParams is passed by ref, so the length test further down sees whatever
                // ProcessCommandLine leaves in it.
                UGStartup.ProcessCommandLine(ref sParams);

                // The switches below are applied only when the parameters parsed correctly.
                // Invalid parameters still reach RunSeltera, which reports them.
                if (!UGStartup.IsIncorrectParams)
                {
                    // The language switch ends the run here; result keeps its value of 0.
                    if (UGStartup.SetLanguageAndCloseApp)
                    {
                        ProductManager.WriteTerminationInfo(true);
                        return null;
                    }

                    if (UGStartup.InitDirSet)
                    {
                        ProductManager.LastOpenDirectory = UGStartup.InitDir;
                        ProductManager.LastOpenedFileLogsDir = UGStartup.TransactionLogsDir;
                        ProductManager.LastOpenedFile = "";
                    }

                    // Checked after InitDirSet, so when both are given the input file and its
                    // directory are what remain in ProductManager.
                    if (UGStartup.InputFileSet)
                    {
                        ProductManager.LastOpenDirectory = UGStartup.InitDir;
                        ProductManager.LastOpenedFileLogsDir = UGStartup.TransactionLogsDir;
                        ProductManager.LastOpenedFile = UGStartup.InputFile;
                    }

                    // The app data folder is cleared before any form or log writer opens files in
                    // it.
                    if (UGStartup.NeedClearTemp)
                    {
                        Utils.ClearDirectory(ProductManager.GetAppDataFolder());
                    }

                    // The console must be attached before the switch list is printed. Startup then
                    // goes on normally.
                    if (UGStartup.NeedShowSwitchList)
                    {
                        if (!ConsoleRecoverer.ConsoleInited)
                            ConsoleRecoverer.InitConsole();

                        ShowDebugSwitches();
                    }
                }
                LaunchLmParams runLmParams = LaunchLmParams.Unknown;
                // Command-line mode is chosen when any parameter remains, when parsing failed, or
                // when ConsoleRecoverer reports launch parameters of its own.
                if (sParams.Length > 0 || UGStartup.IsIncorrectParams || ConsoleRecoverer.GetRunLmParams(ref runLmParams))
                {
                     AutoUpdateCommonResources.CmdLauched = true;
                    RunSeltera(false, UGStartup.IsIncorrectParams, sParams);
                    // Unless the CLI path turned out to be unsupported, the process ends here with
                    // RunSeltera's exit code and posts a window message to the console handle
                    // first. Otherwise execution falls through to the GUI path below.
                    if (!CliNotSupported)
                    {
                        CommonUtils.ReleaseCloseMutex();
                        result = _runResult;
                        Microsoft.API.Win32.PostMessage(new HandleRef(null, ConsoleRecoverer.ConsoleHandle), 0x100, (IntPtr)0xD, (IntPtr)0);
                        return null;
                    }
                }

                // Shown before any main window, so the user sees the previous crash notice first.
                if (ProductManager.WasTerminationAbnormal)
                {
                    ShowAbnormalTerminationDialog(UGStartup.RunMode);
                }

                ShowBannerPanel = ProductManager.ShowBannerPanel;

                //load main licensing form
                try
                {
                    // Building DbMainForm can throw UnauthorizedAccessException. That is reported
                    // as a rights problem and ends the run with code 0.
                    _mainForm = new DbMainForm();
                }
                catch (UnauthorizedAccessException)
                {
                    MessageBox.Show(Errors.LimitedRightsError, Resources.Common.CompanyName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    result = 0;
                    return null;
                }

                if (_mainForm.IsLicenseInvalid)
                {
                    // Mode selection: with RMC authentication the wizard opens in
                    // ContinueTrialPeriod; without it, in LicenseAgreement. The exception is
                    // AgreementNotAccepted, which becomes TrialExpired.
                    bool rmcAuthEnabled = ProductManager.CheckBooleanResource("Options/UseRMCAuthentication");

                    MainMode main_mode = rmcAuthEnabled ? MainMode.ContinueTrialPeriod : MainMode.LicenseAgreement;
                    if (_mainForm.LicenseError == KeyErrors.AgreementNotAccepted && !rmcAuthEnabled)
                        main_mode = MainMode.TrialExpired;

                    WizardMainForm wForm;
                    try
                    {
                        wForm = new WizardMainForm(main_mode);
                        // Reading Handle forces the wizard's window handle to be created now, so
                        // CommonUtils has a valid handle before the form is shown.
                        CommonUtils.ActiveFormHandle = wForm.Handle;
                    }
                    catch (UnauthorizedAccessException)
                    {
                        MessageBox.Show(Errors.LimitedRightsError, Resources.Common.CompanyName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        result = 0;
                        return null;
                    }

                    // The splash is closed, hidden and disposed in that order. The same sequence
                    // appears on every path that removes it.
                    if (_splashScreen.Visible)
                    {
                        _splashScreen.Close();
                        _splashScreen.Visible = false;
                        _splashScreen.Dispose();
                    }

                    if (!ProductManager.ReturnMainForm)
                    {
                        AutoUpdateCommonResources.MainForm = wForm;

                        // Two message loops run in sequence: after the wizard closes, a fresh
                        // DbMainForm re-checks the license. The main form runs only if the wizard
                        // made the license valid.
                        Application.Run(wForm);

                        _mainForm = new DbMainForm();
                        if (!_mainForm.IsLicenseInvalid)
                        {
                            LaunchUpdateProcess();
                            AutoUpdateCommonResources.MainForm = _mainForm;
                            Application.Run(_mainForm);
                        }
                        ProductManager.WriteTerminationInfo(true);
                    }
                    else
                    {
                        // A host gets the wizard, not the main form, while the license is invalid.
                        return wForm;
                    }
                }
                else
                {
                    AutoUpdateCommonResources.MainForm = _mainForm;

                    if (!ProductManager.ReturnMainForm && _splashScreen.Visible)
                    {
                        _splashScreen.Close();
                        _splashScreen.Visible = false;
                        _splashScreen.Dispose();
                    }

                    // The update check starts on its own background thread just before the main
                    // loop, so it does not delay the first window.
                    if (!ProductManager.ReturnMainForm)
                    {
                        LaunchUpdateProcess();
                        Application.Run(_mainForm);
                        ProductManager.WriteTerminationInfo(true);
                    }
                    else
                    {
                        return _mainForm;
                    }
                }

                // Normal end of a GUI run: the close mutex is released and the exit code comes
                // from _runResult, which stays 0 unless RunSeltera set it.
                Logger.Log(LogType.Info, "Application Close.", true);
                CommonUtils.ReleaseCloseMutex();
                result = _runResult;
                return null;
            }
            catch (ArgumentOutOfRangeException ex)
            {
                Logger.Log(LogType.Error, "Program ArgumentOutOfRange error: " + ex.Message + " " + ex.StackTrace, false);
                string text = Resources.CommandLine.UnknownArgument;
                Utils.ShowError(string.Format(text, "\"" + Environment.CommandLine + "\""), UGStartup.RunMode);
                CommonUtils.ReleaseCloseMutex();
                result = _runResult;
                return null;
            }
            catch (Exception ex)
            {
                // Logging is guarded so that a failing logger cannot stop HandleMainException and
                // the mutex release from running.
                try
                {
                    Logger.Log(LogType.Error, "Program error: " + ex.Message + " " + ex.StackTrace, false);
                }
                catch
                {
                }
                HandleMainException(ex);
                CommonUtils.ReleaseCloseMutex();
                result = _runResult;

                return null;
            }
        }

        /// <summary>
        /// Writes fixed help text to the console; the caller attaches the console before calling
        /// this.
        /// </summary>
        private static void ShowDebugSwitches()
        {
            Console.WriteLine("Available debug switches:");
            Console.WriteLine("");
            Console.WriteLine("/debugmode        - enables debug mode, which adds Debug item to Options menu.");
            Console.WriteLine("/initdir          - sets the default directory to provided value");
            Console.WriteLine("/inputfile=<path> - sets the path to the file to be opened on startup");
            Console.WriteLine("/cleartemp        - clears all temp data (logs, temp databases) before launch");
            Console.WriteLine("/switchlist       - shows the list of all debug switches");
    }

        /// <summary>
        /// Runs the command-line flow and stores its exit code in _runResult. Most paths end with
        /// WriteTerminationInfo(true), but several early returns skip it. needCheckDll is false at
        /// the call in StartApplication, because the DLL check has already run there.
        /// </summary>
        private static void RunSeltera(bool needCheckDll, bool errorInParams, string[] args)
        {
            // The log path must be set before the first Logger call below, so that the CMD entry
            // lands in the chosen directory.
            CheckLogParametr(args);
            // Makes HandleMainException write to the console instead of showing a message box.
            if (args.Length > 0)
                UGStartup.ShowErrorInConsole = true;
			
            ConsoleRecovererPelnerix recoverer = new ConsoleRecovererPelnerix(args);
            if (needCheckDll)
                if (!Utils.CheckDllDependencies(UGStartup.RunMode))
                {
                    ProductManager.WriteTerminationInfo(true);
                    _runResult = 2;
                    return;
                }

            // Subscribing before Initialize lets the splash close as soon as the console is
            // created.
            recoverer.ConsoleInit += ConsoleInit;
            ConsoleResult ret = recoverer.Initialize();

            // When the recoverer could not initialize, only its error is shown, and none of the
            // run-mode logic below runs.
            if (ret != ConsoleResult.CheckNotInitedError)
            {
                string cmd = "";
                foreach (String s in args)
                {
                    cmd += s + " ";
                }
                Logger.Log(LogType.Info, "CMD=" + cmd, true);
                UGStartup.RunMode = MainMode.Commandline;

                if (!ConsoleRecoverer.ConsoleInited)
                    ConsoleRecoverer.InitConsole();

                // RunMode is set to Commandline just above and passed by ref. DetectRunParams may
                // switch it, and the Success branch uses it to choose between console recovery and
                // the wizard. Invalid parameters skip detection entirely.
                ret = (errorInParams) ? ConsoleResult.CommandLineParameterInvalid : recoverer.DetectRunParams(ref UGStartup.RunMode);
                // The exit code is the enum's integer value unless StartRecover overwrites it
                // below.
                _runResult = (int)ret;
                switch (ret)
                {
                    // An unsupported license or edition prints its message and detaches the
                    // console, then returns without the final WriteTerminationInfo(true).
                    case ConsoleResult.NotSupportedLicense:
                    case ConsoleResult.NotSupportedEdition:
                        CliNotSupported = false;
                        if (!ConsoleRecoverer.ConsoleInited)
                            ConsoleRecoverer.InitConsole();

                        string message = string.Empty;

                        if (ret == ConsoleResult.NotSupportedLicense)
                        {
                            message = ProductManager.ReadResource("App/Strings/CommandLine/Messages/NotSupportedStandardLicense");
                        }
                        else if(ret == ConsoleResult.NotSupportedEdition)
                        {
                            message = string.Format(ProductManager.ReadResource("App/Strings/CommandLine/Messages/NoLicense"), ProductManager.ProductName);
                        }
                        
                        Console.WriteLine(message);
                        if (UGStartup.KeepConsoleAfterFinish)
                        {
                            // With no console window handle, this process waits for a key itself;
                            // otherwise it posts a window message to the console window instead.
                            if (ConsoleRecoverer.ConsoleHandle == IntPtr.Zero)
                            {
                                Console.Write(recoverer.PressAnyKeyText);
                                Console.ReadKey();
                            }
                            else
                            {
                                Microsoft.API.Win32.PostMessage(new HandleRef(null, ConsoleRecoverer.ConsoleHandle), 0x100, (IntPtr)0xD, (IntPtr)0);
                            }
                        }
                        Microsoft.API.Win32.FreeConsole();
                        return;
                    // Invalid parameters are logged and shown, then the console is released.
                    case ConsoleResult.CommandLineParameterInvalid:
                        Logger.Log(LogType.Error, "CMD error. result = " + ret, false);
                        recoverer.ShowError(ret, UGStartup.RunMode);
                        if (UGStartup.KeepConsoleAfterFinish)
                            Console.ReadKey();
                        Microsoft.API.Win32.FreeConsole();
                        return;
                        
                    default:                         
                        // On a key error this run stops, and a new copy of the executable is
                        // started without arguments, so the user lands in the GUI.
                        if (args.Length > 0 && recoverer.KeyError)
                        {
                            string error = ProductManager.ReadResource("App/Strings/CommandLine/Errors/KeyError");
                            MessageBox.Show(error, Resources.Common.CompanyName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            Process.Start(Application.ExecutablePath);
                            return;
                        }

                        if (CliNotSupported) return;

                        // The abnormal-termination notice is suppressed when the recoverer reports
                        // PelnerixRecoverer.
                        if (ProductManager.WasTerminationAbnormal && !recoverer.PelnerixRecoverer)
                        {
                            ShowAbnormalTerminationDialog(UGStartup.RunMode);
                        }

						// Re-marks the run as in progress before the real work starts, so a crash
						// during recovery is recorded.
						ProductManager.WriteTerminationInfo(false);
                        ProductManager.LogLicenseInfo(recoverer.KeyWorker);


                        if (ret == ConsoleResult.HelpRequested)
                        {
                            recoverer.ShowHelp();
                            if (UGStartup.KeepConsoleAfterFinish)
                            {
                                Console.ReadKey();
                            }
                        }
                        else if (ret == ConsoleResult.Success)
                        {
                            // In pure command-line mode, the recovery result replaces the exit
                            // code. Any other mode opens the wizard in that mode.
                            if (UGStartup.RunMode == MainMode.Commandline)
                            {
                                if (_splashScreen.Visible)
                                {
                                    _splashScreen.Close();
                                    _splashScreen.Visible = false;
                                    _splashScreen.Dispose();
                                }
                                _runResult = recoverer.StartRecover();
                            }
                            else
                            {
                                // Wizard modes need the WebBrowser control, so an outdated browser
                                // ends the run here.
                                if (!CheckBrowserVersion())
                                {
                                    ProductManager.WriteTerminationInfo(true);
                                    return;
                                }

                                WizardMainForm wizardForm;
                                try
                                {
                                    wizardForm = new WizardMainForm(UGStartup.RunMode);
                                    CommonUtils.ActiveFormHandle = wizardForm.Handle;
                                }
                                catch (UnauthorizedAccessException)
                                {
                                    string errorMessage = Errors.LimitedRightsError;
                                    MessageBox.Show(errorMessage, Resources.Common.CompanyName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    return;
                                }
                                // The wizard's constructor may already have disposed the form, so
                                // the loop runs only on a live form.
                                if (!wizardForm.IsDisposed)
                                {
                                    if (_splashScreen.Visible)
                                    {
                                        _splashScreen.Close();
                                        _splashScreen.Visible = false;
                                        _splashScreen.Dispose();
                                    }
                                    Application.Run(wizardForm);
                                }

                            }
                        }
                        else
                        {
                            Logger.Log(LogType.Error, "CMD error. result = " + ret, false);
                            recoverer.ShowError(ret, UGStartup.RunMode);
                            if (UGStartup.KeepConsoleAfterFinish)
                                Console.ReadKey();
                        }
                        if (UGStartup.RunMode == MainMode.Commandline)
                        {
							// The parent process is captured before FreeConsole so its window can
							// be restored once the console is gone.
							Process pr = ParentProcessUtilities.GetParentProcess();							
							Microsoft.API.Win32.FreeConsole();

                            Logger.Log(LogType.Info, "FreeConsole completed", false);
							// Reset the window that was hidden when we created a console
							recoverer.HideProcessWindow(pr, false);
							Logger.Log(LogType.Info, "Parent window restored", false);
						}
                        break;
                }
            }
            else
            {
                // When the recoverer failed to initialize, only the error is shown, with the
                // current RunMode.
                recoverer.ShowError(ret, UGStartup.RunMode);
            }
            ProductManager.WriteTerminationInfo(true);
        }

        /// <summary>
        /// Raised with a null sender and null args when CloseProcess finishes, on the CloseProcess
        /// thread, not on the UI thread.
        /// </summary>
        public static event EventHandler CloseProcessEvent;
        /// <summary>
        /// obj must be a List&lt;int&gt; of process ids. It polls every 300 ms, up to
        /// MaxCloseRetryCount times, and returns as soon as no process with this executable's name
        /// has one of those ids.
        /// </summary>
        private static void CloseProcess(object obj)
        {
            try
            {
                IsCloseThreadRunning = true;
                List<int> processIds = (List<int>)obj;
                for (int i = 0; i < MaxCloseRetryCount; i++)
                {
                    Thread.Sleep(300);

                    bool allClosed = true;
                    foreach (Process p in Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName))
                    {
                        if (processIds.Contains(p.Id))
                        {
                            allClosed = false;
                            break;
                        }
                    }
                    if (allClosed)
                    {
                        IsCloseThreadRunning = false;
                        if (CloseProcessEvent != null)
                            CloseProcessEvent(null, null);
                        return;
                    }
                }

                // Old instances still alive after about 4.2 seconds are killed.
                foreach (Process p in Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName))
                {
                    if (processIds.Contains(p.Id))
                        p.Kill();
                }

                IsCloseThreadRunning = false;
                if (CloseProcessEvent != null)
                    CloseProcessEvent(null, null);
            }
            catch (Exception ex)
            {
                IsCloseThreadRunning = false;
                if (CloseProcessEvent != null)
                    CloseProcessEvent(null, null);
                Logger.Log(LogType.Error, "[Program] CloseProcess error" + ex.Message + " " + ex.StackTrace, false);
            }
        }

        /// <summary>
        /// Returns true when this launch should exit. It uses two named mutexes, the module name
        /// and the module name plus "closing". The running instance takes the closing mutex at
        /// startup. A new launch that finds the main mutex taken proceeds only if the closing mutex
        /// is free at once; it then starts a thread to retire the old processes. Otherwise it
        /// brings the existing window forward.
        /// </summary>
        private static bool CheckMultipleProcess()
        {
            bool allowInstance = false;
            var current = Process.GetCurrentProcess();
            string name = current.MainModule.ModuleName;
            string closeMutexName = name + "closing";

            try
            {
                // allowInstance is true only if this call created the mutex. If the constructor
                // throws, it stays false and the launch is treated as a second instance.
                _mInstance = new Mutex(true, name, out allowInstance);
                CommonUtils.CloseMutex = new Mutex(false, closeMutexName);
            }
            catch
            {
            }

            if (!allowInstance)
            {
                bool startedInstance = false;

                try
                {
                    List<int> oldProcesses = new List<int>();
                    foreach (Process p in Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName))
                    {
                        if (p.Id != Process.GetCurrentProcess().Id)
                            oldProcesses.Add(p.Id);
                    }
                    
                    bool shouldCloseOldInstances = false;
                    try
                    {
                        // A zero timeout means it never blocks. Success means no other process
                        // holds the closing mutex.
                        shouldCloseOldInstances = CommonUtils.CloseMutex.WaitOne(0, false);
                    }
                    catch { }

                    if (shouldCloseOldInstances)
                    {
                        startedInstance = true;

                        if (oldProcesses.Count != 0)
                        {
                            Thread closeProcessThread = new Thread(CloseProcess) { Name = "CloseProcess" };
                            closeProcessThread.SetApartmentState(ApartmentState.STA);
                            closeProcessThread.Start(oldProcesses);
                        }
                    }
                }
                catch
                {
                }

                if (!startedInstance)
                {
                    // A launch that may not start activates the existing instance's window and
                    // reports that this one should exit.
                    Utils.SwitchToCurrent(Path.GetFileNameWithoutExtension(name));
                    return true;
                }
            }
            else
            {
                try
                {
                    // The first owner also takes the closing mutex. If it cannot, yet another
                    // process with the same name exists, this launch exits too.
                    bool shouldCloseOldInstances = CommonUtils.CloseMutex.WaitOne(0, false);
                    bool multipleProcessExists = Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Length>1;
                    if (!shouldCloseOldInstances && multipleProcessExists)
                        return true;
                }
                catch
                {
                }
            }
            return false;
        }
        /// <summary>
        /// Scans the arguments from last to first, so the last usable log parameter wins. It takes
        /// the text after the parameter name and one separator character. A relative path such as
        /// "logs" differs from its full path and is skipped. A missing directory is created, and
        /// the first candidate whose directory then exists sets Logger.LogParameterPath. Any
        /// failure leaves the log path unchanged.
        /// </summary>
        static void CheckLogParametr(string[] arguments)
        {
            try
            {
                string[] copy_args = new string[arguments.Length];
                Array.Copy(arguments, copy_args, arguments.Length);
                Array.Reverse(copy_args);
                for (int i = 0; i < copy_args.Length; i++)
                {
                    if (copy_args[i].IndexOf(ConsoleRecoverer.LogParam) != -1 && copy_args[i].Length > ConsoleRecoverer.LogParam.Length + 1)
                    {
                        string path = copy_args[i].Substring(ConsoleRecoverer.LogParam.Length + 1);
                        if (path != ZlpPathHelper.GetFullPath(path))
                            continue;

                        if (!ZlpIOHelper.DirectoryExists(path))
                            try
                            {
                                ZlpIOHelper.CreateDirectory(path);
                            }
                            catch
                            {
                            }
                        if (ZlpIOHelper.DirectoryExists(path))
                        {
                            Logger.LogParameterPath = path;
                            break;
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Raised by the recoverer once it has a console, so the splash does not stay on screen
        /// during a console run.
        /// </summary>
        public static void ConsoleInit(Object sender, EventArgs args)
        {
            if (_splashScreen.Visible)
            {
                _splashScreen.Close();
                _splashScreen.Visible = false;
                _splashScreen.Dispose();
            }
        }

        #region Exception handling
        /// <summary>
        /// Logs only. With CatchException mode set at startup, the UI thread carries on after the
        /// exception.
        /// </summary>
        static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            Exception ex = e.Exception;

            string fullText = string.Format("Top level thread exception occured. Message: {0}.\nStack: {1}", ex.Message, ex.StackTrace);
            try
            {
                Logger.Log(LogType.Error, fullText, false);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Logs and reports the exception, then kills this process. The endless sleep keeps this
        /// thread from returning to the runtime before the kill takes effect.
        /// </summary>
        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception ex = ((Exception)e.ExceptionObject);

            string fullText = string.Format("Top level exception occured. Message: {0}.\nStack: {1}", ex.Message, ex.StackTrace);
            try
            {
                Logger.Log(LogType.Error, fullText, false);
            }
            catch
            {
            }

            HandleMainException(ex);

            Thread.CurrentThread.IsBackground = true;
            Thread.CurrentThread.Name = "Dead thread";
            Process.GetCurrentProcess().Kill();

            //Wait till the process is actually killed
            while(true) 
                Thread.Sleep(1000);               
        }

        /// <summary>
        /// HRESULT of the last exception reported. A following exception with the same HRESULT is
        /// silently skipped, so a repeated failure shows once.
        /// </summary>
        public static long LastExceptionHResult = 0;
        /// <summary>
        /// Reports to the console in command-line mode or when ShowErrorInConsole is set, and shows
        /// a message box in Wizard mode; other modes show nothing. A TypeInitializationException
        /// caused by FileNotFoundException shows the inner message, which names the missing file.
        /// If reporting itself fails, a plain box is shown and the failure is rethrown.
        /// </summary>
        private static void HandleMainException(Exception ex)
        {
            try
            {
                //do not show error message box if it just repeats
                long hResult = Marshal.GetHRForException(ex);
                if (hResult == LastExceptionHResult)
                {
                    return;
                }
                LastExceptionHResult = hResult;

                if (UGStartup.RunMode == MainMode.Commandline || UGStartup.ShowErrorInConsole)
                {
                    if (!ConsoleRecoverer.ConsoleInited)
                        ConsoleRecoverer.InitConsole();

                    Console.WriteLine("\n" + ex.Message);
                    Microsoft.API.Win32.FreeConsole();
                }
                else if (UGStartup.RunMode == MainMode.Wizard)
                {
                    string message = ex.Message;
                    if (ex.InnerException != null && ex is TypeInitializationException && ex.InnerException is FileNotFoundException)
                        message = ex.InnerException.Message;
                    string caption = Resources.Common.CompanyName;
                    // Falls back to a plain caption when the resource lookup returns its not-found
                    // marker.
                    if (caption == "[NORESOURCE]")
                        caption = "Error";
                    MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            catch (Exception)
            {
                string message1 = ex.Message;
                if (ex.InnerException != null && ex is TypeInitializationException && ex.InnerException is FileNotFoundException)
                    message1 = ex.InnerException.Message;
                string caption1 = "Error";
                MessageBox.Show(message1, caption1, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                throw;
            }
        }
        #endregion

        /// <summary>
        /// Server Core is accepted without creating a WebBrowser. Otherwise a control major version
        /// below 6 shows a warning with a download link and exits the application.
        /// </summary>
        static bool CheckBrowserVersion()
        {
            if (CommonUtils.CheckServerCoreOs())
                return true;
            var wb = new WebBrowser();
            if (wb.Version.Major < 6)
            {
                ORMessageBox.Execute(Resources.Common.CompanyName, Errors.OldIeMessage, "http://www.microsoft.com/download/", SystemIcons.Warning);
                Application.Exit();

                return false;
            }
            return true;
        }

        /// <summary>
        /// Does nothing when no support URL is configured. Console mode prints and logs the notice;
        /// GUI mode asks Yes/No and opens the URL through the shell on Yes. Errors are logged, not
        /// thrown.
        /// </summary>
        static void ShowAbnormalTerminationDialog(MainMode mode)
        {
            try
            {
                string SupportForumUrl = ProductManager.SupportUrl;

                if (string.IsNullOrEmpty(SupportForumUrl))
                    return;

                if (mode == MainMode.Commandline)
                {
                    Console.WriteLine(LordaRio.Resources.CommandLine.AbnormalTerminationMessage);
                    Console.WriteLine();

                    Logger.Log(LogType.Warning, LordaRio.Resources.CommandLine.AbnormalTerminationMessage, false);
                }
                else
                {
                    if (MessageBox.Show(
                        Messages.AbnormalTerminationMessage,
                        Resources.Common.CompanyName,
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        Process.Start(SupportForumUrl);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(LogType.Error, "ShowAbnormalTerminationDialog error: " + ex.Message + " " + ex.StackTrace, false);
            }
        }

        /// <summary>
        /// Set in StartApplication and replaced after the wizard closes, so it always refers to the
        /// latest DbMainForm.
        /// </summary>
        static DbMainForm _mainForm = null;

        /// <summary>
        /// A background thread does not keep the process alive after the main form closes. The flag
        /// is passed as the thread's start parameter.
        /// </summary>
        public static void LaunchUpdateProcess(bool ignoreDontRemindVersion = false)
        {
            try
            {
                Thread updateCheckThread = new Thread(AutoUpdateCommonResources.LaunchUpdateProcess) { Name = "UpdateThread", IsBackground = true };
                updateCheckThread.SetApartmentState(ApartmentState.STA);
                updateCheckThread.Start(ignoreDontRemindVersion);
            }
            catch (Exception ex)
            {
                LordaRio.ServiceClasses.Logger.Log(LordaRio.ServiceClasses.LogType.Error, string.Format("[Program]{0}", "LaunchUpdateProcess error: " + ex.Message + "  " + ex.StackTrace), false);
            }
        }

        /// <summary>
        /// True only when the single argument is exactly /restartapp, compared case-sensitively;
        /// extra arguments disable it.
        /// </summary>
        static bool ContainsRestartAppParam(string[] args)
        {
            if (args.Length == 1 && args[0] == "/restartapp")
                return true;
            return false;
        }

        /// <summary>
        /// True only when the single argument is exactly /showsearchedb, compared case-sensitively.
        /// </summary>
        static bool ContainsShowSearchEdbParam(string[] args)
        {
            if (args.Length == 1 && args[0] == "/showsearchedb")
                return true;
            return false;
        }
    }
}
