using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Xml;

namespace LordaRio.ServiceClasses
{
    /// <summary>
    /// Writes the program log: an XML file of entries (time, product, type, message) in the product's log folder.
    /// </summary>
    public static class Logger
    {
        private const string RootTag = "Log";
        private const string EmptyLog = "<" + RootTag + ">\n</" + RootTag + ">\n";
        private const long MaxLogFolderSize = 50 * 1024 * 1024;
        private static readonly object _lock = new object();
        private static readonly List<string> _pending = new List<string>();
        private static string _product = "";
        private static LogViewer.MainForm _debugForm;

        public static bool UseUpdaterLog { get; set; }

        public static string LogFile { get; private set; }

        public static string LogParameterPath { get; set; }

        public static void Initialize(string productHandle, string companyName)
        {
            lock (_lock)
            {
                _product = productHandle ?? "";
                string folder = GetLogFolder(productHandle, companyName);
                Directory.CreateDirectory(folder);
                LogFile = Path.Combine(folder, (UseUpdaterLog ? "updater" : _product) + ".log.xml");
                if (!File.Exists(LogFile))
                {
                    File.WriteAllText(LogFile, EmptyLog);
                }
            }
        }

        public static string GetLogFolder(string productHandle, string companyName)
        {
            return Path.Combine(Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), companyName ?? ""), productHandle ?? ""), "Logs");
        }

        public static void Log(LogType type, string text, bool flush = false)
        {
            string entry = string.Format("<Entry time=\"{0:yyyy-MM-ddTHH:mm:ss.fff}\" product=\"{1}\" type=\"{2}\">{3}</Entry>\n",
                                         DateTime.Now, SecurityElement.Escape(_product), GetEntryType(type), ToXmlText(text));
            if (type == LogType.FileAndConsole || type == LogType.FileAndConsoleWithTrace || type == LogType.CONSOLE)
            {
                Console.WriteLine(text);
            }

            if (_debugForm != null)
            {
                _debugForm.AddEntry(new LogViewer.LogEntry(DateTime.Now, _product, GetEntryType(type), text));
            }

            lock (_lock)
            {
                _pending.Add(entry);
                if (flush || _pending.Count >= 100)
                {
                    FlushXml();
                }
            }
        }

        public static void WriteInfo(string text, bool flush = false)
        {
            Log(LogType.Info, text, flush);
        }

        public static void WriteDebug(string text, bool flush = false)
        {
            Log(LogType.Debug, text, flush);
        }

        public static void WriteError(string text, bool flush = false)
        {
            Log(LogType.Error, text, flush);
        }

        /// <summary>
        /// Writes the pending entries into the log file before its closing tag.
        /// </summary>
        public static void FlushXml()
        {
            lock (_lock)
            {
                if (LogFile == null || _pending.Count == 0)
                {
                    return;
                }

                try
                {
                    byte[] closing = Encoding.UTF8.GetBytes("</" + RootTag + ">\n");
                    using (var stream = new FileStream(LogFile, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
                    {
                        if (stream.Length == 0)
                        {
                            byte[] opening = Encoding.UTF8.GetBytes("<" + RootTag + ">\n");
                            stream.Write(opening, 0, opening.Length);
                        }
                        else
                        {
                            stream.Seek(Math.Max(0, stream.Length - closing.Length), SeekOrigin.Begin);
                        }

                        byte[] entries = Encoding.UTF8.GetBytes(string.Concat(_pending));
                        stream.Write(entries, 0, entries.Length);
                        stream.Write(closing, 0, closing.Length);
                        stream.SetLength(stream.Position);
                    }
                    _pending.Clear();
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }

        /// <summary>
        /// Shows the log viewer in debug mode, fed with the entries logged from now on.
        /// </summary>
        public static void ShowDebugForm()
        {
            if (_debugForm == null || _debugForm.IsDisposed)
            {
                _debugForm = new LogViewer.MainForm { IsStandAlone = false };
            }
            _debugForm.Show();
            _debugForm.BringToFront();
        }

        public static void LogCurrentProduct()
        {
            Log(LogType.Info, "Product: " + _product, true);
        }

        /// <summary>
        /// Removes the logs when the log folder grows over its limit.
        /// </summary>
        public static void CheckLogSize()
        {
            if (LogFile != null && GetFilesSize(Directory.GetFiles(Path.GetDirectoryName(LogFile)), true) > MaxLogFolderSize)
            {
                RemoveLogs();
            }
        }

        public static long GetFilesSize(string[] fileNames, bool ignoreErrors)
        {
            long size = 0;
            foreach (string fileName in fileNames)
            {
                try
                {
                    size += new FileInfo(fileName).Length;
                }
                catch (Exception)
                {
                    if (!ignoreErrors)
                    {
                        throw;
                    }
                }
            }

            return size;
        }

        /// <summary>
        /// Deletes every file of the log folder and starts the current log anew.
        /// </summary>
        public static void RemoveLogs()
        {
            lock (_lock)
            {
                if (LogFile == null)
                {
                    return;
                }

                foreach (string fileName in Directory.GetFiles(Path.GetDirectoryName(LogFile)))
                {
                    try
                    {
                        File.Delete(fileName);
                    }
                    catch (IOException)
                    {
                    }
                }

                File.WriteAllText(LogFile, EmptyLog);
            }
        }

        /// <summary>
        /// The text escaped for the XML log, without the characters XML cannot hold (such as NUL).
        /// </summary>
        private static string ToXmlText(string text)
        {
            return SecurityElement.Escape(new string((text ?? "").Where(c => XmlConvert.IsXmlChar(c) || char.IsSurrogate(c)).ToArray()));
        }

        private static LogViewer.EntryType GetEntryType(LogType type)
        {
            switch (type)
            {
                case LogType.Error:
                case LogType.Fatal:
                case LogType.FileError:
                    return LogViewer.EntryType.Error;
                case LogType.Warning:
                case LogType.FileWarn:
                    return LogViewer.EntryType.Warning;
                case LogType.Debug:
                case LogType.Trace:
                case LogType.FileAndConsoleWithTrace:
                    return LogViewer.EntryType.Debug;
                default:
                    return LogViewer.EntryType.Info;
            }
        }
    }
}
