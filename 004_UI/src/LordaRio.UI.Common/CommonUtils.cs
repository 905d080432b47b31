using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using LordaRio.Protection;
using LordaRio.ServiceClasses;
using Microsoft.Win32;

namespace LordaRio.UI.Common
{
    /// <summary>
    /// Helpers shared by the program's parts.
    /// </summary>
    public static class CommonUtils
    {
        private static IKey _keyWorker;

        public static bool IsDesignMode { get; set; }

        public static string RegistrationText { get; set; }

        public static bool SavePasswordWhenConnecting { get; set; }

        public static IntPtr ActiveFormHandle { get; set; }

        public static Mutex CloseMutex { get; set; }

        /// <summary>
        /// The product handle is the name of the executable.
        /// </summary>
        public static string GetProductFromExe(string exePath)
        {
            return Path.GetFileNameWithoutExtension(exePath).ToLowerInvariant();
        }

        /// <summary>
        /// True where no Internet Explorer based browser control exists: Windows Server Core, and systems other than Windows.
        /// </summary>
        public static bool CheckServerCoreOs()
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return true;
            }

            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
            {
                return key != null && "Server Core".Equals(key.GetValue("InstallationType") as string, StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// The one licence key worker of the program.
        /// </summary>
        public static IKey GetKeyWorker()
        {
            return _keyWorker ?? (_keyWorker = new Key());
        }

        /// <summary>
        /// Custom licence files are not issued for this build: every one is refused.
        /// </summary>
        public static CustomLicenseCheckResults CheckCustomLicense(string fileName)
        {
            Logger.Log(LogType.Warning, "[CommonUtils]Custom licence file refused: " + fileName, false);
            return new CustomLicenseCheckResults { IsLicenseValid = false, DisableFileOpen = true, RegistrationText = "" };
        }

        public static void ReleaseCloseMutex()
        {
            if (CloseMutex == null)
            {
                return;
            }

            try
            {
                CloseMutex.ReleaseMutex();
            }
            catch (ApplicationException)
            {
            }
            CloseMutex.Close();
            CloseMutex = null;
        }

        public static string Encrypt(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return "";
            }
            byte[] data = ProtectedData.Protect(Encoding.UTF8.GetBytes(text), null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(data);
        }

        public static string Decrypt(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return "";
            }
            try
            {
                byte[] data = ProtectedData.Unprotect(Convert.FromBase64String(text), null, DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(data);
            }
            catch (Exception ex)
            {
                Logger.Log(LogType.Error, "[CommonUtils]Decrypt failed: " + ex.Message, false);
                return "";
            }
        }

        /// <summary>
        /// Reads the link time that the PE header of an executable holds.
        /// </summary>
        public static bool RetrieveLinkerTimestamp(string filePath, ref DateTime timestamp, ref string error)
        {
            try
            {
                var buffer = new byte[2048];
                using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    stream.Read(buffer, 0, buffer.Length);
                }
                int peHeader = BitConverter.ToInt32(buffer, 0x3C);
                int secondsSince1970 = BitConverter.ToInt32(buffer, peHeader + 8);
                timestamp = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(secondsSince1970).ToLocalTime();
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        public static object GetFieldValueByReflection(Type type, object instance, string fieldName)
        {
            FieldInfo field = type.GetField(fieldName, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            return field == null ? null : field.GetValue(instance);
        }

        /// <summary>
        /// Reads a text resource embedded in the program.
        /// </summary>
        public static string ReadEmbedded(string resourceName)
        {
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                {
                    Logger.Log(LogType.Error, "[CommonUtils]Embedded resource not found: " + resourceName, false);
                    return "";
                }
                using (var reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Replaces the page of a browser control with the given HTML.
        /// </summary>
        public static void OpenNew(WebBrowser browser, string html)
        {
            if (browser == null)
            {
                return;
            }
            if (browser.Document == null)
            {
                browser.DocumentText = html;
                return;
            }
            browser.Document.OpenNew(true).Write(html);
        }

        public static void RemoveControls(Control container)
        {
            container.Controls.Clear();
        }

        public static string GetValidFileName(string fileName)
        {
            var result = new StringBuilder(fileName.Length);
            foreach (char c in fileName)
            {
                result.Append(c < ' ' || "\\/:*?\"<>|".IndexOf(c) >= 0 ? '_' : c);
            }
            return result.ToString();
        }

        /// <summary>
        /// Takes the Alt hot key from the '&amp;' mnemonic of a caption ("&amp;Search" gives S); keeps the key if there is none.
        /// </summary>
        public static void SetHotKeyFromText(string text, ref Keys key)
        {
            int index = string.IsNullOrEmpty(text) ? -1 : text.IndexOf('&');
            while (index >= 0 && index + 1 < text.Length && text[index + 1] == '&')
                index = text.IndexOf('&', index + 2);
            if (index >= 0 && index + 1 < text.Length && char.IsLetterOrDigit(text[index + 1]))
                key = (Keys)char.ToUpperInvariant(text[index + 1]);
        }

        /// <summary>
        /// Shortens a long path for a caption, keeping its end: "...\folder\sub folder".
        /// </summary>
        public static string TruncatePath(string path)
        {
            const int maxLength = 40;
            if (string.IsNullOrEmpty(path) || path.Length <= maxLength)
                return path;
            string tail = path.Substring(path.Length - (maxLength - 3));
            int separator = tail.IndexOfAny(new[] { '\\', '/' });
            if (separator > 0 && separator < tail.Length - 1)
                tail = tail.Substring(separator);
            return "..." + tail;
        }

        /// <summary>
        /// Draws the etched vertical separator of the connect forms.
        /// </summary>
        public static void DrawVerticalLine(System.Drawing.Graphics graphics, int x, int top, int bottom)
        {
            graphics.DrawLine(System.Drawing.SystemPens.ControlDark, x, top, x, bottom);
            graphics.DrawLine(System.Drawing.SystemPens.ControlLightLight, x + 1, top, x + 1, bottom);
        }

        public static void InvokeIfRequired(Control control, MethodInvoker method)
        {
            if (control.InvokeRequired)
                control.Invoke(method);
            else
                method();
        }
    }
}
