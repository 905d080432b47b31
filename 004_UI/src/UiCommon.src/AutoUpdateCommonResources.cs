using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using LordaRio.ServiceClasses;
using LordaRio.UI.Common;

namespace UiCommon.src
{
    /// <summary>
    /// The link between the program and its update process (none runs while the update server has no update).
    /// </summary>
    public static class AutoUpdateCommonResources
    {
        /// <summary>
        /// Exit codes of the update process.
        /// </summary>
        public enum ExitCodes
        {
            NoUpdates = 0,
            Error = 1,
            NoConnection = 2,
            NotFound = 3,
            ServiceUnavailable = 4
        }

        public const string UpdateFileName = "updater.exe";

        private static Process UpdateProcess;

        /// <summary>
        /// The window the update process reports to.
        /// </summary>
        public static IAutoUpdateMainForm MainForm { get; set; }

        /// <summary>
        /// The program's command line, handed to the update process for the restart after an update.
        /// </summary>
        public static string[] CommandLineParams { get; set; }

        /// <summary>
        /// True when the program runs in the console mode: it checks for no update then.
        /// </summary>
        public static bool CmdLauched { get; set; }

        public static bool HasUpdateProcess { get; set; }

        public static IntPtr UpdateFormHandle { get; set; }

        public static ExitCodes UpdateExitCodes { get; private set; }

        public static bool UpdateFileExists
        {
            get { return File.Exists(UpdateFilePath); }
        }

        private static string UpdateFilePath
        {
            get { return Path.Combine(ProductManager.ProductPath(), UpdateFileName); }
        }

        /// <summary>
        /// The argument in quotes, read back whole by the command line rules: a quote and the backslashes before it escaped.
        /// </summary>
        private static string QuoteArgument(string argument)
        {
            string escaped = Regex.Replace(argument, @"(\\*)""", @"$1$1\""");
            return "\"" + Regex.Replace(escaped, @"(\\+)$", "$1$1") + "\"";
        }

        /// <summary>
        /// Runs the update process and serves its requests until it ends (thread procedure; the argument tells
        /// whether a version the user chose not to be reminded of is offered again).
        /// </summary>
        public static void LaunchUpdateProcess(object ignoreDontRemindVersion)
        {
            if (CmdLauched || HasUpdateProcess || !ProductManager.AutoUpdatesEnable || !UpdateFileExists)
            {
                return;
            }
            try
            {
                var arguments = string.Format("/product={0} /ignoredontremind={1} /args={2}", ProductManager.InternalProductHandle,
                                              (bool)ignoreDontRemindVersion ? 1 : 0,
                                              QuoteArgument(string.Join(" ", (CommandLineParams ?? new string[0]).Select(QuoteArgument))));
                var startInfo = new ProcessStartInfo(UpdateFilePath, arguments)
                                {
                                    UseShellExecute = false,
                                    RedirectStandardInput = true,
                                    RedirectStandardOutput = true,
                                    CreateNoWindow = true
                                };
                HasUpdateProcess = true;
                MainForm.SetCheckForUpdateState();
                using (UpdateProcess = Process.Start(startInfo))
                {
                    string line;
                    while ((line = UpdateProcess.StandardOutput.ReadLine()) != null)
                    {
                        ServeRequest(line);
                    }
                    UpdateProcess.WaitForExit();
                    UpdateExitCodes = (ExitCodes)UpdateProcess.ExitCode;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(LogType.Error, "[AutoUpdate]Update process error: " + ex.Message + " " + ex.StackTrace);
                UpdateExitCodes = ExitCodes.Error;
            }
            UpdateProcess = null;
            UpdateFormHandle = IntPtr.Zero;
            HasUpdateProcess = false;
            MainForm.SetCheckForUpdateState();
            var form = MainForm as Control;
            if (form != null && form.IsHandleCreated && form.InvokeRequired)
            {
                form.Invoke((MethodInvoker)MainForm.CheckUpdaterExitCode);
            }
            else
            {
                MainForm.CheckUpdaterExitCode();
            }
        }

        private static void ServeRequest(string line)
        {
            if (line.StartsWith("[FormHandle]"))
            {
                UpdateFormHandle = new IntPtr(long.Parse(line.Substring("[FormHandle]".Length)));
            }
            else if (line == "[CloseToUpdate]")
            {
                MainForm.CloseToUpdate();
            }
            else if (line == "[SetOwner]")
            {
                MainForm.SetUpdateFormOwner();
            }
            else if (line.StartsWith("[RefreshAutoUpdateFlag]"))
            {
                MainForm.RefreshAutoUpdateFlag(line.Substring("[RefreshAutoUpdateFlag]".Length));
            }
        }

        /// <summary>
        /// Sends a line to the update process, if one runs.
        /// </summary>
        public static void UpdaterInputStream(string message)
        {
            if (UpdateProcess == null || UpdateProcess.HasExited)
            {
                return;
            }
            UpdateProcess.StandardInput.WriteLine(message);
            UpdateProcess.StandardInput.Flush();
        }

        /// <summary>
        /// Makes the form the owner of the update window and tells the update process its handle.
        /// </summary>
        public static void SetUpdateFormOwner(Form owner, string message)
        {
            UpdaterInputStream("[Owner]" + owner.Handle.ToInt64() + message);
        }
    }
}
