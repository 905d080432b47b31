using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace LordaRio.LogViewer
{
    /// <summary>
    /// A log file as LordaRio.ServiceClasses.Logger writes it: &lt;Log&gt; with &lt;Entry time product type&gt;message&lt;/Entry&gt;.
    /// </summary>
    public class LogFile
    {
        private const string TimeFormat = "yyyy-MM-ddTHH:mm:ss.fff";

        public LogFile(string path)
        {
            Path = path;
            Entries = new List<LogEntry>();
        }

        public event EventHandler Loaded;

        public string Path { get; private set; }

        public List<LogEntry> Entries { get; private set; }

        public int WarningCount { get; private set; }

        public int ErrorCount { get; private set; }

        /// <summary>
        /// False when the file is not a log; Entries then holds one error entry that says why.
        /// </summary>
        public bool IsValid { get; private set; }

        /// <summary>
        /// Reads the file in the background and raises Loaded when done.
        /// </summary>
        public void Reload()
        {
            var thread = new Thread(() =>
            {
                Load();
                if (Loaded != null)
                {
                    Loaded(this, EventArgs.Empty);
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        private void Load()
        {
            var entries = new List<LogEntry>();
            try
            {
                XDocument document;
                using (var stream = new FileStream(Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    document = XDocument.Load(stream);
                }

                if (document.Root.Name != "Log")
                {
                    throw new XmlException("The root element is <" + document.Root.Name + ">, not <Log>.");
                }

                foreach (XElement element in document.Root.Elements("Entry"))
                {
                    entries.Add(new LogEntry(DateTime.ParseExact((string)element.Attribute("time"), TimeFormat, CultureInfo.InvariantCulture),
                                             (string)element.Attribute("product"),
                                             (EntryType)Enum.Parse(typeof(EntryType), (string)element.Attribute("type")),
                                             element.Value));
                }

                IsValid = true;
            }
            catch (Exception e) when (e is XmlException || e is IOException || e is UnauthorizedAccessException || e is FormatException || e is ArgumentException)
            {
                IsValid = false;
                entries.Clear();
                entries.Add(new LogEntry(DateTime.Now, "LogViewer", EntryType.Error, string.Format("{0} is not a log file: {1}", Path, e.Message)));
            }

            Entries = entries;
            WarningCount = entries.Count(entry => entry.Type == EntryType.Warning);
            ErrorCount = entries.Count(entry => entry.Type == EntryType.Error);
        }
    }
}
