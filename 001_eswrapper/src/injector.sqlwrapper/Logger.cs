/*
 * Appends text lines to a single log file that every caller shares, kept in static state. The path
 * starts in the temp folder and can be changed with SetPath, which also discards an oversized
 * file. Every line opens the file, appends in UTF-16 and closes it again, under one shared lock.
 * The error writers format an exception into a framed block and swallow any failure while writing.
 */
using System;
using System.Text;
using System.IO;
using System.Diagnostics;
using Microsoft.Win32;

using injector.ExchangeWebServices;

namespace injector.sqlwrapper
{
    public class Logger
    {
        /// <summary>
        /// Lock for whole error blocks, so two error reports do not interleave; single lines also
        /// take csLog inside it.
        /// </summary>
        private static string synch = "synch";

        /// <summary>
        /// Full path of the current log file; null only until the static constructor has run
        /// SetPath.
        /// </summary>
        private static string _filePath = null;

        // the log is in the temp folder until InitLog names another
        static Logger()
        {
            SetPath(Path.GetTempPath());
        }

        /// <summary>
        /// A file over logSize is deleted before use, so logging restarts empty; on any error the
        /// exception is traced and the previous path is kept.
        /// </summary>
        public static void SetPath(string path) {
            try {
                var filePath = Path.Combine(path, lofFileName);

                var fi = new FileInfo(filePath);
                if (fi.Exists) {
                    if (fi.Length > logSize) {
                        File.Delete(filePath);
                    }
                }

                _filePath = filePath;
            } catch (Exception ex) {
                Trace.WriteLine(ex);
            }
        }

        /// <summary>
        /// Writes a framed block with time, type, source, message, target site and full trace; a
        /// failure partway, such as a null Source, stops the block silently.
        /// </summary>
        public static void WriteError(Exception ex)
        {
            lock (synch)
            {
                try
                {
                    WriteLine("---------------------------------[ERROR INFO]-------------------------------------------------");
                    WriteLine(DateTime.Now.ToString());
                    string txtLine = "Exception Type: " + ex.GetType().ToString();
                    WriteLine(txtLine);
                    txtLine = "Source: " + ex.Source.ToString();
                    WriteLine(txtLine);
                    txtLine = "Message: " + ex.Message;
                    WriteLine(txtLine);
                    txtLine = "Target Site: " + ex.TargetSite;
                    WriteLine(txtLine);
                    WriteLine(ex.ToString());
                    WriteLine("----------------------------------------------------------------------------------------------");
                }
                catch (System.Exception)
                {
                }
            }
        }

        /// <summary>
        /// Same block as the single-argument form, with a line naming the item as
        /// database//folder//object before the details.
        /// </summary>
        public static void WriteError(Exception ex, string dbName, FolderTypes folder, string objName)
        {
            string ItemPathFull = string.Format("ItemPathFull: {0}//{1}//{2}", dbName, folder, objName);
            lock (synch)
            {
                try
                {
                    WriteLine("------------------------------[EXPORT ERROR INFO]---------------------------------------------");
                    WriteLine(DateTime.Now.ToString());
                    WriteLine(ItemPathFull);
                    string txtLine = "Exception Type: " + ex.GetType().ToString();
                    WriteLine(txtLine);
                    txtLine = "Source: " + ex.Source.ToString();
                    WriteLine(txtLine);
                    txtLine = "Message: " + ex.Message;
                    WriteLine(txtLine);
                    txtLine = "Target Site: " + ex.TargetSite;
                    WriteLine(txtLine);
                    WriteLine(ex.ToString());
                    WriteLine("----------------------------------------------------------------------------------------------");
                }
                catch (System.Exception)
                {
                }
            }
        }

        /// <summary>
        /// Unlike the other error writers, this one has no try block, so a null item or a write
        /// failure reaches the caller.
        /// </summary>
        public static void WriteError(FolderType item, string msg)
        {
            lock(csLog)
            {
                WriteLine("Folder Name: " + item.DisplayName);
                WriteLine(msg);
            }
        }

        /// <summary>
        /// Static initializers run in declaration order before the static constructor, so this lock
        /// and the size and file name below are set when SetPath first runs.
        /// </summary>
        private static object csLog = new object();

        /// <summary>
        /// Writes one line to the given file instead of the current log path.
        /// </summary>
        public static void WriteLine(string str, string filepath)
        {
            lock (csLog)
            {
                StreamWriter m_log = new StreamWriter(filepath, true, Encoding.Unicode);
                WriteLine(m_log, str);
            }
        }
        /// <summary>
        /// 200 * 1024 * 1024 = 209,715,200 bytes; a longer file is deleted by SetPath.
        /// </summary>
        private static int logSize = 200 * 1024 * 1024; // 200mb
        private static string lofFileName = "sqlwlog.log";

        public static void WriteLine(string str) {
            lock (csLog)
            {
                // A new writer per line opens the file in append mode with UTF-16 encoding; the
                // helper closes it.
                StreamWriter m_log = new StreamWriter(_filePath, true, Encoding.Unicode);
                WriteLine(m_log, str);
            }
        }

        /// <summary>
        /// Write errors are ignored, but the finally block always flushes and closes the writer so
        /// the file is not left open.
        /// </summary>
        private static void WriteLine(StreamWriter m_log, string str)
        {
            try
            {
                m_log.WriteLine(string.Format("{0}", str));
            }
            catch (System.Exception)
            {
            }
            finally
            {
                m_log.Flush();
                m_log.Close();
            }
        }

        /// <summary>
        /// A maxLength of 0 means the whole text, and any limit under 128 is raised to 512; a
        /// 1000-character XML with limit 200 logs its first 200 characters, while with limit 100 it
        /// logs 512.
        /// </summary>
        public static void WriteInputXML(string xml, int maxLength = 0)
        {
            if (maxLength == 0)
            {
                maxLength = xml.Length;
            }
            if (maxLength < 128)
            {
                maxLength = 512;
            }
            // Each line takes the lock on its own, so lines from other threads can fall between
            // these four.
            Logger.WriteLine("============================ Input XML ============================");
            Logger.WriteLine(string.Format("Time: {0}", DateTime.Now.ToString("HH:mm:ss")));
            Logger.WriteLine(xml.Length > maxLength ? xml.Substring(0, maxLength) : xml.Substring(0, xml.Length));
            Logger.WriteLine("===================================================================");
        }
    }
}
