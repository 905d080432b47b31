/*
 * Appends text lines in Unicode to a log file. The path is set by SetPath and must be set before
 * any path-less WriteLine, because a null path makes the StreamWriter constructor throw. Every
 * line opens its own appending writer and closes it in the private WriteLine, so no handle stays
 * open between calls. The WriteError overloads hold a lock across a whole block so its lines stay
 * together. All file writes also lock csLog, and Monitor locks are re-entrant, so nesting them on
 * one thread is allowed.
 */
using System;
using System.Text;
using System.IO;
using System.Diagnostics;
using injector.ExchangeWebServices;

namespace injector.eswrapper
{
    public class Logger
    {
        /// <summary>
        /// Lock held for the whole of an exception block so two blocks cannot interleave their
        /// lines.
        /// </summary>
        private static string synch = "synch";

        private static string _filePath = null;
        private static string lofFileName = "eswlog.log";
        /// <summary>
        /// 200 MiB limit, checked only when SetPath runs.
        /// </summary>
        private static int logSize = 200 * 1024 * 1024; //200 MB
        /// <summary>
        /// An oversized existing log is deleted, so logging starts a fresh file rather than
        /// rotating. On any failure the error is traced and _filePath keeps its previous value.
        /// </summary>
        public static void SetPath(string path)
        {            
            try
            {
                string fileName = Path.Combine(path, lofFileName);
                FileInfo fi = new FileInfo(fileName);
                if (fi.Exists && fi.Length > logSize )
                {                    
                    File.Delete(fileName);
                }
                _filePath = fileName;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex);
            }
        }

        /// <summary>
        /// Any exception inside the block, such as ex.Source being null, silently abandons the rest
        /// of the block.
        /// </summary>
        public static void WriteError(Exception ex)
        {
            lock(synch)
            {
               try
               {

                  string str;

                  WriteLine("---------------------------------[ERROR INFO]-------------------------------------------------");
                    
                  //This part will display date
                  WriteLine(System.DateTime.Now.ToString()); 
                  //Below will display the Exception type
                  str = "Exception Type: " + ex.GetType().ToString(); 
                  WriteLine(str);
                    
                  // This will display source that caused the exception
                  str = "Source: " + ex.Source.ToString();
                  WriteLine(str);
                   //This will display the exception message
                  str = "Message: " + ex.Message; 
                  WriteLine(str);
                    //This will display the method that threw the exception
                  str = "Target Site: " + ex.TargetSite; 
                  WriteLine(str);
                    //to all details of the exception
                  WriteLine(ex.ToString()); 
                    
                  WriteLine("----------------------------------------------------------------------------------------------");

               }
               catch ( Exception )
               {
               }
            }
        }
        public static void WriteError(Exception ex, string xml)
        {
            lock(synch)
            {
               try
               {
                  // 14 is the length of "<ItemPathFull>", so the substring starts after the
                  // opening tag. If either tag is absent, Substring throws and nothing from this
                  // block is written.
                  int iStart = xml.IndexOf("<ItemPathFull>") + 14;
                  int iEnd = xml.IndexOf("</ItemPathFull>", iStart);
                  string sItemPathFull = "ItemPathFull: " + xml.Substring(iStart, iEnd - iStart);
                                    
                  // 15 is the length of "<ItemClassType>".
                  iStart = xml.IndexOf("<ItemClassType>") + 15;
                  iEnd = xml.IndexOf("</ItemClassType>", iStart);
                  string sItemClassType = "ItemClassType: " + xml.Substring(iStart, iEnd - iStart);


                  string str;

                  WriteLine("------------------------------[EXPORT ERROR INFO]---------------------------------------------");
                  //This part will display date
                  WriteLine(System.DateTime.Now.ToString());
                  WriteLine(sItemPathFull);
                  WriteLine(sItemClassType);

                  //Below will display the Exception type
                  str = "Exception Type: " + ex.GetType().ToString();
                  WriteLine(str);

                  // This will display source that caused the exception
                  str = "Source: " + ex.Source.ToString();
                  WriteLine(str);
                  //This will display the exception message
                  str = "Message: " + ex.Message;
                  WriteLine(str);
                  //This will display the method that threw the exception
                  str = "Target Site: " + ex.TargetSite;
                  WriteLine(str);
                  //to all details of the exception
                  WriteLine(ex.ToString());

                  WriteLine("----------------------------------------------------------------------------------------------");

               }
               catch ( Exception )
               {
               }
            }
        }
        /// <summary>
        /// Guards every file open. WriteError(FolderType) re-enters it through WriteLine on the
        /// same thread, which is allowed.
        /// </summary>
        static object csLog = new object();
        public static void WriteError(FolderType item, string msg)
        {
           lock(csLog)
           {
               WriteLine("Folder Name: " + item.DisplayName);
               WriteLine(msg);
           }
        }
        /// <summary>
        /// Writes to an explicitly given file instead of the path set by SetPath.
        /// </summary>
        public static void WriteLine(string str, string filepath)
        {
            StreamWriter m_log;
            lock (csLog)
            {
               m_log = new StreamWriter(filepath, true, Encoding.Unicode);

               WriteLine(m_log, str);
            }
        }

        public static void WriteLine(String str)
        {
            StreamWriter m_log;
            lock (csLog)
            {
                
                m_log = new StreamWriter(_filePath, true, Encoding.Unicode);

                WriteLine(m_log, str);

            }
        }

        /// <summary>
        /// A maxLength of 0 means the whole string, and any limit below 128 is raised to 512.
        /// Example: a 50-character xml with maxLength 0 gets a limit of 512 and is written in full.
        /// </summary>
        public static void WriteInputXML(string xml, int maxLength = 0)
        {

            // Logging xml:
            if (maxLength == 0)
                maxLength = xml.Length;

            if (maxLength < 128)
                maxLength = 512;

            WriteLine("============================ Input XML ============================");
            Logger.WriteLine(String.Format("Time: {0}", DateTime.Now.ToString("HH:mm:ss")));
            Logger.WriteLine((xml.Length > maxLength) ? xml.Substring(0, maxLength) : xml);
            WriteLine("===================================================================");
        }

        /// <summary>
        /// The writer is always flushed and closed in finally, so the file is released even if the
        /// write fails. Write errors are swallowed.
        /// </summary>
        private static void WriteLine(StreamWriter m_log, string str)
        {
            try
            {
                m_log.WriteLine(String.Format("{0}", str));
            }
            catch (Exception)
            {
            }
            finally
            {
                m_log.Flush();
                m_log.Close();
                
            }
        }

    }
}
