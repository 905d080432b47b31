/*
 * Defines the abstract contract for wrappers around a recovery library: callers initialize with
 * product identity, license version and UI and logging callbacks, run recovery on files, then read
 * the report and deinitialize. Protected fields hold the product identity and library name for
 * derived classes, and the only concrete logic here is an ASCII check on strings.
 */
using System;
using System.Collections.Generic;

namespace ORDllWrapper
{
    public abstract class ORWrapperBase
    {
        /// <summary>
        /// Public writable field that nothing in this class reads, so its effect rests entirely on
        /// derived classes.
        /// </summary>
        public bool BreakFlag;
        public int LicenseVersion { get; protected set; }

        protected string ProductStringId;
        protected string DllName;
        protected int ProductId;

        /// <summary>
        /// Read-only view of ProductStringId, which stays null until a derived class assigns it.
        /// </summary>
        public string Product { get { return ProductStringId; } }
        public abstract bool InitWrapper(string productSid, int productId, int licenseVersion, WriteDiagLog wdl, SetStatusLabel ssl, SetProgressBar spb,
                                         RecoveryEnds recend);
        /// <summary>
        /// The overloads differ only in the optional log callback and log path.
        /// </summary>
        public abstract bool InitWrapper(string productSid, int productId, int licenseVersion, WriteDiagLog wdl, SetStatusLabel ssl, SetProgressBar spb,
                                         RecoveryEnds recend, LogCallback log, string logpath);
        public abstract bool InitWrapper(string productSid, int productId, int licenseVersion, WriteDiagLog wdl, SetStatusLabel ssl, SetProgressBar spb,
                                         RecoveryEnds recend, LogCallback log);
        public abstract void DeInitWrapper();
        public abstract string GetTempFileName(int fileIndex);
        public abstract int RunRecover(string filename, string outpath, string tempDir, bool isAnsiEncoding);
        /// <summary>
        /// Takes the same fileIndex that GetTempFileName takes, for callers that track several
        /// files.
        /// </summary>
        public abstract int RunRecover(string filename, string outpath, string tempDir, int fileIndex, bool isAnsiEncoding);
        public abstract bool GetRecoveryReport(ref ORWrapper.RecoveryResults rResults);
        public abstract bool GetDllVersion(out int version, string dllName);
        public abstract int GetLicenseLimit(string filename, ref string reason);
        public abstract string GetSupportedExtensions();
        /// <summary>
        /// Round-trips the string through ASCII, which turns each non-ASCII character into '?'. For
        /// example, "abc" comes back unchanged and returns true, while "naïve" becomes "na?ve" and
        /// returns false. A null argument throws from GetBytes.
        /// </summary>
        public static bool IsStringAscii(string testString)
        {
            String converted = System.Text.Encoding.ASCII.GetString(System.Text.Encoding.ASCII.GetBytes(testString));
            // The case-insensitive comparison has no effect here, because the round trip never
            // changes letter case.
            return String.Equals(testString, converted, StringComparison.OrdinalIgnoreCase);
        }
        public abstract int CheckCommandLineParams(ref uint pBitmask, ParamInfo[] paramInfos, int paramCnt);
        public abstract int SetLogPath(string logPath);
        public abstract int GetDllCommandLineHelp(ref String helpStr);
        public abstract void SetProductSid(string psid);
        public abstract int PelnerixSetMaiboxes(IEnumerable<string> mailboxes);
        public abstract int PelnerixGetMailboxes(string file, ref List<string> mailboxes, string logfile);
        public abstract int PelnerixGetOptions(ref int dwForceUseBerkeleyDb, ref int dwDisableLlRec, ref int dwDisableSpaceCheck,
                                           ref int dwDefaultMsgClassNum, ref List<string> sMsgClassList);
        public abstract int PelnerixSetOptions(int dwForceUseBerkeleyDb, int dwDisableLlRec, int dwDisableSpaceCheck, string sDefaultMsgClass);
        public abstract bool OlrCanUseOle();
        public abstract bool OlrGetFolders(string filename, ref List<ORWrapper.PstFolder> folders);
        public abstract bool OlrSetFolders(List<int> folderIds);
        public abstract int OlrSetOptions(int maxEntriesForTc, int maxMessagesPerFolder);
        public abstract string GetProtectionLogPath();
     }
 }
