/*
 * Runs data recovery from the command line: it turns the arguments into source files, an output
 * location and CmdArgs flags, checks the license, hands each file to the recovery library through
 * Wrapper, and prints progress plus optional reports and hashes. CheckCmdParams runs PrepareParams
 * and then ProcessParams; StartRecover then calls TryToRecover, which loops TryToRecoverFile over
 * FilePaths. For each file, the report is rebuilt in _reportTxt and _wbReport, and library
 * callbacks append progress to their last section and cell. With /singlereport, every file's parts
 * also build up in shared fields that CreateSingleReport writes once at the end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using LordaRio.ServiceClasses;
using LordaRio.UI.Common;
using ZetaLongPaths;
using ZetaLongPaths.Native;
using Microsoft.API;
using belrara.src.UGNET;
using ORDllWrapper;
using LordaRio.Protection;
using LordaRio.Resources;

namespace LordaRio.UI
{
    internal class ConsoleRecoverer : ORRecoverer
    {
        #region [ Attributes ]

        /// <summary>
        /// Report labels start as English text and are replaced from resources by InitStrings.
        /// Several of them also serve as section ids in _reportTxt, so the plain, XML and HTML
        /// writers find a section by comparing its ReportId with these same fields. Changing one
        /// label's value therefore changes which section is matched.
        /// </summary>
        private string _reportTableFileSectionName = "File";
        private string _reportTableLocationOfLogFiles = "Location of Log Files";
        private string _reportTableResultLocationSectionName = "Location of Recovery Results";
        private string _reportTableAnalysisSectionName = "Data Analysis Results";
        private string _reportTableAssociatedFileSectionName = "Associated Files";
        private string _reportTableFileRecoveryTime = "File recovery time";
        private string _reportTableRecoveryFinished = "Recovery finished";
        private string _launchExecText = "Launch Database Creation Utility";
        private string _reportTableRecoverabilitySectionName = "Recoverability Assessment";
        private string _ratingNotSupported = "Rating not supported or could not be detected";
        private string _ratingGood = "Good (3 out of 3). The data parameters show it is a good candidate for successful recovery.";
        private string _ratingAverage = "Average (2 out of 3). The data parameters show there are chances of successful recovery, data integrity is partly lost.";
        private string _ratingLow = "Low (1 out of 3). The data parameters show there is low possibility successful recovery, data is severely corrupted.";
        /// <summary>
        /// Stays empty until InitStrings copies ProductManager.OrderUrl into it. WriteEndFileInfo
        /// puts it in the purchase link shown for demo licenses.
        /// </summary>
        private string _orderUrl = "";
        private string _purchaseProduct = "Purchase full Version of";
        private string _reportTableRecoverySectionName = "Recovery in Progress";
        private string _reportFooterSeparatorStyle = "width=100% color=#E0E0E0";
        private string _reportPageClassStyle = "margin: 18px;";
        /// <summary>
        /// The {0} placeholder is filled with the upper-cased company name in InitStrings. The
        /// formatted text is also the ReportId of the footer section, which CreatePlainReport uses
        /// to find where hashes and case info go and where to cut the single report.
        /// </summary>
        private string _recoveryFooterRemark = "LIABILITY DISCLAIMER: STATEMENTS IN THIS REPORT REFLECT THE ASSESSMENT OF PRESENTED DATA BY AUTOMATED TOOLS USING STATISTICAL METHODS. ACTUAL RECOVERABILITY, AMOUNT OF RECOVERED DATA AND ITS USABILITY FOR A PARTICULAR PURPOSE ARE NOT GUARANTEED. {0} DOES NOT WARRANT OR ASSUME ANY LEGAL LIABILITY OR RESPONSIBILITY FOR THE ACCURACY, COMPLETENESS, OR USEFULNESS OF THIS REPORT AND/OR PRODUCTS REFERRED HEREIN.";
        private string _reportFooterEndReport = "End of Report";
        private string _recoveryHashes = "Recovery Hashes:";
        private string _statisticInformationStr = "Statistic information:";
        private string _numberOfRecoverableFiles = "Number of files to recover: ";
        private string _averageNumberOfRecoveredFiles = "Average number of recovered files: ";
        private string _totalNumberOfRecoveredFiles = "Total number of recovered files: ";
        private string _numberOfSuccessfulRecoveryResults = "Number of successful recovery results: ";
        private string _numberOfErrorsDuringRecovery = "Number of errors during recovery: ";
        private string _numberOfNdrResults = "Number of NDR results: ";
        private string _averageRecoveryTime = "Average recovery time: ";
        private string _totalRecoveryTimeStr = "Total recovery time: ";
        private string _averageInputDataSize = "Average input data size: ";
        private string _totalInputDataSize = "Total input data size: ";
        private string _averageOutputDataSize = "Average output data size: ";
        private string _totalOutputDataSize = "Total output data size: ";

        /// <summary>
        /// Report kinds named in /report. An empty list means plain text only, because
        /// CreateReports and CreateSingleReport treat Count == 0 like "plain".
        /// </summary>
        private readonly List<string> _reportTypes = new List<string>();
        /// <summary>
        /// Hash kinds named in /hash. An empty list means MD5 only, because every hash writer
        /// treats Count == 0 like "md5".
        /// </summary>
        private readonly List<string> _hashTypes = new List<string>();

        /// <summary>
        /// Number of seconds given with /forcetimeout. It is set only when positive, and 0 makes
        /// RunRecover call the library directly on the current thread.
        /// </summary>
        private int _forceTimeout;
        private bool _isSingleReport;
        /// <summary>
        /// Path of a text file from /caseinfo. It is set only if the file existed while the
        /// arguments were parsed, and its content is copied into the plain, XML and HTML reports.
        /// </summary>
        private string _caseInfo = "";
        /// <summary>
        /// Folder for the combined report files. ProcessSingleReportParam always leaves it ending
        /// in a backslash, so file names are appended without a separator.
        /// </summary>
        private string _singleReportPath = "";

        /// <summary>
        /// Combined plain text of all files so far. CreatePlainReport appends each file's part, and
        /// CreateSingleReport adds the statistics and the footer.
        /// </summary>
        private string _singleReportPlainText = "";
        /// <summary>
        /// Combined XML of all files so far. The first file adds the XML declaration and an opening
        /// &lt;recoveries&gt;, and CreateSingleReport closes that element.
        /// </summary>
        private string _singleReportXmlText = "";

        /// <summary>
        /// Hashes for the file being processed. CalculateHashes clears and refills _resultHash and
        /// _logHash for each file, and the report writers read them afterwards.
        /// </summary>
        private readonly List<Hash> _resultHash = new List<Hash>();
        private readonly List<Hash> _logHash = new List<Hash>();
        private Hash _sourceHash;

        private struct Statistic
        {
            public TimeSpan RecoveryTime;
            public long InFileSize;
            public long OutFileSize;
            public int OutFileCount;
        }

        public struct Hash
        {
            public string File;
            public string HashMd5;
            public string HashSha1;
            public string HashCrc32;
        }

        /// <summary>
        /// A report section: ReportId is the heading line, or empty for the header block, and
        /// ReportText holds its lines. A "\n" entry marks a line that CreatePlainReport prints as
        /// empty. Because this is a struct, each List.Add stores a copy that still shares the
        /// ReportText list.
        /// </summary>
        public struct ReportStruct
        {
            public string ReportId;
            public List<string> ReportText;
        }

        /// <summary>
        /// Sections of the current file's report, in print order. WriteReportHeader clears it for
        /// each file, and WriteConsoleLog and WriteEndFileInfo always write into its last element.
        /// </summary>
        private readonly List<ReportStruct> _reportTxt = new List<ReportStruct>();
        private List<Statistic> _statisticInformation = new List<Statistic>();

        /// <summary>
        /// Result counters for the single report. UpdateReportStatisticsResults raises them and
        /// ClearReportStatistics sets them back to zero between inline list commands.
        /// </summary>
        private int _successfullyResults;
        private int _ndrResults;
        private int _errorResults;
        private int _totalRecoveredFiles;

        /// <summary>
        /// Totals that CalculateStatistic adds up from _statisticInformation just before the single
        /// report is written.
        /// </summary>
        private TimeSpan _totalRecoveryTime;
        private long _totalInFileSize;
        private long _totalOutFileSize;

        /// <summary>
        /// Duration and end time of the current file's library run, set in TryToRecoverFile right
        /// after RunRecover returns.
        /// </summary>
        private TimeSpan _timeElapsed;
        private DateTime _recoveryFinished;

        /// <summary>
        /// Offset text such as "(UTC+03:00)" or "(UTC)", built by CalculateUtcOffset and printed
        /// after report times.
        /// </summary>
        private string _utcOffset = "";

        /// <summary>
        /// Set by /encoding=ansi and passed to every Wrapper.RunRecover call.
        /// </summary>
        private bool _isAnsiOutEncoding;

        /// <summary>
        /// HTML documents for the per-file report and the single report. They are created only when
        /// CommonUtils.CheckServerCoreOs returns false, and every HTML step checks that same call
        /// first.
        /// </summary>
        private WebBrowser _wbReport;
        private WebBrowser _wbSingleReport;
        /// <summary>
        /// Right-hand table cell that receives later text. AppendTableSection sets it to the cell
        /// it creates, and AppendFileSection and the footer writers clear it, so callbacks never
        /// write into an earlier file's table.
        /// </summary>
        private HtmlElement _secondColElement;
        private HtmlElement _secondColElementSingleRep;

        /// <summary>
        /// Text the library sends to close a pass. When it arrives, WriteConsoleLog adds it to the
        /// end of the current line instead of starting a new one.
        /// </summary>
        private string _reportTableRecoveryPassEnd = "done";
        private string _outputPathTooLongText = "Length of the output path for file is more than 260 symbols total. Recovery is impossible until the file is renamed/moved so that the output path length is less than 260 symbols.";
        private string _commonDirNotSupportedWarning = "WARNING: {0} doesn't support recovery into common directory. Each file will be recovered into separate directory.";
        #endregion

        /// <summary>
        /// Store arguments from commandline
        /// </summary>
        protected string[] Arguments;
        /// <summary>
        /// Part of the source argument after the last separator, such as "*.db". It is empty for a
        /// folder or a single file.
        /// </summary>
        private string _fileMask;
        
        /// <summary>
        /// Output path
        /// </summary>
        protected string OutputPath;

        /// <summary>
        /// File source root
        /// </summary>
        public string FileRoot;

        /// <summary>
        /// Reset to false for each file. WriteConsoleLog uses it to print one empty line before the
        /// first resource-based message of that file.
        /// </summary>
        private bool _needInsertLine;

        /// <summary>
        /// Command line flags
        /// </summary>
        protected CmdArgs CmdFlags;

        private string _pass;
        /// <summary>
        /// Full path of the log file built from /log, in the form folder plus product handle plus
        /// "_log.log".
        /// </summary>
        private string _logPath;
        /// <summary>
        /// Output extension taken from a single-file destination once ProcessSfParam finds it in
        /// the product's list.
        /// </summary>
        private string _outputFormat;
        private string _tempPath;

        /// <summary>
        /// Result of license checking
        /// </summary>
        public bool KeyError;
        /// <summary>
        /// Recoverer type
        /// </summary>
        public bool PelnerixRecoverer;

        /// <summary>
        /// Set when ProcessSfParam had to replace or add the output extension. WriteStartMessages
        /// then prints a notice.
        /// </summary>
        private bool _notSupportedExtensionSet;
        //LicenseVersion of application checked by license manager
        private LicenseVersion _license;
        /// <summary>
        /// License given to the wrapper for this run. TryToRecover copies License into it, and
        /// CheckReloadWrapper and ReloadWrapper use it.
        /// </summary>
        private LicenseVersion _recoverLicense;

        ///<summary>
        ///Command type
        ///</summary>
        protected CommandType SourceType;
        
        ///<summary>
        ///Command type
        ///</summary> 
        protected CommandType DestinationType;

        /// <summary>
        /// List file type
        /// </summary>
        protected byte ListType;

        ///<summary>
        ///Need refresh output path
        ///</summary>
        protected bool NeedRefreshOutputPath;

        /// <summary>
        /// Outcome flags for the whole run. They are set by UpdateReportStatisticsResults and by
        /// the error paths, and TryToRecover turns them into the exit code.
        /// </summary>
        private bool _noErrorResultIs;
        private bool _errorResultIs;
        private bool _ndrResultIs;

        /// <summary>
        /// Result written by the worker thread in RunRecover and read after the join.
        /// </summary>
        private int _recoveredThreadResult;

        private const string ReportPlain = "plain";
        private const string ReportXml = "xml";
        private const string ReportHtml = "html";

        private const string HashMd5 = "md5";
        private const string HashSha1 = "sha1";
        private const string HashCrc32 = "crc32";

        /// <summary>
        /// Format of the combined report file name. {0} gets the start time, and CreateSingleReport
        /// adds the extension.
        /// </summary>
        private const string SingleReportFileName = "recovery-report-{0}";

        /// <summary>
        /// Main window handle of the parent process, saved by InitConsole. When it is set,
        /// TryToRecover posts a key message to it instead of waiting for a key press.
        /// </summary>
        public static IntPtr ConsoleHandle = IntPtr.Zero;
        public static bool ConsoleInited = false;

        /// <summary>
        /// Switch names. ProcessParams compares them with lower-cased arguments, usually with
        /// StartsWith, so "/report=xml" matches ReportParam.
        /// </summary>
        public static readonly string ListParam = "/list";
        public static readonly string SParam = "/s";
        public static readonly string SflatParam ="/sflat";
        private const string CommonDirParam = "/c";
        public static readonly string LogParam = "/log";
        private const string FiParam = "/fi";
        private const string TdParam = "/temp";
        private const string DemoParam = "/demo";
        private const string PwdParam = "/pwd";
        private const string FnParam = "/fn";
        private const string DnParam = "/dn";
        public static readonly string PreParam = "/pre";
        public static readonly string PostParam = "/post";

        public static readonly string ReportParam = "/report";
        public static readonly string HashParam = "/hash";
        private const string ReplaceParam = "/replace";

        public static readonly string DataFormatParam = "/df";
        public static readonly string CaseInfo = "/caseinfo";
        public static readonly string ForceTimeout = "/forcetimeout";
        public static readonly string SingleReport = "/singlereport";
        public static readonly string ReadOnly = "/readonly";
        public static readonly string OutEncoding = "/encoding";

        protected bool SingleFile;
        /// <summary>
        /// Built by GetFilesFromFile: a resource heading followed by one "\n\t"-prefixed line for
        /// each listed path that does not exist.
        /// </summary>
        private string _fileNotFoundWarningMessage = "";

        private string _doneString = "done";
        private string _welcomeText = "Welcome to ";
        private string _recoveringText = "Recovering ";
        private string _recoveredToText = "Recovered To ";
        public string PressAnyKeyText = "Press any key to quit...";
        private string _sourceDirText = "Source directory: ";
        private string _destinationText = "Destination: ";

        
        /// <summary>
        /// Paths to files which need to recover
        /// </summary>
        protected List<string> FilePaths = new List<string>();

        /// <summary>
        /// Full argument lines from an inline /list. StartRecover puts each one into Arguments[0]
        /// and parses it again.
        /// </summary>
        private readonly List<string> _commandList = new List<string>();
        private readonly List<FileToRecover> _filesToRecover = new List<FileToRecover>();
        /// <summary>
        /// Parameters passed to Wrapper.CheckCommandLineParams. TryToRecoverFile builds a bit mask
        /// with one bit per entry, so the count matters.
        /// </summary>
        protected List<ParamInfo> ParamInfosList = new List<ParamInfo>();

        /// <summary>
        /// Input format from /fi, passed to DetectFileRecoveryProduct.
        /// </summary>
        private string _inputFormat = "";
        /// <summary>
        /// Program and argument pieces for the commands run before and after each file.
        /// ParsePrePostParams fills them, and an empty path means no command runs.
        /// </summary>
        private string _prePath = "";
        private string _postPath = "";
        private List<string> _preTypes = new List<string>();
        private List<string> _postTypes = new List<string>();
        public static readonly string PrePostSourceFile = "sourcefile";
        public static readonly string PrePostOutputPath = "outputpath";
        public static readonly string PrePostLogPath = "logpath";
        public static readonly string PrePostTempPath = "temppath";

        /// <summary>
        /// Window handle saved when a cmd window is hidden, so HideProcessWindow can restore the
        /// same window later.
        /// </summary>
        private IntPtr _parentWindowHandle;

        /// <summary>
        /// Any of these as the only argument makes PrepareParams return Error_Help.
        /// </summary>
        protected string[] HelpParams = new[] { "?", "help", "/?", "/help", "-?", "-help", "h", "-h", "/h" };
        protected string ErrorParameter = "";

        #region [ external functions ]
        /// <summary>
        /// Console control event codes passed to the handler registered by InitConsole.
        /// </summary>
        public enum CtrlTypes
        {
            CTRL_C_EVENT = 0,
            CTRL_BREAK_EVENT = 1,
            CTRL_CLOSE_EVENT = 2,
            CTRL_LOGOFF_EVENT = 5,
            CTRL_SHUTDOWN_EVENT = 6
        }

        // Declare the SetConsoleCtrlHandler function  
        // as external and receiving a delegate.  

        public delegate bool HandlerRoutine(CtrlTypes ctrlType);

        /// <summary>
        /// Kept in a static field so the delegate passed to native code stays referenced and is not
        /// garbage collected while the handler is registered.
        /// </summary>
        public static HandlerRoutine handlerRoutine;

        [DllImport("Kernel32")]
        public static extern bool SetConsoleCtrlHandler(HandlerRoutine handler, bool add);
        #endregion


        private void InitStrings()
        {
            // Called at the start of every WriteStartFileInfo, so labels are reloaded from
            // resources for each file before any section is compared by its id.
            _reportTableFileSectionName = ProductManager.ReadResource("App/Strings/CommandLine/Report/TableFileSectionName");
            _reportTableLocationOfLogFiles = ProductManager.ReadResource("App/Strings/CommandLine/Report/TableLocationOfLogFiles");
            _reportTableResultLocationSectionName = ProductManager.ReadResource("App/Strings/CommandLine/Report/TableResultLocationSectionName");
            _reportTableAnalysisSectionName = ProductManager.ReadResource("App/Strings/CommandLine/Report/TableAnalysisSectionName");
            _reportTableAssociatedFileSectionName = ProductManager.ReadResource("App/Strings/CommandLine/Report/TableAssociatedFileSectionName");
            _reportTableFileRecoveryTime = ProductManager.ReadResource("App/Strings/CommandLine/Report/TableFileRecoveryTime");
            _reportTableRecoveryFinished = ProductManager.ReadResource("App/Strings/CommandLine/Report/TableRecoveryFinished");
            _launchExecText = ProductManager.ReadResource("App/Strings/CommandLine/Report/TableLaunchExec");
            _reportTableRecoverabilitySectionName = ProductManager.ReadResource("App/Strings/CommandLine/Report/TableRecoverabilitySectionName");
            _ratingGood = ProductManager.ReadResource("App/Strings/CommandLine/Report/RatingGood");
            _ratingAverage = ProductManager.ReadResource("App/Strings/CommandLine/Report/RatingAverage");
            _ratingLow = ProductManager.ReadResource("App/Strings/CommandLine/Report/RatingLow");
            _orderUrl = ProductManager.OrderUrl;
            _purchaseProduct = ProductManager.ReadResource("App/Strings/CommandLine/Report/PurchaseProduct");
            _reportTableRecoverySectionName = ProductManager.ReadResource("App/Strings/CommandLine/Report/TableRecoverySectionName");
            _reportFooterSeparatorStyle = ProductManager.ReadResource("App/Strings/CommandLine/Report/FooterSeparatorStyle");
            _reportPageClassStyle = ProductManager.ReadResource("App/Strings/CommandLine/Report/PageClassStyle");
            _recoveryFooterRemark = ProductManager.ReadResource("App/Strings/CommandLine/Report/RecoveryFooterRemark");
            // The footer is formatted only when the resource contains {0}. A resource text without
            // the placeholder is used unchanged.
            if (_recoveryFooterRemark.Contains("{0}"))
            {
                _recoveryFooterRemark = string.Format(_recoveryFooterRemark, Resources.Common.CompanyName.ToUpper());
            }
            _reportFooterEndReport = ProductManager.ReadResource("App/Strings/CommandLine/Report/FooterEndReport");
            _ratingNotSupported = ProductManager.ReadResource("App/Strings/CommandLine/Report/RatingNotSupported");
            _recoveryHashes = ProductManager.ReadResource("App/Strings/CommandLine/Report/RecoveryHashes");
            _statisticInformationStr = ProductManager.ReadResource("App/Strings/CommandLine/ReportStatistic/StatisticInformation");
            _numberOfRecoverableFiles = ProductManager.ReadResource("App/Strings/CommandLine/ReportStatistic/NumberOfRecoverableFiles");
            _averageNumberOfRecoveredFiles = ProductManager.ReadResource("App/Strings/CommandLine/ReportStatistic/AverageNumberOfRecoveredFiles");
            _totalNumberOfRecoveredFiles = ProductManager.ReadResource("App/App/Strings/CommandLine/ReportStatistic/TotalNumberOfRecoveredFiles");
            _numberOfSuccessfulRecoveryResults = ProductManager.ReadResource("App/Strings/CommandLine/ReportStatistic/NumberOfSuccessfulRecoveryResults");
            _numberOfErrorsDuringRecovery = ProductManager.ReadResource("App/Strings/CommandLine/ReportStatistic/NumberOfErrorsDuringRecovery");
            _numberOfNdrResults = ProductManager.ReadResource("App/Strings/CommandLine/ReportStatistic/NumberOfNdrResults");
            _averageRecoveryTime = ProductManager.ReadResource("App/Strings/CommandLine/ReportStatistic/AverageRecoveryTime");
            _totalRecoveryTimeStr = ProductManager.ReadResource("App/Strings/CommandLine/ReportStatistic/TotalRecoveryTime");
            _averageInputDataSize = ProductManager.ReadResource("App/Strings/CommandLine/ReportStatistic/AverageInputDataSize");
            _totalInputDataSize = ProductManager.ReadResource("App/Strings/CommandLine/ReportStatistic/TotalInputDataSize");
            _averageOutputDataSize = ProductManager.ReadResource("App/Strings/CommandLine/ReportStatistic/AverageOutputDataSize");
            _totalOutputDataSize = ProductManager.ReadResource("App/Strings/CommandLine/ReportStatistic/TotalOutputDataSize");
        }

        /// <summary>
        /// Creates the reports of the recovered file
        /// </summary>
        private void CreateReports(bool isReport, bool isHash, string file, string sRecRes)
        {
            // When there is neither /report nor /singlereport nothing is produced. With only
            // /singlereport the plain builder still runs, because it feeds _singleReportPlainText
            // even though it writes no per-file file.
            if (!isReport && !_isSingleReport)
            {
                return;
            }

            // For a single-file destination OutputReportPath can name the recovered file itself,
            // so reports are placed in that file's folder instead.
            if (ZlpIOHelper.FileExists(OutputReportPath))
            {
                OutputReportPath = ZlpPathHelper.GetDirectoryName(OutputReportPath);
            }

            // Plain text runs when "plain" was asked for or no type was named. CreatePlainReport
            // writes its file only when isReport is true.
            if (_reportTypes.Contains(ReportPlain) || _reportTypes.Count == 0)
            {
                CreatePlainReport(file, isReport, isHash);
            }

            // The HTML file is saved from _wbReport only for /report. The single HTML report is
            // built separately and saved by CreateSingleReport.
            if (_reportTypes.Contains(ReportHtml) && isReport)
            {
                try
                {
                    WriteReportToDisk(ZlpPathHelper.GetFileName(file));
                }
                catch (Exception ex)
                {
                    Log(LogType.FileAndConsole, "Creating html report error. " + ex.StackTrace + "  " + ex.Message);
                }
            }

            // XML is created only with /report. CreateXmlReport is also the only place that feeds
            // _singleReportXmlText, so the combined XML needs /report=xml as well.
            if (_reportTypes.Contains(ReportXml) && isReport)
            {
                CreateXmlReport(file, isHash, sRecRes);
            }
        }

        /// <summary>
        /// Builds the plain text lines of one hash
        /// </summary>
        private string GetPlainHashText(Hash hash)
        {
            // Builds one line per chosen algorithm, for example "\"a.db\" MD5: 0A1B..." followed
            // by a newline. MD5 is included when asked for or when no algorithm was named.
            string text = "";
            if (_hashTypes.Contains(HashMd5) || _hashTypes.Count == 0)
            {
                text = text + @"""" + ZlpPathHelper.GetFileName(hash.File) + @""" MD5: " + hash.HashMd5 + Environment.NewLine;
            }
            if (_hashTypes.Contains(HashSha1))
            {
                text = text + @"""" + ZlpPathHelper.GetFileName(hash.File) + @""" SHA1: " + hash.HashSha1 + Environment.NewLine;
            }
            if (_hashTypes.Contains(HashCrc32))
            {
                text = text + @"""" + ZlpPathHelper.GetFileName(hash.File) + @""" CRC32: " + hash.HashCrc32 + Environment.NewLine;
            }
            return text;
        }

        /// <summary>
        /// Creates the plain text report
        /// </summary>
        private void CreatePlainReport(string file, bool isReport, bool isHash)
        {
            try
            {
                // An empty source path produces nothing, not even a part of the single report.
                if (string.IsNullOrEmpty(file))
                {
                    return;
                }

                // The report sits next to the output. For example, "C:\out" and "x.db" give
                // "C:\out\x.db_report.txt", and a trailing separator is not doubled.
                string reportPath = OutputReportPath.EndsWith(Path.DirectorySeparatorChar.ToString())
                                        ? OutputReportPath + ZlpPathHelper.GetFileName(file) + "_report.txt"
                                        : OutputReportPath + Path.DirectorySeparatorChar + ZlpPathHelper.GetFileName(file) + "_report.txt";

                var report = new StringBuilder();
                // Sections are printed in the order they were added. The hash list and case info
                // are put just before the footer section, so they come after the results and
                // before the disclaimer.
                foreach (ReportStruct section in _reportTxt)
                {
                    if (section.ReportId == _recoveryFooterRemark)
                    {
                        if (isHash)
                        {
                            report.Append(_recoveryHashes + Environment.NewLine);
                            report.Append(GetPlainHashText(_sourceHash));
                            foreach (Hash hash in _resultHash)
                            {
                                report.Append(GetPlainHashText(hash));
                            }
                            foreach (Hash logHash in _logHash)
                            {
                                report.Append(GetPlainHashText(logHash));
                            }
                            report.Append(Environment.NewLine);
                        }

                        if (_caseInfo != "" && ZlpIOHelper.FileExists(_caseInfo))
                        {
                            string caseInfo = ZlpIOHelper.ReadAllText(_caseInfo);
                            caseInfo = caseInfo.Replace("\n", Environment.NewLine) + Environment.NewLine + Environment.NewLine;
                            report.Append(caseInfo);
                        }
                    }

                    // The header section has an empty id, so only its lines are printed. Every
                    // other section prints its heading first.
                    if (section.ReportId != "")
                    {
                        report.Append(section.ReportId + Environment.NewLine);
                    }

                    foreach (string line in section.ReportText)
                    {
                        // "\n" entries print as empty lines. Every entry, including those, ends
                        // with a newline, and each section ends with one more newline.
                        if (line != "\n")
                        {
                            report.Append(line);
                        }
                        report.Append(Environment.NewLine);
                    }
                    report.Append(Environment.NewLine);
                }

                string reportText = report.ToString();

                // The first file adds everything up to the footer. Later files add only from the
                // "File" heading onward, which drops the repeated header. Cutting at the footer
                // also removes the one character just before it, so each file's part ends before
                // the disclaimer.
                if (_isSingleReport)
                {
                    if (_singleReportPlainText != "")
                    {
                        string part = reportText.IndexOf(_reportTableFileSectionName) != -1
                                          ? reportText.Substring(reportText.IndexOf(_reportTableFileSectionName))
                                          : reportText;
                        if (part.IndexOf(_recoveryFooterRemark) != -1)
                        {
                            part = part.Substring(0, part.IndexOf(_recoveryFooterRemark) - 1);
                        }
                        _singleReportPlainText = _singleReportPlainText + part + Environment.NewLine + Environment.NewLine;
                    }
                    else if (reportText.IndexOf(_recoveryFooterRemark) != -1)
                    {
                        _singleReportPlainText = _singleReportPlainText + reportText.Substring(0, reportText.IndexOf(_recoveryFooterRemark) - 1) + Environment.NewLine + Environment.NewLine;
                    }
                    else
                    {
                        _singleReportPlainText = _singleReportPlainText + reportText + Environment.NewLine + Environment.NewLine;
                    }
                }

                // The text is always built for the single report, but the per-file file is written
                // only with /report. A write failure is logged and does not stop the recovery.
                if (isReport)
                {
                    try
                    {
                        using (StreamWriter writer = ZlpIOHelper.GetStreamWriter(reportPath))
                        {
                            writer.Write(reportText);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log(LogType.FileAndConsole, "Creating plain report error. " + ex.StackTrace + "  " + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                Log(LogType.FileAndConsole, "CreatePlainReport error. " + ex.StackTrace + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Creates the xml report
        /// </summary>
        private void CreateXmlReport(string file, bool isHash, string sRecRes)
        {
            // Declared outside the try block so the single-report step below can read the file
            // back even after the writer has finished.
            string reportPath = "";
            try
            {
                reportPath = OutputReportPath.EndsWith(Path.DirectorySeparatorChar.ToString())
                                 ? OutputReportPath + ZlpPathHelper.GetFileName(file) + "_report.xml"
                                 : OutputReportPath + Path.DirectorySeparatorChar + ZlpPathHelper.GetFileName(file) + "_report.xml";

                // The file is opened through a ZlpIOHelper handle with CreateAlways, so an older
                // report of the same name is overwritten and long paths work. Other readers are
                // allowed.
                Stream stream = new FileStream(
                    ZlpIOHelper.CreateFileHandle(reportPath, CreationDisposition.CreateAlways,
                                                 ZetaLongPaths.Native.FileAccess.GenericWrite,
                                                 ZetaLongPaths.Native.FileShare.Read),
                    System.IO.FileAccess.ReadWrite);

                // Writes indented UTF-8. The root <report> element holds the sections, the
                // optional hashes and the optional case info.
                var textWriter = new XmlTextWriter(stream, Encoding.UTF8) { Formatting = Formatting.Indented };
                textWriter.WriteStartDocument();
                textWriter.WriteStartElement("report");

                ConstructXmlReport(textWriter, sRecRes);

                if (isHash)
                {
                    ConstructHashXmlReport(textWriter);
                }

                // WriteRaw copies the case file text as it is, so any markup in that file becomes
                // part of the XML.
                if (_caseInfo != "" && ZlpIOHelper.FileExists(_caseInfo))
                {
                    string caseInfo = ZlpIOHelper.ReadAllText(_caseInfo);
                    caseInfo = caseInfo.Replace("\n", Environment.NewLine);
                    textWriter.WriteStartElement("encaseinfo");
                    textWriter.WriteRaw(caseInfo);
                    textWriter.WriteEndElement();
                }

                textWriter.WriteEndElement();
                textWriter.WriteEndDocument();
                textWriter.Close();
                stream.Close();
            }
            catch (Exception ex)
            {
                Log(LogType.FileAndConsole, "Creating xml report error. " + ex.StackTrace + "  " + ex.Message);
            }

            // After the XML report is written, the single report copies its text back in.
            if (!_isSingleReport)
            {
                return;
            }

            try
            {
                // The first file keeps line one, the XML declaration, and opens <recoveries>.
                // Later files skip that line. Every other line is indented by two spaces, so each
                // file's <report> element sits inside <recoveries>.
                using (StreamReader reader = ZlpIOHelper.GetStreamReader(reportPath))
                {
                    if (_singleReportXmlText == "")
                    {
                        _singleReportXmlText = _singleReportXmlText + reader.ReadLine() + Environment.NewLine;
                        _singleReportXmlText = _singleReportXmlText + "<recoveries>" + Environment.NewLine;
                    }
                    else
                    {
                        reader.ReadLine();
                    }

                    while (reader.Peek() >= 0)
                    {
                        _singleReportXmlText = _singleReportXmlText + "  " + reader.ReadLine() + Environment.NewLine;
                    }
                }
            }
            catch (Exception ex)
            {
                Log(LogType.FileAndConsole, "Creating single xml report error. " + ex.StackTrace + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Writes the report sections to xml
        /// </summary>
        private void ConstructXmlReport(XmlTextWriter textWritter, string sRecRes)
        {
            // Each known section id maps to one XML element. Sections with other ids, such as the
            // header, Type or the footer, are skipped. The File section needs at least three
            // lines, in the order WriteStartFileInfo adds them: path, modification time and size.
            foreach (ReportStruct section in _reportTxt)
            {
                if (section.ReportId == _reportTableFileSectionName)
                {
                    textWritter.WriteStartElement("file");
                    textWritter.WriteStartElement("source");
                    // Only the source path is written with WriteString, which escapes it. The
                    // other values use WriteRaw and are copied as they are.
                    textWritter.WriteString(section.ReportText[0]);
                    textWritter.WriteEndElement();
                    textWritter.WriteStartElement("sourcemodified");
                    textWritter.WriteRaw(section.ReportText[1]);
                    textWritter.WriteEndElement();
                    textWritter.WriteStartElement("sourcesize");
                    textWritter.WriteRaw(section.ReportText[2]);
                    textWritter.WriteEndElement();
                    textWritter.WriteEndElement();
                }

                if (section.ReportId == _reportTableRecoverySectionName)
                {
                    // Lines that start with the localized pass word become elements named that
                    // word plus a running number, such as "Pass1". The value is the text after the
                    // first colon and one following character, so "Pass 1: scan done" gives "scan
                    // done".
                    string passText = ProductManager.ReadResource("App/Strings/CommandLine/Report/Pass");
                    textWritter.WriteStartElement("progress");
                    int passNumber = 1;
                    foreach (string line in section.ReportText)
                    {
                        if (line.StartsWith(passText))
                        {
                            textWritter.WriteStartElement(passText + passNumber.ToString(CultureInfo.InvariantCulture));
                            passNumber++;
                            textWritter.WriteRaw(line.Substring(line.IndexOf(":") + 2));
                            textWritter.WriteEndElement();
                        }
                    }
                    // <res> holds the overall result text from TryToRecoverFile, after HTML tags
                    // were removed there.
                    textWritter.WriteStartElement("res");
                    textWritter.WriteRaw(sRecRes);
                    textWritter.WriteEndElement();
                    textWritter.WriteEndElement();
                }

                if (section.ReportId == _reportTableFileRecoveryTime)
                {
                    textWritter.WriteStartElement("recoverytime");
                    textWritter.WriteRaw(section.ReportText[0]);
                    textWritter.WriteEndElement();
                }

                if (section.ReportId == _reportTableRecoveryFinished)
                {
                    textWritter.WriteStartElement("recoveryfinished");
                    textWritter.WriteRaw(section.ReportText[0]);
                    textWritter.WriteEndElement();
                }

                // Lines with a colon split at the first colon into name and value, with leading
                // spaces trimmed from the value. Lines without a colon split by character class:
                // "Records 120" gives name "Records" and value "120", with spaces dropped.
                if (section.ReportId == _reportTableAnalysisSectionName)
                {
                    textWritter.WriteStartElement("results");
                    foreach (string line in section.ReportText)
                    {
                        string name = "";
                        string value = "";
                        int colonPos = line.IndexOf(":");
                        if (colonPos != -1)
                        {
                            name = line.Substring(0, colonPos);
                            if (line.Length > colonPos + 1)
                            {
                                value = line.Substring(colonPos + 1);
                            }
                            value = value.TrimStart(new[] { ' ' });
                        }
                        else
                        {
                            foreach (char ch in line)
                            {
                                if (ch >= '0' && ch <= '9')
                                {
                                    value += ch;
                                }
                                else if (ch != ' ' && ch != ':')
                                {
                                    name += ch;
                                }
                            }
                        }

                        textWritter.WriteStartElement("param");
                        textWritter.WriteAttributeString("name", name);
                        textWritter.WriteRaw(value);
                        textWritter.WriteEndElement();
                    }
                    textWritter.WriteEndElement();
                }

                if (section.ReportId == _reportTableResultLocationSectionName)
                {
                    textWritter.WriteStartElement("location");
                    textWritter.WriteRaw(section.ReportText[0]);
                    textWritter.WriteEndElement();
                }

                if (section.ReportId == _reportTableRecoverabilitySectionName)
                {
                    textWritter.WriteStartElement("assessment");
                    textWritter.WriteRaw(section.ReportText[0]);
                    textWritter.WriteEndElement();
                }

                if (section.ReportId == _reportTableLocationOfLogFiles)
                {
                    textWritter.WriteStartElement("loglocation");
                    textWritter.WriteRaw(section.ReportText[0]);
                    textWritter.WriteEndElement();
                }
            }
        }

        /// <summary>
        /// Writes one hashed file to xml
        /// </summary>
        private void WriteHashXmlElement(XmlTextWriter textWritter, string elementName, Hash hash)
        {
            // One element per hashed file, holding one <alg> child for each chosen algorithm. The
            // same MD5-by-default rule as in the plain text applies.
            textWritter.WriteStartElement(elementName);
            textWritter.WriteAttributeString("name", ZlpPathHelper.GetFileName(hash.File));
            if (_hashTypes.Contains(HashMd5) || _hashTypes.Count == 0)
            {
                textWritter.WriteStartElement("alg");
                textWritter.WriteAttributeString("name", "MD5");
                textWritter.WriteRaw(hash.HashMd5);
                textWritter.WriteEndElement();
            }
            if (_hashTypes.Contains(HashSha1))
            {
                textWritter.WriteStartElement("alg");
                textWritter.WriteAttributeString("name", "SHA1");
                textWritter.WriteRaw(hash.HashSha1);
                textWritter.WriteEndElement();
            }
            if (_hashTypes.Contains(HashCrc32))
            {
                textWritter.WriteStartElement("alg");
                textWritter.WriteAttributeString("name", "CRC32");
                textWritter.WriteRaw(hash.HashCrc32);
                textWritter.WriteEndElement();
            }
            textWritter.WriteEndElement();
        }

        /// <summary>
        /// Writes the hashes to xml
        /// </summary>
        private void ConstructHashXmlReport(XmlTextWriter textWritter)
        {
            try
            {
                // The order is the source file, then every result file, then the log files, the
                // same order as in the plain and HTML hash lists.
                textWritter.WriteStartElement("hashes");

                WriteHashXmlElement(textWritter, "sourcefile", _sourceHash);

                foreach (Hash hash in _resultHash)
                {
                    WriteHashXmlElement(textWritter, "resultfile", hash);
                }

                foreach (Hash logHash in _logHash)
                {
                    WriteHashXmlElement(textWritter, "logfile", logHash);
                }

                textWritter.WriteEndElement();
            }
            catch (Exception ex)
            {
                Log(LogType.FileAndConsole, "ConstructHashXmlReport error. " + ex.StackTrace + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Writes a file of the single report
        /// </summary>
        private void WriteSingleReportFile(string path, string text)
        {
            // An existing file is never overwritten. ChangedFileName picks the next free name,
            // such as "r (2).txt".
            if (ZlpIOHelper.FileExists(path))
            {
                path = ChangedFileName(path);
            }

            StreamWriter writer = ZlpIOHelper.GetStreamWriter(path);
            writer.Write(text);
            writer.Close();
        }

        /// <summary>
        /// Creates the single report of all recovered files
        /// </summary>
        private void CreateSingleReport(bool isReport, DateTime startRecoveryDateTime)
        {
            // Runs once after all files, from TryToRecover. Totals are added up first because all
            // three statistic writers read them.
            if (!_isSingleReport)
            {
                return;
            }

            CalculateStatistic();

            // Statistics and the footer are added to the plain text only when some file
            // contributed text.
            if (_singleReportPlainText != "")
            {
                WriteRecoverTxtStatistic();
                _singleReportPlainText = _singleReportPlainText + _recoveryFooterRemark + Environment.NewLine + Environment.NewLine + _reportFooterEndReport;
            }

            // The time uses a 12-hour clock with no date, so a run started at 14:05:09 is named
            // "recovery-report-02.05.09".
            string reportName = string.Format(SingleReportFileName, startRecoveryDateTime.ToString("hh.mm.ss"));

            // Without /report only the plain combined file is written, whatever report kinds were
            // named.
            if (!isReport)
            {
                WriteSingleReportFile(_singleReportPath + reportName + ".txt", _singleReportPlainText);
                return;
            }

            if (_reportTypes.Contains(ReportPlain) || _reportTypes.Count == 0)
            {
                WriteSingleReportFile(_singleReportPath + reportName + ".txt", _singleReportPlainText);
            }

            // For HTML, the statistics block and the footer are added to _wbSingleReport before it
            // is saved, because WriteReportToDisk saves the live document.
            if (_reportTypes.Contains(ReportHtml))
            {
                WriteRecoverHtmlStatistic();
                WriteEndRecoverInfo(false);
                WriteReportToDisk(reportName, _wbSingleReport);
            }

            if (_reportTypes.Contains(ReportXml))
            {
                WriteRecoverXmlStatistic();
                _singleReportXmlText += "</recoveries>";
                WriteSingleReportFile(_singleReportPath + reportName + ".xml", _singleReportXmlText);
            }
        }

        /// <summary>
        /// AddLogHash
        /// </summary>
        private void AddLogHash(string file, bool needWriteConsole, string filename = "")
        {
            // The content is always hashed from file, while filename, when given, only replaces
            // the name stored for display. Console lines are printed only when needWriteConsole is
            // true.
            Hash logHash = new Hash { File = filename == "" ? file : filename };

            if (_hashTypes.Contains(HashMd5) || _hashTypes.Count == 0)
            {
                logHash.HashMd5 = CalculateMd5(file);
                if (needWriteConsole) Console.WriteLine(@"""" + ZlpPathHelper.GetFileName(logHash.File) + @""" MD5: " + logHash.HashMd5);
            }

            if (_hashTypes.Contains(HashSha1))
            {
                logHash.HashSha1 = CalculateSha1(file);
                if (needWriteConsole) Console.WriteLine(@"""" + ZlpPathHelper.GetFileName(logHash.File) + @""" SHA1: " + logHash.HashSha1);
            }

            if (_hashTypes.Contains(HashCrc32))
            {
                logHash.HashCrc32 = CalculateCrc32(file);
                if (needWriteConsole) Console.WriteLine(@"""" + ZlpPathHelper.GetFileName(logHash.File) + @""" CRC32: " + logHash.HashCrc32);
            }

            _logHash.Add(logHash);
        }

        /// <summary>
        /// AddStatistic
        /// </summary>
        private void AddStatistic(string file, ZlpFileInfo[] recoverFileList)
        {
            // Saves the library time, the source size and the total size and count of the output
            // files. Outputs of 100 and 250 bytes give OutFileSize 350 and OutFileCount 2. The
            // same count is added to _totalRecoveredFiles.
            var statistic = new Statistic{ RecoveryTime = _timeElapsed, InFileSize = new ZlpFileInfo(file).Length};
           
            long outFileSize = 0;
            foreach (var recoverFile in recoverFileList)
            {
                outFileSize += recoverFile.Length;
            }
            statistic.OutFileSize = outFileSize;
            statistic.OutFileCount = recoverFileList.Length;
            _totalRecoveredFiles += recoverFileList.Length;
            _statisticInformation.Add(statistic);
        }

        /// <summary>
        /// calculate statistic
        /// </summary>
        private void CalculateStatistic()
        {
            // Adds every entry's time and sizes to the three total fields.
            foreach (Statistic statis in _statisticInformation)
            {
                _totalRecoveryTime = _totalRecoveryTime + statis.RecoveryTime;
                _totalInFileSize = _totalInFileSize + statis.InFileSize;
                _totalOutFileSize = _totalOutFileSize + statis.OutFileSize;
            }
        }

        /// <summary>
        /// Clears the report statistics
        /// </summary>
        private void ClearReportStatistics()
        {
            // Called by StartRecover before each inline list command, so every command's single
            // report counts only its own files.
            _statisticInformation = new List<Statistic>();
            _successfullyResults = 0;
            _ndrResults = 0;
            _errorResults = 0;
            _totalRecoveredFiles = 0;
        }

        /// <summary>
        /// Write In Progress Report
        /// </summary>
        /// <param name="isRepNotSingle"></param>
        private void WriteRecoveryInProgress(bool isRepNotSingle)
        {
            // Adds the empty section that WriteConsoleLog fills with progress lines. It must be
            // the last section when the library runs, because the callback always writes into
            // _reportTxt's last element. The HTML row gets the id "progress", and its right cell
            // becomes the current cell for AddRightColText.
            string text = _reportTableRecoverySectionName;
            var tmp = new ReportStruct {ReportText = new List<string>(), ReportId = text};

            if (isRepNotSingle)
            {
                _reportTxt.Add(tmp);
            }

            if (!CommonUtils.CheckServerCoreOs())
            {
                AppendTableSection(text, "", "", "progress", isRepNotSingle);
            }
        }

        /// <summary>
        /// Write Report Header
        /// </summary>
        /// <param name="fileNumber"></param>
        /// <param name="dt"></param>
        private void WriteReportHeader(int fileNumber, DateTime dt)
        {
            // Starts a new report for one file: _reportTxt is cleared and, outside Server Core, a
            // new browser is created, so nothing from the previous file remains.
            var tmp = new ReportStruct ();
            tmp.ReportId = "";
            tmp.ReportText = new List<string>();

            _reportTxt.Clear();

            string reportTemplate = CommonUtils.ReadEmbedded("UiCommon.src.Template.htm");
            if (!CommonUtils.CheckServerCoreOs())
            {
                _wbReport = new WebBrowser();
            }

            // The template's <head> gets a UTF-16 charset meta tag before the markup is written
            // into the browser.
            reportTemplate = reportTemplate.Replace("<head>", "<head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=UTF-16\"/>");

            string report = reportTemplate + 
                "<body><div id=\"header\" class=\"page\" style=\"" + _reportPageClassStyle + "\">";

            // Dates use the culture of the current UI language. The thread culture is swapped here
            // and put back after formatting.
            CultureInfo oldCult = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = Utils.GetCulture(XmlManager.CurrentLanguage);

            string dateTimeformat = "dddd, dd MMMM yyyy, hh:mm:ss tt";
            dateTimeformat = ProductManager.ReadResource("App/Strings/CommandLine/Report/HederTimeFormat");


            string timeCreated = dateTimeformat;


            string reportName = "Recovery Report";
            reportName = ProductManager.ReadResource("App/Strings/CommandLine/Report/HederName");


            report += "<p>" + reportName;

            tmp.ReportText.Add(reportName);

            report += "<br>";
            // The creation line is the time in the resource format, the offset from
            // CalculateUtcOffset and the standard time zone name.
            string r = string.Format("{0} {1}, {2}", dt.ToString(timeCreated), _utcOffset, TimeZone.CurrentTimeZone.StandardName);
            report += r;
            tmp.ReportText.Add(r);

            Thread.CurrentThread.CurrentCulture = oldCult;

            report += "<p>";

            // A "\n" marker, printed as an empty line between the title lines and the "Created by"
            // line.
            tmp.ReportText.Add("\n");

            var createdBy = "Created by";
            createdBy = ProductManager.ReadResource("App/Strings/CommandLine/Report/HeaderCreatedBy");

            report = report + createdBy + " " + ProductManager.ProductName;
            tmp.ReportText.Add(createdBy + " " + ProductManager.ProductName);

            DateTime uiTimeStamp = DateTime.Now;
            DateTime dllTimeStamp = DateTime.Now;

            string buildFormat = "yyyyMMdd";
            buildFormat =
                ProductManager.ReadResource("App/Strings/CommandLine/Report/HeaderBuildFormat");
            
            timeCreated = buildFormat;

            string symbols = "";
            string sDateFormat = "";
            // Build stamps are taken from the linker time stamps of the executable and of one
            // library DLL. Each stamp is added only when it could be read.
            if (CommonUtils.RetrieveLinkerTimestamp(Application.ExecutablePath, ref uiTimeStamp, ref sDateFormat))
            {
                symbols += " / UI " + uiTimeStamp.ToString(timeCreated);
            }
            // Which DLL is stamped depends on the library license. For Demo, the "dd.dll" file is
            // preferred over "demo.dll". Otherwise "df.dll" is preferred over "dll.dll". Only the
            // first of the two that exists is read.
            if (ProductManager.GetDllLicenseVersion(null) == LicenseVersion.Demo)
            {
                var demoDllPath = ProductManager.ProductPath(ProductManager.InternalProductHandle) + "\\" + ProductManager.InternalProductHandle + "demo.dll";
                var fullDllPath = ProductManager.ProductPath(ProductManager.InternalProductHandle) + "\\" + ProductManager.InternalProductHandle + "dd.dll";

                if (ZlpIOHelper.FileExists(fullDllPath))
                {
                    if (CommonUtils.RetrieveLinkerTimestamp(fullDllPath, ref dllTimeStamp, ref sDateFormat))
                    {
                        symbols += " / " + ProductManager.InternalProductHandle.ToUpper() + " " +
                                   dllTimeStamp.ToString(timeCreated);
                    }
                }
                else if (ZlpIOHelper.FileExists(demoDllPath))
                {
                    if (CommonUtils.RetrieveLinkerTimestamp(demoDllPath, ref dllTimeStamp, ref sDateFormat))
                    {
                        symbols += " / " + ProductManager.InternalProductHandle.ToUpper() + " " +
                                   dllTimeStamp.ToString(timeCreated);
                    }
                }
            }
            else
            {
                var fullDllPath = ProductManager.ProductPath(ProductManager.InternalProductHandle) + @"\" + ProductManager.InternalProductHandle + @"dll.dll";
                var demoDllPath = ProductManager.ProductPath(ProductManager.InternalProductHandle) + @"\" + ProductManager.InternalProductHandle + @"df.dll";

                if (ZlpIOHelper.FileExists(demoDllPath))
                {
                    if (CommonUtils.RetrieveLinkerTimestamp(demoDllPath, ref dllTimeStamp, ref sDateFormat))
                    {
                        symbols += " / " + ProductManager.InternalProductHandle.ToUpper() + " " +
                                   dllTimeStamp.ToString(timeCreated);
                    }
                }
                else if (ZlpIOHelper.FileExists(fullDllPath))
                {
                    if (CommonUtils.RetrieveLinkerTimestamp(fullDllPath, ref dllTimeStamp, ref sDateFormat))
                    {
                        symbols += " / " + ProductManager.InternalProductHandle.ToUpper() + " " +
                                   dllTimeStamp.ToString(timeCreated);
                    }
                }
            }

            report += symbols;
            // The stamps go on the end of the "Created by" line, so the plain header shows, for
            // example, "Created by X / UI 20xx... / HANDLE ...".
            tmp.ReportText[tmp.ReportText.Count - 1] = tmp.ReportText[tmp.ReportText.Count - 1] + symbols;
            string sLiceneVersion = Enum.GetName(typeof(LicenseVersion), ProductManager.GetDllLicenseVersion(null));

            report += "<br>";
            // The license name is shown only outside custom license mode and when the value is a
            // defined enum member. Otherwise an empty line is added, so the header always has the
            // same number of lines.
            if (!ProductManager.UseCustomLicenseMode && Enum.IsDefined(typeof(LicenseVersion), License))
            {
                report += License;
                tmp.ReportText.Add(License.ToString());
            }
            else
            {
                tmp.ReportText.Add("");
            }

            _reportTxt.Add(tmp);

            report += "</div></body></html>";

            // The HTML is loaded by going to about:blank and writing into a freshly opened
            // document. Later sections are then added through the DOM.
            if (_wbReport != null)
            {
                _wbReport.Navigate("about:blank");
                _wbReport.Document.OpenNew(false);
                _wbReport.Document.Write(report);
            }

            // The single HTML report gets its header only for the first file, when fileNumber is
            // 0. Later files only add their sections to the same document.
            if (_isSingleReport && fileNumber == 0 && !CommonUtils.CheckServerCoreOs())
            {
                if (_wbSingleReport == null)
                {
                    _wbSingleReport = new WebBrowser();
                }

                _wbSingleReport.Navigate("about:blank");
                _wbSingleReport.Document.OpenNew(false);
                _wbSingleReport.Document.Write(report);
            }
        }

        /// <summary>
        /// Write start file information
        /// </summary>
        /// <param name="i"></param>
        /// <param name="path"></param>
        /// <param name="isRepNotSingle"></param>
        private void WriteStartFileInfo(int i, string path, bool isRepNotSingle)
        {
            try
            {
                // Strings are reloaded first because the section ids compared below and in later
                // writers come from InitStrings.
                InitStrings();
                var reportTMP = new ReportStruct {ReportText = new List<string>()};

                // The file block background alternates by parity. The per-file report always
                // passes 0, while the single report passes the file counter, so its files
                // alternate between gray and white.
                AppendFileSection(i % 2 == 0 ? "#E0E0E0" : "white", isRepNotSingle);

                var text = _reportTableFileSectionName;
                reportTMP.ReportId = text; // header

                var text2 = "<b>";
                text2 = text2 + path + @"</b><br>";
                reportTMP.ReportText.Add(path);

                var fi = new ZlpFileInfo(path);
                DateTime dt = fi.LastWriteTime; //file time

                CultureInfo oldCult = Thread.CurrentThread.CurrentCulture;
                Thread.CurrentThread.CurrentCulture = Utils.GetCulture(XmlManager.CurrentLanguage);

                string dateTimeformat = "ddd MMM dd yyyy hh:mm:ss tt";
                dateTimeformat = ProductManager.ReadResource("App/Strings/CommandLine/Report/TableFileTimeFormat");

                string timeCreated = dateTimeformat;
                text2 += dt.ToString(timeCreated);
                reportTMP.ReportText.Add(dt.ToString(timeCreated));

                Thread.CurrentThread.CurrentCulture = oldCult;

                text2 += "<br>";

                long size = fi.Length;
                // "#,#" adds group separators, so 1234567 becomes "1,234,567". Zero formats as an
                // empty string, so it is set to "0" explicitly.
                string bytes = size.ToString("#,#", CultureInfo.InvariantCulture);
                if (bytes.Length == 0 && size == 0)
                {
                    bytes = "0";
                }
                bytes += " bytes";

                text2 += bytes;
                reportTMP.ReportText.Add(bytes);

                if (isRepNotSingle)
                {
                    _reportTxt.Add(reportTMP);
                }

                // The table goes into the div just added by AppendFileSection, because
                // AppendTableSection appends to the body's last child.
                AppendTableSection(text, text2, "", "file", isRepNotSingle);

                var typeText = "Type";
                typeText = ProductManager.ReadResource("App/Strings/CommandLine/Report/TableTypeSectionName"); // header
                text = typeText;

                reportTMP = new ReportStruct() {ReportId = typeText, ReportText = new List<string>()};
       
                // The Type section holds one line with the type name from
                // FileToRecover.GetFileType. This id is not one the XML writer maps, so it appears
                // only in the plain and HTML reports.
                string text4 = FileToRecover.GetFileType(path); //file type
                reportTMP.ReportText.Add(FileToRecover.GetFileType(path));

                if (isRepNotSingle)
                {
                    _reportTxt.Add(reportTMP);
                }

                AppendTableSection(text, text4, "", "type", isRepNotSingle);
            }
            catch (Exception ex)
            {
                Log(LogType.FileAndConsole, "WriteStartFileInfo Error " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Append file separation section to Web Browser
        /// </summary>
        /// <param name="color"></param>
        /// <param name="isRepNotSingle"></param>
        private void AppendFileSection(string color, bool isRepNotSingle)
        {
            // Clears the chosen report's current cell so callbacks cannot add text to the previous
            // file's table, then adds a new file block div.
            if (CommonUtils.CheckServerCoreOs())
            {
                return;
            }

            WebBrowser currentWebBrowser;
            if (isRepNotSingle)
            {
                _secondColElement = null;
                currentWebBrowser = _wbReport;
            }
            else
            {
                _secondColElementSingleRep = null;
                currentWebBrowser = _wbSingleReport;
            }

            if (currentWebBrowser.Document.Body != null)
            {
                HtmlElement fileSectionDiv = currentWebBrowser.Document.CreateElement("div");

                string fileSectionStyle =
                    "padding:18px;background:";
                // The style text from resources ends in a way that lets the color be appended, for
                // example "...background:" + "#E0E0E0".
                fileSectionStyle = ProductManager.ReadResource("App/Strings/CommandLine/Report/FileSectionStyle");

                fileSectionDiv.Style = fileSectionStyle + color;
                currentWebBrowser.Document.Body.AppendChild(fileSectionDiv);
            }
        }

        /// <summary>
        /// Append table to Web Browser
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <param name="leftId"></param>
        /// <param name="rightId"></param>
        /// <param name="isRepNotSingle"></param>
        private void AppendTableSection(string left, string right, string leftId = "", string rightId = "", bool isRepNotSingle = true)
        {
            // Adds one two-column row table inside the body's last child. Without a body or any
            // child element, nothing is added.
            if (CommonUtils.CheckServerCoreOs())
            {
                return;
            }

            WebBrowser currentWebBrowser = isRepNotSingle ? _wbReport : _wbSingleReport;

            if (currentWebBrowser.Document == null || currentWebBrowser.Document.Body == null)
            {
                return;
            }

            HtmlElementCollection children = currentWebBrowser.Document.Body.Children;
            if (children.Count <= 0)
            {
                return;
            }

            HtmlElement lastChild = children[children.Count - 1];

            if (lastChild == null) return;

            HtmlElement table = currentWebBrowser.Document.CreateElement("table");

            if (table == null) return;

            string tableStyle =
                    "width:90%;margin-top:0.5em;margin-bottom:0.5em;";
            tableStyle = ProductManager.ReadResource("App/Strings/CommandLine/Report/TableStyle");

            table.Style = tableStyle;

            lastChild.AppendChild(table);

            HtmlElement tbody = currentWebBrowser.Document.CreateElement("tbody");

            if (tbody == null) return;

            table.AppendChild(tbody);

            HtmlElement tr = currentWebBrowser.Document.CreateElement("tr");

            if (tr == null) return;

            tbody.AppendChild(tr);

            HtmlElement td = currentWebBrowser.Document.CreateElement("td"); //first column

            if (td != null)
            {
                string tableFirstColStyle =
                    "min-width:17em;width:17em;vertical-align:top;";
                tableFirstColStyle = ProductManager.ReadResource("App/Strings/CommandLine/Report/TableFirstColStyle");

                td.Style = tableFirstColStyle;

                // The left label sits in a fixed-width div. leftId, when given, becomes that div's
                // id.
                if (leftId == "")
                {
                    td.InnerHtml = "<div style=\"width:17em\">" + left + "</div>";
                }
                else
                {
                    td.InnerHtml = "<div id=\"" + leftId + "\"" + " style=\"width:17em\">" + left + "</div>";
                }

                tr.AppendChild(td);
            }

            var tdS = currentWebBrowser.Document.CreateElement("td"); //second column

            if (tdS == null) return;

            tr.AppendChild(tdS);

            tdS.InnerHtml = right;

            // For the file, log, result location and analysis rows, the right text is wrapped in a
            // break-all div so long paths wrap. rightId goes on that div. For all other rows the
            // id goes on the cell itself.
            if (left == _reportTableFileSectionName ||
                left == _reportTableLocationOfLogFiles ||
                left == _reportTableResultLocationSectionName ||
                left == _reportTableAnalysisSectionName)
            {
                if (rightId == "")
                {
                    tdS.InnerHtml = "<div style=\"word-break:break-all\">" + right + "</div>";
                }
                else
                {
                    tdS.InnerHtml = "<div id=\"" + rightId + "\"" + " style=\"word-break:break-all\">" + right + "</div>";
                }
            }
            else
            {
                if (rightId != "")
                {
                    tdS.Id = rightId;
                }
            }
            // The new right cell becomes the current target for AddRightColText in the matching
            // report. Every call therefore moves where later progress text lands.
            if (!isRepNotSingle)
            {
                _secondColElementSingleRep = tdS;
                return;
            }
            _secondColElement = tdS;
        }

        /// <summary>
        /// Write end file information
        /// </summary>
        /// <param name="result"></param>
        /// <param name="resultpath"></param>
        /// <param name="results"></param>
        private void WriteEndFileInfo(int result, string resultpath, ORDllWrapper.ORWrapper.RecoveryResults results, bool isRepNotSingle)
        {
            // The purchase link at the end is added only when the library license is Demo.
            bool needShowMail = false;

            bool showReportString = false;
            string text = "";
            if (ProductManager.GetDllLicenseVersion(null) == LicenseVersion.Demo)
            {
                needShowMail = true;
            }
            // Gets the message for the result code and whether analysis, location and rating rows
            // should be shown.
            ORRetCodeAnalyzer.GetCodeInfo(result, ref text, ref showReportString);

            // Code -3000, which RunRecover returns after the forced timeout, has a message with a
            // placeholder that receives the timeout in seconds.
            if (result == -3000)
            {
                text = String.Format(text, _forceTimeout);
            }
            
            // The result message, without HTML tags, is appended after a blank marker to the last
            // section, which at this point is the progress section.
            if (isRepNotSingle)
            {
                string repMessage = RemoveHtmlTags(text);
                _reportTxt[_reportTxt.Count - 1].ReportText.Add("\n");
                _reportTxt[_reportTxt.Count - 1].ReportText.Add(repMessage);
            }
            text = "<br>" + text;
            AddRightColText(text, true, isRepNotSingle);

            var reportTMP = new ReportStruct {ReportId = "", ReportText = new List<string>()};

            string textfileRecoveryTime = _reportTableFileRecoveryTime;

            // reportTMP is a struct reused for several sections. Its ReportText gets a new list
            // before each reuse so that the copies already in _reportTxt keep their own lines.
            reportTMP.ReportText = new List<string>();
            reportTMP.ReportId = textfileRecoveryTime;
            text = "";
            // The day part appears only when needed: 1 day 2 h 3 min 4 s gives "01:02:03:04", and
            // 2 h 3 min 4 s gives "02:03:04".
            if (_timeElapsed.Days > 0)
            {
                text = _timeElapsed.Days.ToString("0#") + ":";
            }

            text = text + _timeElapsed.Hours.ToString("0#") + ":" + _timeElapsed.Minutes.ToString("0#") + ":" + _timeElapsed.Seconds.ToString("0#");
            reportTMP.ReportText.Add(text);
            if (isRepNotSingle)
            {
                _reportTxt.Add(reportTMP);
            }
            AppendTableSection(textfileRecoveryTime, text, "", "rectime", isRepNotSingle);

            textfileRecoveryTime = _reportTableRecoveryFinished;

            reportTMP.ReportText = new List<string>();
            reportTMP.ReportId = textfileRecoveryTime;
            text = "";
            CultureInfo oldCult = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = Utils.GetCulture(XmlManager.CurrentLanguage);
            // The finish time uses the UI language culture, which is set just above and restored
            // after the row is added.
            text += string.Format("{0} {1}, {2}", _recoveryFinished.ToString("dd MMMM yyyy, hh:mm:ss tt"), _utcOffset, TimeZone.CurrentTimeZone.StandardName);
            reportTMP.ReportText.Add(text);
            if (isRepNotSingle)
            {
                _reportTxt.Add(reportTMP);
            }

            AppendTableSection(textfileRecoveryTime, text, "", "finishedtime", isRepNotSingle);
            Thread.CurrentThread.CurrentCulture = oldCult;

            // Analysis rows are skipped for codes that ORRetCodeAnalyzer.IsCodeNdr accepts and for
            // -1000. Only entries with a non-empty description are listed, each as "name: value".
            if (!ORRetCodeAnalyzer.IsCodeNdr(result) && result != -1000)
            {
                if (showReportString)
                {
                    textfileRecoveryTime = _reportTableAnalysisSectionName;
                    reportTMP.ReportId = textfileRecoveryTime;
                    reportTMP.ReportText = new List<string>();
                    text = "";

                    if (results.ArrNames != null && results.ArrNames.Length > 0 && results.ArrDesc!=null && results.ArrDesc.Length>0)
                    {
                        for (int i = 0; i < results.ArrNames.Length; ++i)
                        {
                            if (results.ArrDesc[i].Length > 0)
                            {
                                text += results.ArrNames[i] + ": " + results.ArrValues[i] + @"<br>";
                                reportTMP.ReportText.Add(results.ArrNames[i] + ": " + results.ArrValues[i]);
                            }
                        }

                        if (isRepNotSingle)
                        {
                            _reportTxt.Add(reportTMP);
                        }
                        AppendTableSection(textfileRecoveryTime, text, "", "AnalysisResults", isRepNotSingle);
                    }
                }
            }

            text = "";
            textfileRecoveryTime = _reportTableResultLocationSectionName;

            reportTMP.ReportId = textfileRecoveryTime;
            reportTMP.ReportText = new List<string>();
            // The location is shown only when the code analysis allows it. The path gets exactly
            // one trailing backslash and is shown as a "file:" link.
            if (resultpath != null)
            {
                if (showReportString)
                {
                    resultpath = resultpath.TrimEnd(new[] { '\\' });
                    resultpath = resultpath + @"\";

                    byte[] encodedBytes = Encoding.UTF8.GetBytes(resultpath);
                    string resultpath2 = Encoding.UTF8.GetString(encodedBytes);
                    string res1 = string.Format("<a href=\"file:{0}\"> {1} </a>", resultpath2, resultpath);
                    res1 = res1.Replace("%20", " ");

                    text = text + res1;
                    reportTMP.ReportText.Add(resultpath);
                    AppendTableSection(textfileRecoveryTime, text, "", "LocationResults", isRepNotSingle);
                    if (isRepNotSingle)
                    {
                        _reportTxt.Add(reportTMP);
                    }
                }
            }

            // The rating section is added only when the rating array has at least one entry. Its
            // first element picks the text: "3" good, "2" average, anything else low.
            if (!ORRetCodeAnalyzer.IsCodeNdr(result) && result != -1000)
            {
                if (showReportString && results.ArrRating != null)
                {
                    textfileRecoveryTime = _reportTableRecoverabilitySectionName;

                    reportTMP.ReportId = textfileRecoveryTime;
                    reportTMP.ReportText = new List<string>();
                    text = _ratingNotSupported;
                    reportTMP.ReportText.Add(text);
                    if (results.ArrRating.Length > 0)
                    {
                        if (String.Compare(results.ArrRating[0], "3", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            text = _ratingGood;
                            reportTMP.ReportText[reportTMP.ReportText.Count - 1] = text;
                        }
                        else if (String.Compare(results.ArrRating[0], "2", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            text = _ratingAverage;
                            reportTMP.ReportText[reportTMP.ReportText.Count - 1] = text;
                        }
                        else
                        {
                            text = _ratingLow;
                            reportTMP.ReportText[reportTMP.ReportText.Count - 1] = text;
                        }

                        AppendTableSection(textfileRecoveryTime, text, "", "RecoverAbilityAssessment", isRepNotSingle);
                        if (isRepNotSingle)
                        {
                            _reportTxt.Add(reportTMP);
                        }
                    }
                }
            }

            // The log folder row is always added, with a trailing backslash, in both the plain and
            // HTML forms.
            textfileRecoveryTime = _reportTableLocationOfLogFiles;
            reportTMP.ReportId = textfileRecoveryTime;
            reportTMP.ReportText = new List<string>();
            string logpath = ProductManager.GetLogFolder();
            if (!logpath.EndsWith("\\"))
            {
                logpath += "\\";
            }

            string res = string.Format("<a href=\"file:{0}\">{1}</a>", logpath, logpath);
            text = res;
            reportTMP.ReportText.Add(logpath);
            if (isRepNotSingle)
            {
                _reportTxt.Add(reportTMP);
            }
            AppendTableSection(textfileRecoveryTime, text, "", "logfiles", isRepNotSingle);

            // For demo licenses a purchase link row with an empty label is added last.
            if (needShowMail)
            {
                textfileRecoveryTime = "";
                text = string.Format("<a href=\"{0}\">{1} {2}<a>", _orderUrl, _purchaseProduct, ProductManager.ProductName);
                AppendTableSection(textfileRecoveryTime, text, "", "", isRepNotSingle);
            }
        }

        /// <summary>
        /// WriteEndRecoverInfo
        /// </summary>
        private void WriteEndRecoverInfo(bool isRepNotSingle)
        {
            // Ends the HTML with a separator line and a div holding the disclaimer and the end
            // text, after clearing the current cell so callbacks stop writing into the table.
            if (!CommonUtils.CheckServerCoreOs())
            {
                WebBrowser currentWebBrowser;
                if (isRepNotSingle)
                {
                    _secondColElement = null;
                    currentWebBrowser = _wbReport;
                }
                else
                {
                    _secondColElementSingleRep = null;
                    currentWebBrowser = _wbSingleReport;
                }

                if (currentWebBrowser.Document.Body != null)
                {
                    HtmlElement separateLine = currentWebBrowser.Document.CreateElement("hr");
                    separateLine.Style = _reportFooterSeparatorStyle;
                    currentWebBrowser.Document.Body.AppendChild(separateLine);

                    HtmlElement div = currentWebBrowser.Document.CreateElement("<div class=\"page\">");
                    div.Style = _reportPageClassStyle;
                    div.InnerHtml = "<p>" + _recoveryFooterRemark;
                    div.InnerHtml = div.InnerHtml + "<p>" + _reportFooterEndReport + "<p>";
                    currentWebBrowser.Document.Body.AppendChild(div);
                }
            }

            // Two empty sections are added whose ids are the footer texts. CreatePlainReport uses
            // the first one as the point where hashes and case info go and where the single report
            // is cut.
            var reportTMP = new ReportStruct() {ReportId = "", ReportText = new List<string>()};

            reportTMP.ReportId = _recoveryFooterRemark;

            if (isRepNotSingle)
            {
                _reportTxt.Add(reportTMP);
            }

            reportTMP.ReportId = _reportFooterEndReport;

            if (isRepNotSingle)
            {
                _reportTxt.Add(reportTMP);
            }
        }

        /// <summary>
        /// WriteRecoverStatistic plain text
        /// </summary>
        private void WriteRecoverTxtStatistic()
        {
            // The average time is total ticks divided by the file count, so three files taking
            // 00:03:00 together average 00:01:00. Times show only hours, minutes and seconds.
            var avgRecTime = new TimeSpan(_totalRecoveryTime.Ticks / _statisticInformation.Count);
            _singleReportPlainText = _singleReportPlainText + _statisticInformationStr + Environment.NewLine;
            _singleReportPlainText = _singleReportPlainText + _numberOfRecoverableFiles + _statisticInformation.Count + Environment.NewLine;
            // The average number of output files is rounded with Math.Round, which rounds halves
            // to even, so 7 over 3 gives 2 and 5 over 2 gives 2.
            _singleReportPlainText = _singleReportPlainText + _averageNumberOfRecoveredFiles + Math.Round(Convert.ToDouble(_totalRecoveredFiles) / Convert.ToDouble(_statisticInformation.Count)) + Environment.NewLine;
            _singleReportPlainText = _singleReportPlainText + _totalNumberOfRecoveredFiles + _totalRecoveredFiles + Environment.NewLine;
            _singleReportPlainText = _singleReportPlainText + _numberOfSuccessfulRecoveryResults + _successfullyResults + Environment.NewLine;
            _singleReportPlainText = _singleReportPlainText + _numberOfErrorsDuringRecovery + _errorResults + Environment.NewLine;
            _singleReportPlainText = _singleReportPlainText + _numberOfNdrResults + _ndrResults + Environment.NewLine;
            _singleReportPlainText = _singleReportPlainText + _averageRecoveryTime + avgRecTime.Hours.ToString("0#") + ":" + avgRecTime.Minutes.ToString("0#") + ":" + avgRecTime.Seconds.ToString("0#") + Environment.NewLine;
            _singleReportPlainText = _singleReportPlainText + _totalRecoveryTimeStr + _totalRecoveryTime.Hours.ToString("0#") + ":" + _totalRecoveryTime.Minutes.ToString("0#") + ":" + _totalRecoveryTime.Seconds.ToString("0#") + Environment.NewLine;

            // Sizes are averaged with integer division before formatting with FileSize.
            _singleReportPlainText = _singleReportPlainText + _averageInputDataSize + FileSize(_totalInFileSize / _statisticInformation.Count) + Environment.NewLine;
            _singleReportPlainText = _singleReportPlainText + _totalInputDataSize + FileSize(_totalInFileSize) + Environment.NewLine;
            _singleReportPlainText = _singleReportPlainText + _averageOutputDataSize + FileSize(_totalOutFileSize / _statisticInformation.Count) + Environment.NewLine;
            _singleReportPlainText = _singleReportPlainText + _totalOutputDataSize + FileSize(_totalOutFileSize) + Environment.NewLine;
            _singleReportPlainText = _singleReportPlainText + Environment.NewLine + Environment.NewLine;
        }

        /// <summary>
        /// WriteRecoverStatistic html
        /// </summary>
        private void WriteRecoverHtmlStatistic()
        {
            // Adds the statistics block to the single HTML report: a separator, a heading div,
            // then one row per figure. The rows go into that div because it is now the body's last
            // child.
            if (CommonUtils.CheckServerCoreOs())
            {
                return;
            }
            WebBrowser currentWebBrowser = _wbSingleReport;
            _secondColElementSingleRep = null;
            
            if (currentWebBrowser.Document.Body != null)
            {
                HtmlElement separateLine = currentWebBrowser.Document.CreateElement("hr");
                separateLine.Style = _reportFooterSeparatorStyle;
                currentWebBrowser.Document.Body.AppendChild(separateLine);

                HtmlElement div = currentWebBrowser.Document.CreateElement("<div class=\"page\">");
                div.Style = _reportPageClassStyle;
                div.InnerHtml = "<p>" + _statisticInformationStr;
            
                var avgRecTime = new TimeSpan(_totalRecoveryTime.Ticks / _statisticInformation.Count);

                currentWebBrowser.Document.Body.AppendChild(div);

                AppendTableSection(_numberOfRecoverableFiles, _statisticInformation.Count.ToString(CultureInfo.InvariantCulture), "", "numberrecoverablefiles", false);
                AppendTableSection(_averageNumberOfRecoveredFiles, (Math.Round(Convert.ToDouble(_totalRecoveredFiles) / Convert.ToDouble(_statisticInformation.Count))).ToString(CultureInfo.InvariantCulture), "", "avgrecoveredfiles", false);
                AppendTableSection(_totalNumberOfRecoveredFiles, _totalRecoveredFiles.ToString(CultureInfo.InvariantCulture), "", "totalrecoveredfiles", false);
                AppendTableSection(_numberOfSuccessfulRecoveryResults, _successfullyResults.ToString(CultureInfo.InvariantCulture), "", "successfullyresults", false);
                AppendTableSection(_numberOfErrorsDuringRecovery, _errorResults.ToString(CultureInfo.InvariantCulture), "", "errorresults", false);
                AppendTableSection(_numberOfNdrResults, _ndrResults.ToString(CultureInfo.InvariantCulture), "", "ndrresults", false);
                AppendTableSection(_averageRecoveryTime, avgRecTime.Hours.ToString("0#") + ":" + avgRecTime.Minutes.ToString("0#") + ":" + avgRecTime.Seconds.ToString("0#"), "", "avgrectime", false);
                AppendTableSection(_totalRecoveryTimeStr, _totalRecoveryTime.Hours.ToString("0#") + ":" + _totalRecoveryTime.Minutes.ToString("0#") + ":" + _totalRecoveryTime.Seconds.ToString("0#"), "", "totalrectime", false);

                AppendTableSection(_averageInputDataSize, FileSize(_totalInFileSize / _statisticInformation.Count), "", "avginputsize", false);
                AppendTableSection(_totalInputDataSize, FileSize(_totalInFileSize), "", "totalinputsize", false);
                AppendTableSection(_averageOutputDataSize, FileSize(_totalOutFileSize / _statisticInformation.Count), "", "avgoutputsize", false);
                AppendTableSection(_totalOutputDataSize, FileSize(_totalOutFileSize), "", "totaloutputsize", false);
            }
        }

        /// <summary>
        /// WriteRecoverStatistic xml
        /// </summary>
        private void WriteRecoverXmlStatistic()
        {
            // Writes the same figures as the plain statistics as a <statistic> element indented
            // inside <recoveries>, placed before CreateSingleReport closes it.
            var avgRecTime = new TimeSpan(_totalRecoveryTime.Ticks / _statisticInformation.Count);

            _singleReportXmlText = _singleReportXmlText + "  <statistic>" + Environment.NewLine;
            _singleReportXmlText = _singleReportXmlText + "    <NumberOfFilesToRecover>" + _statisticInformation.Count + "</NumberOfFilesToRecover>" + Environment.NewLine;
            _singleReportXmlText = _singleReportXmlText + "    <AverageNumberOfRecoveredFiles>" + Math.Round(Convert.ToDouble(_totalRecoveredFiles) / Convert.ToDouble(_statisticInformation.Count)) + "</AverageNumberOfRecoveredFiles>" + Environment.NewLine;
            _singleReportXmlText = _singleReportXmlText + "    <TotalNumberOfRecoveredFiles>" + _totalRecoveredFiles + "</TotalNumberOfRecoveredFiles>" + Environment.NewLine;
            _singleReportXmlText = _singleReportXmlText + "    <NumberOfSuccessfulRecoveryResults>" + _successfullyResults + "</NumberOfSuccessfulRecoveryResults>" + Environment.NewLine;
            _singleReportXmlText = _singleReportXmlText + "    <NumberOfErrorsDuringRecovery>" + _errorResults + "</NumberOfErrorsDuringRecovery>" + Environment.NewLine;
            _singleReportXmlText = _singleReportXmlText + "    <NumberOfNdrResults>" + _ndrResults + "</NumberOfNdrResults>" + Environment.NewLine;
            _singleReportXmlText = _singleReportXmlText +
                             "    <AverageRecoveryTime>" +
                             avgRecTime.Hours.ToString("0#") + ":" +
                             avgRecTime.Minutes.ToString("0#") + ":" +
                             avgRecTime.Seconds.ToString("0#") + "</AverageRecoveryTime>" + Environment.NewLine;
            _singleReportXmlText = _singleReportXmlText +
                             "    <TotalRecoveryTime>" +
                             _totalRecoveryTime.Hours.ToString("0#") + ":" +
                             _totalRecoveryTime.Minutes.ToString("0#") + ":" +
                             _totalRecoveryTime.Seconds.ToString("0#") + "</TotalRecoveryTime>" + Environment.NewLine;

            _singleReportXmlText = _singleReportXmlText + "    <AverageInputDataSize>" + FileSize(_totalInFileSize / _statisticInformation.Count) + "</AverageInputDataSize>" + Environment.NewLine;
            _singleReportXmlText = _singleReportXmlText + "    <TotalInputDataSize>" + FileSize(_totalInFileSize) + "</TotalInputDataSize>" + Environment.NewLine;
            _singleReportXmlText = _singleReportXmlText + "    <AverageOutputDataSize>" + FileSize(_totalOutFileSize / _statisticInformation.Count) + "</AverageOutputDataSize>" + Environment.NewLine;
            _singleReportXmlText = _singleReportXmlText + "    <TotalOutputDataSize>" + FileSize(_totalOutFileSize) + "</TotalOutputDataSize>" + Environment.NewLine;

            _singleReportXmlText = _singleReportXmlText + "  </statistic>" + Environment.NewLine;
        }

        /// <summary>
        /// Write string with file size in bytes
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        private string FileSize(long size)
        {
            // Formats the byte count for display through Win32.StrFormatByteSize into a
            // 100-character buffer.
            var fsDisplayName = new StringBuilder();
            Win32.StrFormatByteSize(size, fsDisplayName, 100);
            return fsDisplayName.ToString();
        }

        /// <summary>
        /// WriteHashInfo
        /// </summary>
        /// <param name="filePath"></param>
        private void WriteHashInfo(string filePath)
        {
            // Builds an HTML table with one row per file and algorithm: source first, then
            // results, then logs, using the same MD5-by-default rule.
            var textReportHash = this._recoveryHashes;

            string report =
                @"<table border=""1"" cellpadding=""5""> <tr> <td><b>File</b></td> <td><b>Algorithm</b></td> <td><b>Hash</b></td> </tr>";

            if (_hashTypes.Contains(HashMd5) || _hashTypes.Count == 0)
            {
                report = report + @"<tr> <td>" +
                         ZlpPathHelper.GetFileName(filePath) + @"</td> <td>MD5</td> <td>" +
                         this._sourceHash.HashMd5 + @"</td> </tr>";
            }
            if (_hashTypes.Contains(HashSha1))
            {
                report = report + @"<tr> <td>" +
                         ZlpPathHelper.GetFileName(filePath) + @"</td> <td>SHA1</td> <td>" +
                         this._sourceHash.HashSha1 + @"</td> </tr>";
            }
            if (_hashTypes.Contains(HashCrc32))
            {
                report = report + @"<tr> <td>" +
                         ZlpPathHelper.GetFileName(filePath) + @"</td> <td>CRC32</td> <td>" +
                         this._sourceHash.HashCrc32 + @"</td> </tr>";
            }

            foreach (var hash in this._resultHash)
            {
                if (_hashTypes.Contains(HashMd5) || _hashTypes.Count == 0)
                {
                    report = report + @"<tr> <td>" + ZlpPathHelper.GetFileName(hash.File) + @"</td> <td>MD5</td> <td>" +
                             hash.HashMd5 + @"</td> </tr>";
                }
                if (_hashTypes.Contains(HashSha1))
                {
                    report = report + @"<tr> <td>" + ZlpPathHelper.GetFileName(hash.File) + @"</td> <td>SHA1</td> <td>" +
                             hash.HashSha1 + @"</td> </tr>";
                }
                if (_hashTypes.Contains(HashCrc32))
                {
                    report = report + @"<tr> <td>" + ZlpPathHelper.GetFileName(hash.File) + @"</td> <td>CRC32</td> <td>" +
                             hash.HashCrc32 + @"</td> </tr>";
                }
            }

            foreach (Hash logHash in this._logHash)
            {
                if (_hashTypes.Contains(HashMd5) || _hashTypes.Count == 0)
                {
                    report = report + @"<tr> <td>" + ZlpPathHelper.GetFileName(logHash.File) + @"</td> <td>MD5</td> <td>" +
                    logHash.HashMd5 + @"</td> </tr>";
                }
                if (_hashTypes.Contains(HashSha1))
                {
                    report = report + @"<tr> <td>" + ZlpPathHelper.GetFileName(logHash.File) + @"</td> <td>SHA1</td> <td>" +
                    logHash.HashSha1 + @"</td> </tr>";
                }
                if (_hashTypes.Contains(HashCrc32))
                {
                    report = report + @"<tr> <td>" + ZlpPathHelper.GetFileName(logHash.File) + @"</td> <td>CRC32</td> <td>" +
                    logHash.HashCrc32 + @"</td> </tr>";
                }
            }

            report += @"</table>";

            // The table row becomes the current right cell. With an HTML single report the same
            // table is also added there.
            AppendTableSection(textReportHash, report, "", "progress", true);

            if (_isSingleReport && _reportTypes.Contains(ReportHtml))
            {
                AppendTableSection(textReportHash, report, "", "progress", false);
            }
        }

        /// <summary>
        /// Writes the report to disk
        /// </summary>
        private void WriteReportToDisk(string fileName, WebBrowser webBrowserReport = null)
        {
            // The per-file call uses _wbReport and OutputReportPath with "_report.html". Passing a
            // browser means the single report, saved in _singleReportPath under the given name
            // plus ".html".
            if (CommonUtils.CheckServerCoreOs())
            {
                return;
            }
            string outPath;
            string htmlFileName;
            if (webBrowserReport == null)
            {
                webBrowserReport = _wbReport;
                outPath = OutputReportPath;
                htmlFileName = fileName + "_report.html";
            }
            else
            {
                outPath = _singleReportPath;
                htmlFileName = fileName + ".html";
                if (ZlpIOHelper.FileExists(htmlFileName))
                {
                    htmlFileName = ChangedFileName(htmlFileName);
                }
            }
            if (webBrowserReport.Document == null)
            {
                return;
            }

            // ReportHtml is "html", so this finds the document's html element, whose OuterHtml is
            // the text saved to disk.
            var reportObjects = webBrowserReport.Document.GetElementsByTagName(ReportHtml);
            if (reportObjects == null || reportObjects.Count <= 0)
            {
                return;
            }
            HtmlElement report = reportObjects[0];

            HtmlElementCollection headList =
                webBrowserReport.Document.GetElementsByTagName("head");
            if (headList != null && headList.Count > 0)
            {
                HtmlElementCollection metaList =
                    webBrowserReport.Document.GetElementsByTagName("meta");
                // Any older "files" meta tag is removed and a new one is added to the last head
                // element.
                foreach (HtmlElement metaEl in metaList)
                {
                    if (!string.IsNullOrEmpty(metaEl.GetAttribute("files")))
                    {
                        metaEl.OuterHtml = "";
                    }
                }

                var tmpMeta = webBrowserReport.Document.CreateElement("meta");
                tmpMeta.SetAttribute("files", null);
                headList[headList.Count - 1].AppendChild(tmpMeta);

                int startPos = 1;

                // The meta "content" is set to the offset of "</HTML>" in the markup. Writing the
                // number changes the markup length, so the loop repeats until the offset no longer
                // moves. For example, 5000 is written, the tag then sits further along, that new
                // offset is written, and the loop stops once it matches.
                for (int curPos = 0; curPos != startPos; )
                {
                    startPos = report.OuterHtml.IndexOf("</HTML>");
                    tmpMeta.SetAttribute("content", startPos.ToString(CultureInfo.InvariantCulture));
                    curPos = report.OuterHtml.IndexOf("</HTML>");
                }
            }

            // Nothing is saved when the target folder does not exist.
            if (!ZlpIOHelper.DirectoryExists(outPath))
            {
                return;
            }
            if (OutputReportPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                ZlpIOHelper.WriteAllText(outPath + htmlFileName, report.OuterHtml);
            }
            else
            {
                ZlpIOHelper.WriteAllText(outPath + Path.DirectorySeparatorChar + htmlFileName, report.OuterHtml);
            }
        }

        /// <summary>
        /// CalculateMd5
        /// </summary>
        /// <param name="path"></param>
        /// <param name="tryCopy"></param>
        /// <returns></returns>
        private string CalculateMd5(string path, bool tryCopy = true)
        {
            // Returns the MD5 as upper-case hex without dashes, for example "0A1B...". If the file
            // cannot be read, it is copied into the temp folder and the copy is hashed once more
            // with tryCopy false, so there is at most one retry. If that fails too, "" is
            // returned.
            try
            {
                using (FileStream file = ZlpIOHelper.OpenRead(path))
                {
                    var md = new MD5CryptoServiceProvider();
                    byte[] retVal = md.ComputeHash(file);

                    string sMd5 = BitConverter.ToString(retVal).Replace("-", string.Empty);

                    return sMd5;
                }
            }
            catch
            {
                if (tryCopy)
                {
                    try
                    {
                        // Uses /temp when given, otherwise a product temp folder from
                        // CreateTempPath.
                        string tmpFileName = string.IsNullOrEmpty(_tempPath)
                                                 ? CreateTempPath(ProductManager.GetTempPath(),
                                                                  ProductManager.ProductHandle)
                                                 : _tempPath;
                        tmpFileName = tmpFileName + "\\" + ZlpPathHelper.GetFileName(path);
                        int counter = 2;

                        // Name clashes are avoided by adding the counter before the extension, so
                        // "a.db" becomes "a2.db" and then "a23.db", because the counter is added
                        // to the latest name.
                        while (ZlpIOHelper.FileExists(tmpFileName))
                        {
                            tmpFileName = ZlpPathHelper.GetDirectoryName(tmpFileName) + "\\"
                                          + ZlpPathHelper.GetFileNameWithoutExtension(tmpFileName) + counter +
                                          ZlpPathHelper.GetExtension(tmpFileName);
                            counter++;
                        }

                        ZlpIOHelper.CopyFile(path, tmpFileName, false);
                        string md5 = CalculateMd5(tmpFileName, false);

                        try
                        {
                            // The copy is deleted after hashing. A delete failure is only logged,
                            // and the hash is still returned.
                            ZlpIOHelper.DeleteFile(tmpFileName);
                        }
                        catch (Exception ex)
                        {
                            Log(LogType.FileAndConsole, "CalculateMD5 (" + tmpFileName + " delete) Error " + ex.Message + " " + ex.StackTrace);
                        }
                        return md5;
                    }
                    catch (Exception ex)
                    {
                        Log(LogType.FileAndConsole, "CalculateMD5 Error " + ex.Message + " " + ex.StackTrace);
                    }
                }

                return "";
            }
        }

        /// <summary>
        /// CalculateSha1
        /// </summary>
        /// <param name="path"></param>
        /// <param name="tryCopy"></param>
        /// <returns></returns>
        private string CalculateSha1(string path, bool tryCopy = true)
        {
            // Same copy-and-retry scheme as CalculateMd5, but the result is the SHA-1 as
            // upper-case hex without dashes.
            try
            {
                using (FileStream file = ZlpIOHelper.OpenRead(path))
                {
                    var sha1 = new SHA1CryptoServiceProvider();
                    byte[] retVal = sha1.ComputeHash(file);

                    string sSha1 = BitConverter.ToString(retVal).Replace("-", string.Empty);

                    return sSha1;
                }
            }
            catch
            {
                if (tryCopy)
                {
                    try
                    {
                        string tmpFileName = string.IsNullOrEmpty(_tempPath)
                                                 ? CreateTempPath(ProductManager.GetTempPath(),
                                                                  ProductManager.ProductHandle)
                                                 : _tempPath;
                        tmpFileName = tmpFileName + "\\" + ZlpPathHelper.GetFileName(path);
                        int counter = 2;

                        while (ZlpIOHelper.FileExists(tmpFileName))
                        {
                            tmpFileName = ZlpPathHelper.GetDirectoryName(tmpFileName) + "\\"
                                          + ZlpPathHelper.GetFileNameWithoutExtension(tmpFileName) + counter +
                                          ZlpPathHelper.GetExtension(tmpFileName);
                            counter++;
                        }

                        ZlpIOHelper.CopyFile(path, tmpFileName, false);

                        string sha1 = CalculateSha1(tmpFileName, false);

                        try
                        {
                            ZlpIOHelper.DeleteFile(tmpFileName);
                        }
                        catch (Exception ex)
                        {
                            Log(LogType.FileAndConsole, "CalculateSHA1 (" + tmpFileName + " delete) Error " + ex.Message + " " + ex.StackTrace);
                        }
                        return sha1;
                    }
                    catch (Exception ex)
                    {
                        Log(LogType.FileAndConsole, "CalculateSHA1 Error " + ex.Message + " " + ex.StackTrace);
                    }
                }

                return "";
            }
        }

        /// <summary>
        /// CalculateCrc32
        /// </summary>
        /// <param name="path"></param>
        /// <param name="tryCopy"></param>
        /// <returns></returns>
        private string CalculateCrc32(string path, bool tryCopy = true)
        {
            // Same copy-and-retry scheme as CalculateMd5. The result is the bytes of
            // Crc32.CrcValueArr as upper-case hex without dashes.
            try
            {
                using (FileStream file = ZlpIOHelper.OpenRead(path))
                {
                    var crc32 = new Crc32();

                    crc32.ComputeHash(file);
                    byte[] retVal = crc32.CrcValueArr;

                    string sCrc32 = BitConverter.ToString(retVal).Replace("-", string.Empty);

                    return sCrc32;
                }
            }
            catch
            {
                if (tryCopy)
                {
                    try
                    {
                        string tmpFileName = string.IsNullOrEmpty(_tempPath)
                                                 ? CreateTempPath(ProductManager.GetTempPath(),
                                                                  ProductManager.ProductHandle)
                                                 : _tempPath;
                        tmpFileName = tmpFileName + "\\" + ZlpPathHelper.GetFileName(path);
                        int counter = 2;

                        while (ZlpIOHelper.FileExists(tmpFileName))
                        {
                            tmpFileName = ZlpPathHelper.GetDirectoryName(tmpFileName) + "\\"
                                          + ZlpPathHelper.GetFileNameWithoutExtension(tmpFileName) + counter +
                                          ZlpPathHelper.GetExtension(tmpFileName);
                            counter++;
                        }

                        ZlpIOHelper.CopyFile(path, tmpFileName, false);
                        string crc32 = CalculateCrc32(tmpFileName, false);

                        try
                        {
                            ZlpIOHelper.DeleteFile(tmpFileName);
                        }
                        catch (Exception ex)
                        {
                            Log(LogType.FileAndConsole, "CalculateCRC32 (" + tmpFileName + " delete) Error " + ex.Message + " " + ex.StackTrace);
                        }
                        return crc32;
                    }
                    catch (Exception ex)
                    {
                        Log(LogType.FileAndConsole, "CalculateCRC32 Error " + ex.Message + " " + ex.StackTrace);
                    }
                }

                return "";
            }
        }

        /// <summary>
        /// Each of these properties tests one CmdArgs bit set while the switches were parsed.
        /// </summary>
        private bool IsDemoMode
        {
            get { return (CmdFlags & CmdArgs.RunDemo) == CmdArgs.RunDemo; }
        }

        private bool IsSaveToCommonDir
        {
            get { return (CmdFlags & CmdArgs.RecoverToCommonDir) == CmdArgs.RecoverToCommonDir; }
        }

        private bool IsS
        {
            get { return (CmdFlags & CmdArgs.S) == CmdArgs.S; }
        }

        private bool HasPassword
        {
            get { return (CmdFlags & CmdArgs.Pwd) == CmdArgs.Pwd; }
        }

        private bool IsLogPathSet
        {
            get { return (CmdFlags & CmdArgs.LogPath) == CmdArgs.LogPath; }
        }

        private bool IsTempDirSet
        {
            get { return (CmdFlags & CmdArgs.TempDir) == CmdArgs.TempDir; }
        }

        private bool IsReport
        {
            get { return (CmdFlags & CmdArgs.Report) == CmdArgs.Report; }
        }

        private bool IsHash
        {
            get { return (CmdFlags & CmdArgs.Hash) == CmdArgs.Hash; }
        }

        private bool IsReplace
        {
            get { return (CmdFlags & CmdArgs.Replace) == CmdArgs.Replace; }
        }

        /// <summary>
        /// The license found by CheckConsoleLicense, or Service in custom license mode.
        /// </summary>
        public LicenseVersion License
        {
            get
            {
                return _license;
            }
        }

        public ConsoleRecoverer(string[] args)
        {
            // Keeps a private copy of the arguments, because StartRecover later overwrites
            // Arguments[0] with each inline list command.
            Arguments = new string[args.Length];
            for (int i = 0; i < args.Length; i++)
            {
                Arguments[i] = args[i];
            }
        }

        // Fires after init console
        public event EventHandler ConsoleInit;

        public ConsoleResult Initialize()
        {
            // Loads the console strings and logs the product and the dates of the executable and
            // the library DLL. It returns Error_None.
            Logger.Log(LogType.FileOnly, "Initializing...", false);
            InitializeStrings();
            Logger.LogCurrentProduct();
            ProductManager.LogFileDate(Application.ExecutablePath);
            string fullFileName = ProductManager.GetDllName();
            if (!String.IsNullOrEmpty(fullFileName))
            {
                ProductManager.LogFileDate(fullFileName);
            }
            Logger.Log(LogType.FileOnly, "Initialized", false);

            return ConsoleResult.Error_None;
        }

        private void Log(LogType type, string text)
        {
            // Adds a class prefix. Any exception from the logger is swallowed, so a logging
            // failure cannot stop recovery.
            try
            {
                Logger.Log(type, String.Format("[ConsoleRecoverer]{0}", text), false);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Get commands from file
        /// </summary>
        /// <param name="curParamInd"></param>
        protected void GetCommandList(ref int curParamInd)
        {
            // The entries come from UGStartup.ListParamList. Whitespace and trailing commas are
            // trimmed, since empty trim arrays mean whitespace. Each entry is a full argument line
            // parsed later by StartRecover.
            foreach (var command in UGStartup.ListParamList)
            {
                string sName = command;
                sName = sName.TrimStart(new char[] {});
                sName = sName.TrimEnd(new char[] {});
                sName = sName.TrimEnd(new[] { ',' });

                _commandList.Add(sName);
            }

            // Moves past the /list argument so the output path is read from the next one.
            curParamInd++;
        }

        /// <summary>
        /// Get paths to files from file
        /// </summary>
        /// <param name="fileListPath"></param>
        /// <param name="curParamInd"></param>
        protected void GetFilesFromFile(string fileListPath, ref int curParamInd)
        {
            // One path per line, with quotes removed. Paths that do not exist are skipped and
            // added to a warning that WriteStartMessages prints. The first such path also loads
            // the warning heading.
            StreamReader reader = ZlpIOHelper.GetStreamReader(fileListPath);
            while (!reader.EndOfStream)
            {
                string path = reader.ReadLine();
                path = path.Replace("\"", "");
                if (!ZlpIOHelper.FileExists(path))
                {
                    if (_fileNotFoundWarningMessage == "")
                    {
                        _fileNotFoundWarningMessage = ProductManager.ReadResource("App/Strings/CommandLine/Errors/FileNotFoundWarning");
                    }
                    _fileNotFoundWarningMessage = _fileNotFoundWarningMessage + "\n\t" + path;
                    continue;
                }
                FilePaths.Add(path);
            }
            reader.Close();

            curParamInd++;
        }

        /// <summary>
        /// Get FileMask
        /// </summary>
        /// <param name="fileMask"></param>
        /// <param name="curParamInd"></param>
        /// <returns></returns>
        protected ConsoleResult GetFileMask(string fileMask, ref int curParamInd)
        {
            //Gets Source type
            int result = GetCommandType(ref SourceType, fileMask, true);
            // GetCommandType returns 1 when the folder does not exist and 2 when a named source
            // file does not exist.
            if (result == 1)
            {
                return ConsoleResult.Error_FileDirNotExist;
            }
            if (result == 2)
            {
                return ConsoleResult.Error_FileDoesntExist;
            }
            // The source counts as a parameter for the library check, with the raw argument as
            // both key and value.
            CmdFlags |= CmdArgs.FileMaskPath;
            ParamInfosList.Add(new ParamInfo { key = fileMask, value = fileMask });

            curParamInd++;

            return ConsoleResult.Error_None;
        }

        /// <summary>
        /// Get command type - file, dir or mask
        /// </summary>
        /// <param name="type"></param>
        /// <param name="fileMask"></param>
        /// <param name="needSetRootAndMask"></param>
        /// <returns></returns>
        protected int GetCommandType(ref CommandType type, string fileMask, bool needSetRootAndMask)
        {
            // Splits the argument at the last separator into a root, which must exist, and a name
            // part. "C:\data\" gives Dir, "C:\data\*.db" gives Mask, and an existing
            // "C:\data\a.db" gives File and is added to FilePaths. For a destination, any other
            // name gives File whether or not it exists.
            Log(LogType.FileOnly, "GetCommandType filemask = " + fileMask);
            if (fileMask == null)
            {
                return 0;
            }
            int lastSlashPosition = fileMask.LastIndexOf(Path.DirectorySeparatorChar);
            string root = fileMask.Substring(0, lastSlashPosition + 1);
            Log(LogType.FileOnly, "GetCommandType fileRoot = " + root);
            if (!ZlpIOHelper.DirectoryExists(root))
            {
                return 1;
            }

            string mask = fileMask.Substring(lastSlashPosition + 1);

            if (mask == "")
            {
                type = CommandType.Dir;
            }
            else if (mask.LastIndexOf(@"*") != -1)
            {
                type = CommandType.Mask;
            }
            else if (needSetRootAndMask && ZlpIOHelper.FileExists(fileMask))
            {
                mask = "";
                type = CommandType.File;
                FilePaths.Add(fileMask);
            }
            else if (!needSetRootAndMask)
            {
                type = CommandType.File;
            }
            else
            {
                // An unmatched source name that is neither a wildcard nor an existing file makes
                // the method return 2.
                return 2;
            }

            // Only source parsing stores FileRoot and _fileMask. Destination parsing only sets the
            // type.
            if (needSetRootAndMask)
            {
                FileRoot = root;
                _fileMask = mask;
            }

            return 0;
        }

        /// <summary>
        /// Without /s or /sflat only the root folder is listed, with the mask or all files. With
        /// either switch all subfolders are searched, using "*.*" when there is no mask.
        /// </summary>
        private ConsoleResult GetFilesFromMask(bool rcsParamSet)
        {
            ZlpFileInfo[] files;
            if (!rcsParamSet)
            {
                files = _fileMask != "" ? ZlpIOHelper.GetFiles(FileRoot, _fileMask) : ZlpIOHelper.GetFiles(FileRoot);
            }
            else
            {
                files = ZlpIOHelper.GetFiles(FileRoot, _fileMask != "" ? _fileMask : "*.*", SearchOption.AllDirectories);
            }

            // A folder or mask that matches nothing is an error, which ShowError reports with
            // FileRoot.
            if (files.Length == 0)
            {
                return ConsoleResult.Error_FileDirIsEmpty;
            }

            foreach (var fileInfo in files)
            {
                FilePaths.Add(fileInfo.FullName);
            }

            return ConsoleResult.Error_None;
        }

        private ConsoleResult ProcessSfParam()
        {
            // Single-file output accepts exactly one input file.
            if (FilePaths.Count > 1)
            {
                return ConsoleResult.Error_SfManyFiles;
            }

            string pathExt = ZlpPathHelper.GetExtension(OutputPath);
            if (!string.IsNullOrEmpty(pathExt))
            {
                pathExt = pathExt.Substring(1);
            }

            // The extension list is looked up for the product that handles the file, which is
            // detected here the same way as during recovery, falling back to the application's own
            // handle.
            string productHandle = ProductManager.InternalProductHandle;

            if (FilePaths != null && FilePaths.Count > 0)
            {
                var rec = new FileToRecover(FilePaths[0]);
                DetectFileRecoveryProduct(ref rec, _inputFormat);

                if (rec.RecoveryProduct != null && !string.IsNullOrEmpty(rec.RecoveryProduct.Handle))
                {
                    productHandle = rec.RecoveryProduct.Handle;
                }
            }
            
            string res;
            // The resource lists allowed output extensions separated by ";". A missing resource or
            // "-" means the product cannot write to a chosen file.
            if (!ProductManager.ReadResource("App/Strings/CommandLine/FileOutput/" + productHandle, out res) ||
                res == "-")
            {
                return ConsoleResult.Error_FileOutputSFError;
            }

            string[] extensions = res.Split(new[] { ';' });

            // extNotFound is set true when a listed extension matches. Without a match, the first
            // listed extension replaces the given one, so "x.txt" with list "abc;def" becomes
            // "x.abc" and a notice is flagged.
            if (!string.IsNullOrEmpty(pathExt))
            {
                bool extNotFound = false;
                foreach (string sExtension in extensions)
                {
                    if (String.Compare(pathExt, sExtension, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        extNotFound = true;
                    }
                }
                if (!extNotFound)
                {
                    _notSupportedExtensionSet = true;
                    OutputPath = OutputPath.Remove(OutputPath.LastIndexOf("."));
                    OutputPath = OutputPath + "." + extensions[0];
                }
                else
                {
                    _outputFormat = pathExt;
                }
            }
            else
            {
                // A destination without an extension that ends in a separator has no file name and
                // is rejected. Otherwise the first listed extension is appended.
                if (OutputPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    return ConsoleResult.Error_FileOutputSFNoFilename;
                }

                //file doesn't have extention 
                _notSupportedExtensionSet = true;
                OutputPath = OutputPath + "." + extensions[0];
            }

            return ConsoleResult.Error_None;
        }

        //function for check whether files locked by other process or not
        private bool IsFileLocked(string filePath)
        {
            // Any failure to open the file for reading counts as locked.
            try
            {
                using (ZlpIOHelper.OpenRead(filePath))
                {
                    return false;
                }
            }
            catch
            {
                return true;
            }
        }

        protected void FireConsoleInitEvent()
        {
            if (ConsoleInit != null)
            {
                ConsoleInit(this, null);
            }
        }

        protected ConsoleResult PrepareParams(ref string[] prms, bool initConsole, ref int curParamInd)
        {
            // Handles the source and destination arguments. curParamInd is left on the first
            // argument after them, where ProcessParams stops its backward scan.
            if (prms.Length == 0)
            {
                return ConsoleResult.Error_CommandLineNotSupported;
            }

            // Only the first parse sets up the console, raises ConsoleInit and, outside custom and
            // demo licensing, checks product expiry. Reparsing inline list commands passes false.
            if (initConsole)
            {
                InitConsole();
                FireConsoleInitEvent();
                if (!ProductManager.UseCustomLicenseMode && _license != LicenseVersion.Demo)
                {
                    KeyWorker.CheckProductExpire(ProductManager.InternalProductHandle, KeyWorker.ProductDays, false);
                }
            }

            // Help is recognized only when it is the only argument.
            if (prms.Length == 1 && Array.IndexOf(HelpParams, prms[0]) != -1)
            {
                return ConsoleResult.Error_Help;
            }

            // "/list" must be followed by one separator character and then either "{" for an
            // inline command list or a file path, so "/list:C:\files.txt" reads paths from
            // "C:\files.txt". ListType 0 marks the inline form and 1 the file form.
            if (Arguments[0].IndexOf(ListParam) != -1)
            {
                SourceType = CommandType.List;
                if (Arguments[0].Length <= ListParam.Length + 1)
                    return ConsoleResult.Error_FileListDoesntExist;
                if (Arguments[0][ListParam.Length + 1] == '{')
                {
                    GetCommandList(ref curParamInd);
                    ListType = 0;
                }
                else
                {
                    prms[0] = prms[0].Remove(0, ListParam.Length + 1);
                    string fileListPath = prms[0];
                    if (!ZlpIOHelper.FileExists(fileListPath))
                    {
                        return ConsoleResult.Error_FileListDoesntExist;
                    }
                    if (!CheckFilelistType(fileListPath))
                    {
                        return ConsoleResult.Error_WrongFileListType;
                    }

                    // A list file that exists but yields no existing paths is treated as the wrong
                    // list type.
                    GetFilesFromFile(prms[0], ref curParamInd);
                    if (FilePaths.Count == 0)
                    {
                        return ConsoleResult.Error_WrongFileListType;
                    }
                    ListType = 1;
                }
            }
            else
            {
                string fileMask = prms[0];
                ConsoleResult res = GetFileMask(fileMask, ref curParamInd);
                if (res == ConsoleResult.Error_FileDirNotExist || res == ConsoleResult.Error_FileDoesntExist)
                {
                    return res;
                }
            }

            // The next argument counts as a switch when it starts with "/" and has no separator
            // before the first '=' or ':', as in "/temp=C:\t". In that case, and when there is
            // only one argument, the output defaults to the source root. List sources instead
            // refresh the output per file, starting with the first listed file's folder.
            if (prms.Length == 1 || (prms[curParamInd].StartsWith("/") && prms[curParamInd].Split('=', ':')[0].IndexOf(Path.DirectorySeparatorChar, 1) == -1))
            {
                if (SourceType != CommandType.List)
                {
                    OutputPath = FileRoot;
                }
                else
                {
                    NeedRefreshOutputPath = true;
                    if (ListType == 1)
                    {
                        OutputPath = ZlpPathHelper.GetDirectoryName(FilePaths[0]);
                    }
                }
            }
            else
            {
                OutputPath = prms[curParamInd];
                curParamInd++;
            }

            // The destination type is parsed without touching FileRoot or FilePaths.
            GetCommandType(ref DestinationType, OutputPath, false);

            if (SourceType == CommandType.File && DestinationType == CommandType.File)
            {
                SingleFile = true;
            }

            // Outside file-to-file mode the output folder is passed to the library as a parameter.
            if (!SingleFile)
            {
                CmdFlags |= CmdArgs.OutputDir;
                ParamInfosList.Add(new ParamInfo { key = OutputPath, value = OutputPath });
            }

            // Rejected combinations are: no source type, a folder or mask copied to a single file,
            // and a wildcard destination.
            if (SourceType == 0 ||
                ((SourceType == CommandType.Dir || SourceType == CommandType.Mask) &&
                 DestinationType == CommandType.File) ||
                DestinationType == CommandType.Mask)
            {
                return ConsoleResult.Error_BadCombination;
            }
            return ConsoleResult.Error_None;
        }

        protected ConsoleResult ProcessParams(ref string[] prms, ref int curParamInd)
        {
            bool invalideLogParametrMsg = false;
            bool reportParamSet = false;
            bool hashParamSet = false;
            bool fiParamSet = false;
            bool preParamSet = false;
            bool postParamSet = false;

            // Switches are scanned from last to first. For /fi, /report, /hash, /pre and /post,
            // only the rightmost valid occurrence is used, and error messages for invalid ones
            // print only for the leftmost, because an occurrence further left suppresses them.
            Console.WriteLine(_welcomeText + ProductManager.ProductName + Environment.NewLine);

            for (int i = prms.Length - 1; i >= curParamInd; i--)
            {
                if (prms[i].ToLower() == SParam)
                {
                    // Subfolder switches make no sense for a single source file and end parsing
                    // with an error.
                    if (SingleFile || SourceType == CommandType.File)
                    {
                        return ConsoleResult.Error_BadCombinationSparam;
                    }
                    CmdFlags |= CmdArgs.S;
                    ParamInfosList.Add(new ParamInfo { key = SParam, value = SParam });
                }
                else if (prms[i].ToLower() == SflatParam)
                {
                    if (SingleFile || SourceType == CommandType.File)
                    {
                        return ConsoleResult.Error_BadCombinationSflatparam;
                    }
                    CmdFlags |= CmdArgs.Sflat;
                    ParamInfosList.Add(new ParamInfo { key = SflatParam, value = SflatParam });
                }
                else if (prms[i].ToLower() == CommonDirParam)
                {
                    // /c is ignored for file-to-file mode. For other modes it is applied only when
                    // the product has a FileOutput resource, and otherwise a warning is printed.
                    if (SingleFile == false)
                    {
                        string res = ProductManager.ReadResourceDefault("App/Strings/CommandLine/FileOutput/" + ProductManager.InternalProductHandle, "-");
                        if (res == "-")
                        {
                            string name = ProductManager.ProductName;
                            Console.WriteLine(string.Format(_commonDirNotSupportedWarning, name) + Environment.NewLine);
                        }
                        else
                        {
                            CmdFlags |= CmdArgs.RecoverToCommonDir;
                            ParamInfosList.Add(new ParamInfo { key = CommonDirParam, value = CommonDirParam });
                        }
                    }
                }
                else if (prms[i] == DemoParam)
                {
                    CmdFlags |= CmdArgs.RunDemo;
                    ParamInfosList.Add(new ParamInfo { key = DemoParam, value = DemoParam });
                }
                else if (prms[i].ToLower().StartsWith(PwdParam))
                {
                    // "/pwd" needs a value after one separator character, so "/pwd=abc" stores
                    // "abc". Without a value only a message is printed.
                    if (prms[i].Length <= PwdParam.Length + 1)
                    {
                        string textPwdBadFormat =
                            ProductManager.ReadResource("App/Strings/CommandLine/Errors/InvalidePasswordParameter");

                        Console.WriteLine(textPwdBadFormat);
                    }
                    else
                    {
                        CmdFlags |= CmdArgs.Pwd;
                        _pass = prms[i].Substring(PwdParam.Length + 1);
                        ParamInfosList.Add(new ParamInfo { key = PwdParam, value = _pass });
                    }
                }
                else if (prms[i].ToLower().StartsWith(LogParam))
                {
                    // The log folder itself comes from Logger.LogParameterPath, which is set
                    // elsewhere.
                    ProcessLogParam(ref invalideLogParametrMsg);
                }
                else if (prms[i].ToLower().StartsWith(FiParam))
                {
                    if (!fiParamSet)
                    {
                        bool multipleParam = false;
                        // Looks for another /fi further left. If there is one, this occurrence
                        // does not print its own error.
                        if (i > curParamInd)
                        {
                            for (int j = i - 1; j >= curParamInd; j--)
                            {
                                if (prms[j].ToLower().StartsWith(FiParam))
                                {
                                    multipleParam = true;
                                    break;
                                }
                            }
                        }

                        ProcessFiParam(prms[i], ref fiParamSet, multipleParam);
                    }
                }
                else if (prms[i].ToLower().StartsWith(ReplaceParam))
                {
                    string res = ProductManager.ReadResourceDefault("App/Strings/CommandLine/FileOutput/" + ProductManager.InternalProductHandle, "-");
                    if (res == "-")
                    {
                        string repText = Resources.CommandLine.ParametrNotSupport;
                        Console.WriteLine(repText, ProductManager.ProductName, ReplaceParam);
                    }
                    else
                    {
                        CmdFlags |= CmdArgs.Replace;
                        ParamInfosList.Add(new ParamInfo { key = ReplaceParam, value = ReplaceParam });
                    }
                }
                else if (prms[i].ToLower().StartsWith(TdParam))
                {
                    // A /temp folder that cannot be created stops parsing with
                    // Error_TempDirDoesntExist.
                    if (!ProcessTdParam(prms[i]))
                    {
                        return ConsoleResult.Error_TempDirDoesntExist;
                    }
                }
                else if (prms[i].ToLower().StartsWith(FnParam))
                {
                    string repText = Resources.CommandLine.ParametrNotSupport;
                    Console.WriteLine(repText, ProductManager.ProductName, FnParam);
                }
                else if (prms[i].ToLower().StartsWith(DnParam))
                {
                    ProcessDnParam(prms[i]);
                }
                else if (prms[i].ToLower().StartsWith(PreParam))
                {
                    if (!preParamSet)
                    {
                        // Pre and post commands come from UGStartup lists, not from this
                        // argument's text.
                        ParsePrePostParams(PreParam, UGStartup.PreParamList, ref _preTypes, ref _prePath, ref preParamSet);
                    }
                }
                else if (prms[i].ToLower().StartsWith(PostParam))
                {
                    if (!postParamSet)
                    {
                        ParsePrePostParams(PostParam, UGStartup.PostParamList, ref _postTypes, ref _postPath, ref postParamSet);
                    }
                }
                else if (prms[i].ToLower().StartsWith(ReportParam))
                {
                    if (!reportParamSet)
                    {
                        bool multipleParam = false;
                        if (i > curParamInd)
                        {
                            for (int j = i - 1; j >= curParamInd; j--)
                            {
                                if (prms[j].ToLower().StartsWith(ReportParam))
                                {
                                    multipleParam = true;
                                    break;
                                }
                            }
                        }

                        ProcessReportParam(prms[i], ref reportParamSet, multipleParam);
                    }
                }
                else if (prms[i].ToLower().StartsWith(HashParam))
                {
                    if (!hashParamSet)
                    {
                        bool multipleParam = false;
                        if (i > curParamInd)
                        {
                            for (int j = i - 1; j >= curParamInd; j--)
                            {
                                if (prms[j].ToLower().StartsWith(HashParam))
                                {
                                    multipleParam = true;
                                    break;
                                }
                            }
                        }

                        ProcessHashParam(prms[i], ref hashParamSet, multipleParam);
                    }
                }
                else if (prms[i].ToLower().StartsWith(DataFormatParam))
                {
                    string repText;
                    if (prms[i].Length <= DataFormatParam.Length + 1)
                    {
                        repText =
                            ProductManager.ReadResource("App/Strings/CommandLine/Errors/InvalideDateFormatParametr");
                        Console.WriteLine(repText);
                    }
                    else
                    {
                        repText = Resources.CommandLine.ParametrNotSupport;
                        Console.WriteLine(repText, ProductManager.ProductName, DataFormatParam);
                    }
                }
                else if (prms[i].ToLower().StartsWith(CaseInfo))
                {
                    try
                    {
                        // The value starts after one separator character. A too-short argument
                        // throws, and that is logged. A path to a missing file is ignored.
                        string caseInfoPath = prms[i].Substring(CaseInfo.Length + 1);
                        if (ZlpIOHelper.FileExists(caseInfoPath))
                        {
                            _caseInfo = caseInfoPath;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log(LogType.FileAndConsole, "CheckCmdParams CaseInfo Error " + ex.Message + " " + ex.StackTrace);
                    }
                }
                else if (prms[i].ToLower().StartsWith(ForceTimeout))
                {
                    ProcessForceTimeoutParam(prms[i]);
                }
                else if (prms[i].ToLower().StartsWith(OutEncoding))
                {
                    ProcessOutEncodingaParam(prms[i]);
                }
                else if (prms[i].ToLower().StartsWith(SingleReport))
                {
                    ProcessSingleReportParam(prms[i]);
                }
                else if (prms[i].ToLower().StartsWith(ReadOnly))
                {
                    //before call context menu service always set /readonly param, console recoverer should skip it
                }
                else
                {
                    // Any other argument stops parsing. It is kept in ErrorParameter so ShowError
                    // can name it.
                    ErrorParameter = prms[i];
                    return ConsoleResult.Error_BadParametr;
                }
            }

            // Folder and mask sources are expanded into FilePaths only after the switches, so /s
            // and /sflat are known.
            if (Arguments[0].IndexOf(ListParam) == -1 && SourceType != CommandType.File)
            {
                bool sParamSet = (CmdFlags & CmdArgs.S) == CmdArgs.S;
                bool sflatParamSet = ((CmdFlags & CmdArgs.Sflat) == CmdArgs.Sflat);
                ConsoleResult res = GetFilesFromMask(sParamSet || sflatParamSet);
                if (res != ConsoleResult.Error_None)
                {
                    return res;
                }
            }

            if (SingleFile)
            {
                ConsoleResult res = ProcessSfParam();
                if (res != ConsoleResult.Error_None)
                {
                    return res;
                }
            }

            return ConsoleResult.Error_None;
        }

        private void ProcessLogParam(ref bool invalideLogParametrMsg)
        {
            // Only the first valid /log counts. Without a usable path, one message shows the
            // default log folder and the flag stays clear.
            if ((CmdFlags & CmdArgs.LogPath) == CmdArgs.LogPath)
            {
                return;
            }

            if (string.IsNullOrEmpty(Logger.LogParameterPath))
            {
                if (!invalideLogParametrMsg)
                {
                    string invLogText =
                            ProductManager.ReadResource("App/Strings/CommandLine/Errors/InvalideLogParametr");

                    string ss = ZlpPathHelper.GetDirectoryName(Logger.LogFile);
                    ss = ss.TrimEnd(new[] {Path.DirectorySeparatorChar});
                    ss += Path.DirectorySeparatorChar;

                    invLogText = string.Format(invLogText, LogParam, ss);
                    Console.WriteLine(invLogText);
                    invalideLogParametrMsg = true;
                }
            }
            else
            {
                string logPath = Logger.LogParameterPath;
                if (!logPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    logPath += Path.DirectorySeparatorChar;
                }
                // For example, "C:\logs" gives "C:\logs\" plus the product handle plus "_log.log".
                _logPath = logPath + ProductManager.InternalProductHandle + "_log.log";

                CmdFlags |= CmdArgs.LogPath;
                ParamInfosList.Add(new ParamInfo { key = LogParam, value = _logPath });
            }
        }

        private void ProcessFiParam(string param, ref bool fiParamSet, bool multipleParam)
        {
            // The value starts after one separator character. Apart from FiAuto, it must appear as
            // a substring in the FileInput resource list. An invalid value is dropped, with a
            // message only when no other /fi exists further left.
            string format = param.Substring(FiParam.Length + 1);
            if (format != FiAuto)
            {
                string ext = ProductManager.ReadResourceDefault("App/Strings/CommandLine/FileInput", "-");
                if (ext.IndexOf(format) == -1)
                {
                    if (!multipleParam)
                    {
                        string fiBadFormatStr = Resources.CommandLine.FiBadFormat;
                        fiBadFormatStr = String.Format(fiBadFormatStr, ProductManager.ProductName);
                        Console.WriteLine(fiBadFormatStr);
                    }
                    return;
                }
            }

            fiParamSet = true;
            _inputFormat = format;
            CmdFlags |= CmdArgs.InputFormat;
            ParamInfosList.Add(new ParamInfo { key = FiParam, value = format });
        }

        private bool ProcessTdParam(string param)
        {
            // A bare /temp only prints which default temp folder will be used and returns true, so
            // recovery goes on with that default.
            if (param.Length <= TdParam.Length + 1)
            {
                string invTmpText =
                    ProductManager.ReadResource("App/Strings/CommandLine/Errors/InvalideTempParametr");

                string temppath = CreateTempPath(ProductManager.GetTempPath(), ProductManager.ProductHandle);
                if (!temppath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    temppath += Path.DirectorySeparatorChar;
                }

                invTmpText = String.Format(invTmpText, TdParam, temppath);
                Console.WriteLine(invTmpText);
                return true;
            }

            // A missing folder is created. Returns false only when that creation fails.
            string tempPath = param.Substring(TdParam.Length + 1);
            if (!ZlpIOHelper.DirectoryExists(tempPath))
            {
                try
                {
                    ZlpIOHelper.CreateDirectory(tempPath);
                }
                catch
                {
                    return false;
                }
            }

            _tempPath = tempPath;

            CmdFlags |= CmdArgs.TempDir;
            ParamInfosList.Add(new ParamInfo { key = TdParam, value = _tempPath });

            return true;
        }

        private void ProcessDnParam(string param)
        {
            // "/dn=" passes the length test but leaves an empty value, which ParsFnParam rejects,
            // so the message is printed. On failure the earlier mask and types are put back.
            if (param.Length > DnParam.Length)
            {
                var origParametr = param.Remove(0, DnParam.Length + 1);
                var origMask = DnMask;
                var origTypes = DnTypes;

                DnMask = "";
                DnTypes = new List<string>();

                bool result = ParsFnParam(origParametr, ref DnMask, ref DnTypes);

                if (!result)
                {
                    string message = Resources.CommandLine.InvalideParametrValue;
                    message = String.Format(message, DnParam);
                    Console.WriteLine(message);
                    DnMask = origMask;
                    DnTypes = origTypes;
                }
                else
                {
                    // A parsed mask is cleaned with GetValidFileName before DnMaskSet marks it as
                    // given.
                    DnMask = CommonUtils.GetValidFileName(DnMask);
                    DnMaskSet = true;
                }
            }
            else
            {
                string message = Resources.CommandLine.InvalideParametrValue;
                message = String.Format(message, DnParam);
                Console.WriteLine(message);
            }
        }

        private void ProcessReportParam(string param, ref bool reportParamSet, bool multipleParam)
        {
            // A bare "/report" sets the flag with no kinds, so plain is used. "/report=xml,html"
            // adds both kinds by substring test. A "/report=" value with no known kind prints a
            // warning naming plain as the default.
            bool needWrongOutputMessage = param.StartsWith(ReportParam + "=");

            if (param.Contains(ReportPlain))
            {
                _reportTypes.Add(ReportPlain);
                needWrongOutputMessage = false;
            }
            if (param.Contains(ReportXml))
            {
                _reportTypes.Add(ReportXml);
                needWrongOutputMessage = false;
            }
            if (param.Contains(ReportHtml))
            {
                _reportTypes.Add(ReportHtml);
                needWrongOutputMessage = false;
            }
            if (!needWrongOutputMessage)
            {
                reportParamSet = true;
            }
            if (needWrongOutputMessage && !multipleParam)
            {
                string builder = Resources.CommandLine.InvalideParametrDefaultValue;
                builder = String.Format(builder, ReportParam, ReportPlain);
                Console.WriteLine(builder);
            }
            // The flag is set when a kind was found, or when this is the only /report. An invalid
            // value with another /report further left is skipped, and the scan then tries that
            // other one.
            if (reportParamSet || !multipleParam)
            {
                CmdFlags |= CmdArgs.Report;
                ParamInfosList.Add(new ParamInfo { key = ReportParam, value = param });
            }
        }

        private void ProcessHashParam(string param, ref bool hashParamSet, bool multipleParam)
        {
            // Same rules as ProcessReportParam: a bare "/hash" or an unknown value falls back to
            // MD5, and kinds are found by substring.
            bool needWrongOutputMessage = param.StartsWith(HashParam + "=");

            if (param.Contains(HashMd5))
            {
                _hashTypes.Add(HashMd5);
                needWrongOutputMessage = false;
            }
            if (param.Contains(HashSha1))
            {
                _hashTypes.Add(HashSha1);
                needWrongOutputMessage = false;
            }
            if (param.Contains(HashCrc32))
            {
                _hashTypes.Add(HashCrc32);
                needWrongOutputMessage = false;
            }
            if (!needWrongOutputMessage)
            {
                hashParamSet = true;
            }
            if (needWrongOutputMessage && !multipleParam)
            {
                string builder = Resources.CommandLine.InvalideParametrDefaultValue;
                builder = String.Format(builder, HashParam, HashMd5);
                Console.WriteLine(builder);
            }
            if (hashParamSet || !multipleParam)
            {
                CmdFlags |= CmdArgs.Hash;
                ParamInfosList.Add(new ParamInfo { key = HashParam, value = param });
            }
        }

        private void ProcessOutEncodingaParam(string param)
        {
            // Only "/encoding=ansi", in any letter case, has an effect. Other values are ignored
            // silently.
            if (param.Length >= OutEncoding.Length + 1)
            {
                string format = param.Substring(OutEncoding.Length + 1);
                if (format.ToLower().Equals("ansi"))
                {
                    _isAnsiOutEncoding = true;
                }
            }
        }

        private void ProcessForceTimeoutParam(string param)
        {
            try
            {
                // "/forcetimeout=30" gives 30 seconds. A non-number or a value of zero or less
                // prints a message and keeps the previous value.
                int timeout = Convert.ToInt32(param.Substring(ForceTimeout.Length + 1));
                if (timeout > 0)
                {
                    _forceTimeout = timeout;
                }
                else
                {
                    Console.WriteLine(Resources.CommandLine.ForceTimeBadFormat);
                }
            }
            catch
            {
                Console.WriteLine(Resources.CommandLine.ForceTimeBadFormat);
            }
        }

        private void ProcessSingleReportParam(string param)
        {
            // A bare /singlereport uses the output path. A given path must be absolute and already
            // in normal form, because it must equal GetFullPath of itself. So "reports" is
            // rejected with a warning and falls back to the output path.
            if (param.Length == SingleReport.Length)
            {
                _singleReportPath = OutputPath;
            }
            else
            {
                string reportPath = param.Substring(SingleReport.Length + 1);
                bool pathIsCorrect = true;
                if (string.IsNullOrEmpty(reportPath) || reportPath != ZlpPathHelper.GetFullPath(reportPath))
                {
                    pathIsCorrect = false;
                }
                else
                {
                    // A valid path that does not exist is created. If creation fails it is logged,
                    // and the existence test below then falls back to the output path.
                    if (!ZlpIOHelper.DirectoryExists(reportPath))
                    {
                        try
                        {
                            ZlpIOHelper.CreateDirectory(reportPath);
                        }
                        catch (Exception ex)
                        {
                            Log(LogType.FileAndConsole, "ProcessSingleReportParam error. " + ex.Message + " " + ex.StackTrace);
                        }
                    }
                }

                if (pathIsCorrect && ZlpIOHelper.DirectoryExists(reportPath))
                {
                    _singleReportPath = reportPath;
                }
                else
                {
                    _singleReportPath = OutputPath;
                    string warningMsg = ProductManager.ReadResource("App/Strings/CommandLine/Errors/SingleReportWarning");
                    warningMsg = String.Format(warningMsg, SingleReport, _singleReportPath);
                    Console.WriteLine(warningMsg);
                }
            }
            if (_singleReportPath != null && !_singleReportPath.EndsWith(@"\"))
            {
                _singleReportPath += @"\";
            }
            _isSingleReport = true;
        }

        /// <summary>
        /// Checks the command line parameters
        /// </summary>
        public virtual ConsoleResult CheckCmdParams(bool initConsole)
        {
            // Parses a copy, because PrepareParams edits prms[0] when it strips the /list prefix.
            var tmpParams = new string[Arguments.Length];
            Array.Copy(Arguments, tmpParams, Arguments.Length);

            int curParamInd = 0;

            ConsoleResult res = PrepareParams(ref tmpParams, initConsole, ref curParamInd);
            if (res != ConsoleResult.Error_None)
            {
                return res;
            }

            res = ProcessParams(ref tmpParams, ref curParamInd);
            return res;
        }

        /// <summary>
        /// Parsing FN parameter
        /// </summary>
        /// <param name="parametr"></param>
        /// <param name="mask"></param>
        /// <param name="types"></param>
        /// <returns></returns>
        private bool ParsFnParam(string parametr, ref string mask, ref List<string> types)
        {
            // Turns a pattern with %name% tokens into a format mask with numbered placeholders and
            // a list of token names. "a_%date%_b" gives mask "a_{0}_b" and types ["date"]. An
            // unclosed "%" or an empty "%%" returns false.
            if (string.IsNullOrEmpty(parametr))
            {
                return false;
            }
            int counter = 0;
            while (true)
            {
                int pos = parametr.IndexOf(@"%");
                if (pos == 0)
                {
                    parametr = parametr.Substring(1);
                    pos = parametr.IndexOf(@"%");
                    if (pos == 0 || pos == -1)
                    {
                        return false;
                    }
                    types.Add(parametr.Substring(0, pos));
                    mask = mask + "{" + counter + "}";
                    counter++;

                    // Returns once too little text remains after the closing "%" to continue.
                    if (!(parametr.Length - 1 > pos + 1))
                    {
                        return true;
                    }

                    parametr = parametr.Substring(pos + 1);
                }
                else
                {
                    if (pos == -1)
                    {
                        break;
                    }
                    
                    mask = mask + parametr.Substring(0, pos);
                    parametr = parametr.Substring(pos);
                }

            }

            if (parametr.Length > 0)
            {
                mask = mask + parametr;
            }

            return true;
        }

        /// <summary>
        /// CheckFilelistType
        /// </summary>
        /// <param name="fileList"></param>
        /// <returns></returns>
        protected bool CheckFilelistType(string fileList)
        {
            // Each line, after removing \ / . and :, must still contain a word character. So
            // "C:\a.db" passes, while an empty line or "..." makes the whole list invalid. A read
            // error also returns false.
            try
            {
                var regex = new Regex(@"\w+");
                StreamReader sr = ZlpIOHelper.GetStreamReader(fileList);
                while (!sr.EndOfStream)
                {
                    string fileName = sr.ReadLine();
                    fileName = fileName.Replace(@"\", "");
                    fileName = fileName.Replace(@"/", "");
                    fileName = fileName.Replace(@".", "");
                    fileName = fileName.Replace(@":", "");

                    if (!regex.IsMatch(fileName))
                    {
                        return false;
                    }
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Check and parse pre or post parameter
        /// </summary>
        /// <param name="param"></param>
        /// <param name="type"></param>
        /// <param name="types"></param>
        /// <param name="path"></param>
        /// <param name="paramProcessed"></param>
        private void ParsePrePostParams(string param, List<List<string>> type, ref List<string> types, ref string path, ref bool paramProcessed)
        {
            // Each list entry holds a program path followed by argument strings. Entries are tried
            // from last to first, and the first whose arguments all parse is used. Each argument
            // is split into literal pieces and "%name%" tokens, which keep their percent signs.
            for (int i = type.Count - 1; i >= 0; i--)
            {
                bool canPrePostParam = true;
                types = new List<string>();
                path = type[i][0];
                for (int j = 1; j < type[i].Count; j++)
                {
                    string res = type[i][j];

                    var exceptPattern = false;
                    while (true)
                    {
                        int pos = res.IndexOf(@"%");
                        if (pos == 0)
                        {
                            res = res.Substring(1);
                            pos = res.IndexOf(@"%");
                            // An unclosed or empty token discards the whole entry, leaving path ""
                            // and no types, and the loop moves on to the next earlier entry.
                            if (pos == 0 || pos == -1)
                            {
                                canPrePostParam = false;
                                path = "";
                                types = new List<string>();
                                exceptPattern = true;
                                break;
                            }

                            // For example "-in %sourcefile%" gives the pieces "-in " and
                            // "%sourcefile%".
                            types.Add(@"%" + res.Substring(0, pos + 1));
                            if (res.Length - 1 > pos + 1)
                            {
                                res = res.Substring(pos + 1);
                            }
                            else
                            {
                                exceptPattern = true;
                                break;
                            }
                        }
                        else
                        {
                            if (pos == -1)
                            {
                                break;
                            }
                            
                            types.Add(res.Substring(0, pos));
                            res = res.Substring(pos);
                        }
                    }

                    if (res.Length > 0 && !exceptPattern)
                    {
                        types.Add(res);
                    }

                    if (!canPrePostParam)
                    {
                        break;
                    }
                }

                if (canPrePostParam)
                {
                    paramProcessed = true;
                    break;
                }
            }

            // When no entry parsed, a warning says the switch is ignored. The path stays "", so
            // TryToRecoverFile never starts the command. paramProcessed is still set so a repeated
            // switch is not parsed again.
            if (!paramProcessed)
            {
                paramProcessed = true;
                string textRestore = ProductManager.ReadResource("App/Strings/CommandLine/Errors/ParametrWillBeIgnoring");
                textRestore = string.Format(textRestore, param);
                Console.WriteLine(textRestore);
            }
        }

        /// <summary>
        /// Check console user license
        /// </summary>
        public ConsoleResult CheckConsoleLicense()
        {
            // Works out _license: demo builds get Demo. Otherwise the library version is read,
            // where 0 also means Demo, and any other value needs a valid serial whose license type
            // is stored.
            if (Initialize() == ConsoleResult.Error_Key)
            {
                return ConsoleResult.Error_Key;
            }

            try
            {
                if (ProductManager.IsDemo)
                {
                    _license = LicenseVersion.Demo;
                    return ConsoleResult.Error_None;
                }

                Log(LogType.FileOnly, "Checking console license...");
                DateTime dt = GetDateTime();
                _license = LicenseVersion.Service;

                Environment.CurrentDirectory = ProductManager.ProductPath(); //in any case product path must be set!!!

                int lVer;
                bool bOk = GetProductVersion(out lVer, ProductManager.InternalProductHandle);
                if (bOk)
                {
                    if (lVer == 0)
                    {
                        _license = LicenseVersion.Demo;
                    }
                    else
                    {
                        string sError = null;
                        if (KeyWorker.ProductSerialProcessing(dt, ref sError, false) == KeyErrors.KeyOk)
                        {
                            _license = (LicenseVersion) KeyWorker.LicenseType;
                        }
                        else
                        {
                            KeyError = true;
                            return ConsoleResult.Error_NoLicense;
                        }
                    }
                }
                else
                {
                    Log(LogType.FileAndConsole, "GetDllVersion failed");
                    return ConsoleResult.Error_NoLicense;
                }

                // When the product limits command-line use by license, only Service, Demo and
                // Enterprise may continue. Others set Program.CliNotSupported and are treated as
                // having no license.
                if (ProductManager.CheckSupportCmdByLicenseVersion && _license != LicenseVersion.Service && _license != LicenseVersion.Demo && _license != LicenseVersion.Enterprise)
                {
                    Program.CliNotSupported = true;
                    return ConsoleResult.Error_NoLicense;
                }

                return ConsoleResult.Error_None;
            }
            finally
            {
                Log(LogType.FileOnly, "Checking console license...end");
            }
        }

        /// <summary>
        /// GetProductVersion
        /// </summary>
        /// <param name="dllVersion"></param>
        /// <param name="product"></param>
        /// <returns></returns>
        private bool GetProductVersion(out int dllVersion, string product)
        {
            return ProductManager.GetProductVersion(out dllVersion, product, Wrapper);
        }

        /// <summary>
        /// GetRunParam method.
        /// </summary>
        /// <returns></returns>
        private bool GetRunParam()
        {
            return false;
        }

        public static bool GetRunLmParams(ref LaunchLmParams par)
        {
            bool bFind = false;
            // Looks for an argument starting with "mode:", ignoring case. Its last character picks
            // the mode: "a" Activation, "d" Registration, anything else Authorization. If several
            // match, the last one wins.
            string[] args = Environment.GetCommandLineArgs();

            foreach (string ss in args)
            {
                string s = ss;

                s = s.ToLower();
                s = s.TrimStart(new char[] {});
                s = s.TrimEnd(new char[] {});

                if (s.IndexOf("mode:", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    string ccc = s.Substring(s.Length - 1, 1);
                    bFind = true;
                    if (string.Compare(ccc, "a", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        par = LaunchLmParams.Activation;
                    }
                    else if (string.Compare(ccc, "d", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        par = LaunchLmParams.Registration;
                    }
                    else
                    {
                        par = LaunchLmParams.Authorization;
                    }
                }
            }

            if (bFind)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// InitializeStrings
        /// </summary>
        private void InitializeStrings()
        {
            // Loads console messages from resources. Initialize calls it, so defaults are only
            // used before that.
            _reportTableRecoveryPassEnd = ProductManager.ReadResource("App/Strings/CommandLine/Report/TableRecoveryPassEnd");
            _outputPathTooLongText = ProductManager.ReadResource("App/Strings/Errors/PathTooLong");
            _commonDirNotSupportedWarning = ProductManager.ReadResource("App/Strings/CommandLine/Errors/CommonDirNotSupportedWarning");
            _doneString = ProductManager.ReadResource("App/Strings/CommandLine/Messages/Done");
            _welcomeText = ProductManager.ReadResource("App/Strings/CommandLine/Messages/Welcome");
            _recoveringText = ProductManager.ReadResource("App/Strings/CommandLine/Messages/Recovering");
            _recoveredToText = ProductManager.ReadResource("App/Strings/CommandLine/Messages/RecoveredTo");
            PressAnyKeyText = Resources.CommandLine.PressAnyKey;
            _sourceDirText = ProductManager.ReadResource("App/Strings/CommandLine/Messages/SourceDir");
            _destinationText = ProductManager.ReadResource("App/Strings/CommandLine/Messages/Destination");
        }

        #region [ ORWrapper delegate callbacks ]

        /// <summary>
        /// WriteConsoleLog delegate callback.
        /// </summary>
        /// <param name="str">String from recovery library.</param>
        /// <param name="id">Current recoverer number.</param>
        public void WriteConsoleLog(string str, int id)
        {
            // Called by the library for each message. The text is turned into a resource path.
            // When the lookup returns the key unchanged, the message is treated as raw text.
            // Otherwise the translated text is used. Both paths write to the console, to the HTML
            // progress cell and to the last line or lines of the last _reportTxt section.
            string source = str;
            source = source.Trim();
            str = DllStringsPathHelper.GetXmlPath(str.TrimEnd(new[] {'\n'}), ProductManager.DllStringsPathMode);
            string mdTxt = ProductManager.ReadResource(str);

            if (string.Compare(mdTxt, str, StringComparison.OrdinalIgnoreCase) == 0)
            {
                // Raw messages always end in one space so that a following pass-end text joins
                // neatly.
                str = str.TrimEnd();
                if (!str.EndsWith(" "))
                {
                    str = str + " ";
                }
                if (str.StartsWith("Pass "))
                {
                    CorrectPassCasing(ref str);
                }
                // A pass-end message continues the current line: "Pass 1: reading " followed by
                // "done" is stored as "Pass 1: reading done ". Any other message starts a new
                // console line, HTML line and report line.
                if (String.Compare(source, _reportTableRecoveryPassEnd, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    Console.Write(str);
                    AddRightColText(str, false, true);

                    if (_isSingleReport && _reportTypes.Contains(ReportHtml))
                    {
                        AddRightColText(str, false, false);
                    }

                    _reportTxt[_reportTxt.Count - 1].ReportText[_reportTxt[_reportTxt.Count - 1].ReportText.Count - 1] = _reportTxt[_reportTxt.Count - 1].ReportText[_reportTxt[_reportTxt.Count - 1].ReportText.Count - 1] + str;
                }
                else
                {
                    Console.Write(Environment.NewLine + str);
                    AddRightColText(str, true, true);

                    if (_isSingleReport && _reportTypes.Contains(ReportHtml))
                    {
                        AddRightColText(str, true, false);
                    }

                    _reportTxt[_reportTxt.Count - 1].ReportText.Add(str);
                }
            }
            else
            {
                // Before the first translated message of a file, one empty console line is
                // printed.
                if (!_needInsertLine)
                {
                    Console.WriteLine("");
                    _needInsertLine = true;
                }
                Console.Write(mdTxt);

                AddRightColText(mdTxt, false, true);

                if (_isSingleReport && _reportTypes.Contains(ReportHtml))
                {
                    AddRightColText(mdTxt, false, false);
                }

                // Leading CR and LF are removed before the pass-end comparison and before storing,
                // so stored lines do not start with line breaks.
                while (true)
                {
                    if (!mdTxt.StartsWith("\r") && !mdTxt.StartsWith("\n"))
                    {
                        break;
                    }

                    mdTxt = mdTxt.Substring(1, mdTxt.Length - 1);
                }
                if (String.Compare(mdTxt, _reportTableRecoveryPassEnd, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    _reportTxt[_reportTxt.Count - 1].ReportText[_reportTxt[_reportTxt.Count - 1].ReportText.Count - 1] = _reportTxt[_reportTxt.Count - 1].ReportText[_reportTxt[_reportTxt.Count - 1].ReportText.Count - 1] + mdTxt;
                }
                else
                {
                    _reportTxt[_reportTxt.Count - 1].ReportText.Add(mdTxt);
                }
            }
        }

        /// <summary>
        /// Add text to 2 column of HTML report
        /// </summary>
        /// <param name="text"></param>
        /// <param name="newString"></param>
        /// <param name="isRepNotSingle"></param>
        private void AddRightColText(string text, bool newString, bool isRepNotSingle)
        {
            // Adds text to the current right cell of the chosen report, turning "\n" into "<br>".
            // A leading break is added only when a new line is asked for and the cell already has
            // content. A cell that was cleared or detached is skipped.
            if (CommonUtils.CheckServerCoreOs())
            {
                return;
            }
            HtmlElement currentColElement = isRepNotSingle ? _secondColElement : _secondColElementSingleRep;
            text = text.Replace("\n", "<br>");

            if (currentColElement != null && currentColElement.Parent != null)
            {
                if (currentColElement.InnerHtml != null)
                {
                    if (newString)
                    {
                        text = text.Insert(0, "<br>");
                    }
                }
                currentColElement.InnerHtml += text;
            }
        }

        /// <summary>
        /// SetConsoleLabel delegate callback.
        /// </summary>
        /// <param name="text">Text not used.</param>
        /// <param name="id">Current recoverer number.</param>
        public void SetConsoleLabel(string text, int id)
        {
        }

        /// <summary>
        /// SetConsoleProgressBar delegate callback.
        /// </summary>
        /// <param name="percent">Percent not used.</param>
        /// <param name="id">Current recoverer number.</param>
        public void SetConsoleProgressBar(int percent, int id)
        {
        }

        /// <summary>
        /// OnConsoleRecoverEnds delegate callback.
        /// </summary>
        /// <param name="nRes">Result not used.</param>
        public void OnConsoleRecoverEnds(int nRes)
        {
            // Ends the library's last progress line so the result text starts on a fresh console
            // line.
            Console.WriteLine("");
        }

        /// <summary>
        /// OnConsoleWrapperLog delegate callback.
        /// </summary>
        /// <param name="strToLog">Logged string.</param>
        public void OnConsoleWrapperLog(string strToLog)
        {
            Log(LogType.FileOnly, "Wrapper: " + strToLog);
        }
        #endregion // [ ORWrapper delegate callbacks ]

        public ConsoleResult DetectRunParams(ref MainMode mode)
        {
            // Picks the program mode. In custom license mode, licensing is skipped and Service is
            // assumed. A "mode:" argument leads to the license-manager modes, and a successful
            // parse leads to Console mode.
            Log(LogType.FileOnly, "Checking command line parameters...");
            LaunchLmParams lParam = LaunchLmParams.Authorization;
            bool runLM;
            ConsoleResult result;

            if (!ProductManager.UseCustomLicenseMode)
            {
                result = CheckConsoleLicense();
                runLM = GetRunLmParams(ref lParam);
            }
            else
            {
                _license = LicenseVersion.Service;
                result = ConsoleResult.Error_None;
                runLM = false;
            }

            if (runLM)
            {
                // With a non-demo license, the "mode:" letter picks registration, unregistration
                // or run-by-recovery. With a demo license, it always leads to Activation.
                if (License != LicenseVersion.Demo)
                {
                    Log(LogType.FileOnly, "runLM = true");

                    if (lParam == LaunchLmParams.Activation)
                    {
                        mode = MainMode.Registration;
                        if (GetRunParam())
                        {
                            mode = MainMode.RestoreProductWithActivation;
                        }

                    }
                    else if (lParam == LaunchLmParams.Registration)
                    {
                        mode = MainMode.Unregistration;
                        if (GetRunParam())
                        {
                            mode = MainMode.UnregistrationWithRestoreProduct;
                        }
                    }
                    else
                    {
                        mode = MainMode.RunByRecovery;
                        if (GetRunParam())
                        {
                            mode = MainMode.RunByRecoveryWithRestoreProduct;
                        }
                    }

                    Log(LogType.FileOnly, "mode = " + mode);
                    return ConsoleResult.Error_None;
                }

                mode = MainMode.Activation;
                return ConsoleResult.Error_None;
            }

            if (result == ConsoleResult.Error_None)
            {
                result = CheckCmdParams(true);
                if (result == ConsoleResult.Error_None)
                {
                    mode = MainMode.Console;
                    return result;
                }
            }

            // License and empty-command-line errors usually switch to Activation. When arguments
            // were given without a license, the error is returned instead: NoLicense for a
            // Standard license and CmdNotSupportedByLicense for all others.
            if (result == ConsoleResult.Error_NoLicense || result == ConsoleResult.Error_CommandLineNotSupported)
            {
                if (result == ConsoleResult.Error_NoLicense && Arguments.Length > 0)
                {
                    if (License == LicenseVersion.Standard)
                    {
                        return ConsoleResult.Error_NoLicense;
                    }
                    else
                    {
                        return ConsoleResult.Error_CmdNotSupportedByLicense;
                    }
                }
                mode = MainMode.Activation;
                return ConsoleResult.Error_None;
            }

            // Other parse errors return with Console mode so the caller can show them in the
            // console.
            mode = MainMode.Console;
            return result;
        }

        public static void InitConsole()
        {
            // Saves the parent process's main window, which may be zero, for TryToRecover and
            // ShowHelp. It also registers a handler under which any console control event, such as
            // Ctrl+C or closing the window, kills the process at once.
            GuiRedirect.Redirect();

            var parent = ParentProcessUtilities.GetParentProcess();
            if (parent != null)
            {
                ConsoleHandle = parent.MainWindowHandle;
            }

            handlerRoutine = ConsoleCtrlCheck;
            SetConsoleCtrlHandler(handlerRoutine, true);

            Console.WriteLine();
            ConsoleInited = true;
        }

        static private bool ConsoleCtrlCheck(CtrlTypes ctrlType)
        {
            Process.GetCurrentProcess().Kill();
            return true;
        }

        public void StartPrePost(byte type, string file, string logPath, string outputPath, string tempPath)
        {
            // Type 0 runs the pre command and type 1 runs the post command. Any other value leaves
            // the path empty.
            string param = "";
            string path = "";
            var types = new List<string>();

            if (type == 0)
            {
                path = _prePath;
                types = _preTypes;
            }
            else if (type == 1)
            {
                path = _postPath;
                types = _postTypes;
            }

            // Every piece is quoted separately and followed by a space. A literal "-in " and a
            // source file "C:\a.db" give "\"-in \" \"C:\a.db\" ".
            for (int i = 0; i < types.Count; i++)
            {
                if (types[i].StartsWith("%"))
                {
                    // Removes both percent signs, so "%logpath%" becomes "logpath". Unknown token
                    // names add nothing.
                    string res = types[i].Substring(1, types[i].Length - 2);
                    if (res == PrePostSourceFile)
                    {
                        param = param + @"""" + file + @""" ";
                        continue;
                    }
                    // The output path is passed only to the post command. In the pre command that
                    // token is dropped.
                    if (res == PrePostOutputPath)
                    {
                        if (type == 1)
                        {
                            param = param + @"""" + outputPath + @""" ";
                        }
                        continue;
                    }
                    if (res == PrePostLogPath)
                    {
                        param = param + @"""" + logPath + @""" ";
                        continue;
                    }
                    if (res == PrePostTempPath)
                    {
                        param = param + @"""" + tempPath + @""" ";
                        continue;
                    }
                    if (res == FnName)
                    {
                        string name = ZlpPathHelper.GetFileNameWithoutExtension(file);
                        param = param + @"""" + name + @""" ";
                        continue;
                    }
                    if (res == FnFile)
                    {
                        string name = ZlpPathHelper.GetFileName(file);
                        param = param + @"""" + name + @""" ";
                        continue;
                    }
                    if (res == FnExt)
                    {
                        string name = ZlpPathHelper.GetExtension(file);
                        name = name.TrimStart(new[] { '.' });
                        param = param + @"""" + name + @""" ";
                        continue;
                    }
                    // Uses the current time in DateFormat, taken when the command starts.
                    if (res == FnDateTime)
                    {
                        DateTime date = DateTime.Now;
                        string name = date.ToString(DateFormat);
                        param = param + @"""" + name + @""" ";
                        continue;
                    }
                }
                else
                {
                    param = param + @"""" + types[i] + @""" ";
                }
            }


            try
            {
                // Process.Start returns without waiting for the command to finish. A failure to
                // start is only logged.
                Process.Start(path, param);
            }
            catch (Exception e)
            {
                Log(LogType.FileAndConsole, "StartPrePost Error " + e.Message + " " + e.StackTrace);
            }
        }

        /// <summary>
        /// RunRecover
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="outpath"></param>
        /// <param name="tempDir"></param>
        /// <param name="fileIndex"></param>
        /// <returns></returns>
        private int RunRecover(string filename, string outpath, string tempDir, int fileIndex)
        {
            // With a forced timeout the library runs on a worker thread. /forcetimeout=30 waits
            // 30000 ms. On timeout, Wrapper.BreakFlag is set and the thread is waited for again
            // without a limit.
            if (_forceTimeout > 0)
            {
                ThreadStart threadStart = delegate
                                              {
                                                    try
                                                    {
                                                        _recoveredThreadResult = Wrapper.RunRecover(filename, outpath,
                                                                                                    tempDir,
                                                                                                    fileIndex, _isAnsiOutEncoding);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        Log(LogType.FileAndConsole, "RecoveredThread error " + ex.Message + " " + ex.StackTrace);
                                                    }
                                              };

                var t = new Thread(threadStart) { Name = "RecoveredThread" };
                t.Start();
                bool isFinishing = t.Join(_forceTimeout*1000);
                if (isFinishing)
                {
                    return _recoveredThreadResult;
                }

                Wrapper.BreakFlag = true;
                t.Join();

                // If the library returns -1000 after the break, that becomes -3000.
                // WriteEndFileInfo and TryToRecoverFile turn that code into a message that
                // includes the timeout.
                if (_recoveredThreadResult == -1000)
                {
                    return -3000;
                }

                return _recoveredThreadResult;
            }

            return Wrapper.RunRecover(filename, outpath, tempDir, fileIndex, _isAnsiOutEncoding);
        }

        /// <summary>
        /// StartRecover
        /// </summary>
        /// <returns></returns>
        public virtual int StartRecover()
        {
            // Sources that are not lists, and list files, are handled in a single run.
            int ret = 0;
            if (SourceType != CommandType.List)
            {
                return TryToRecover();
            }

            if (ListType == 1)
            {
                return TryToRecover();
            }

            // An inline list runs each command as a separate parse and recovery, with cleared
            // statistics and file paths. The highest return value is kept, so commands returning
            // 0, 3 and 1 give 3.
            for (int i = 0; i < _commandList.Count; i++)
            {
                ClearReportStatistics();
                FilePaths.Clear();
                Arguments[0] = _commandList[i];
                ConsoleResult result = CheckCmdParams(false);

                if (result == ConsoleResult.Error_None)
                {
                    int tmp = ret;
                    ret = TryToRecover();
                    if (ret < tmp)
                    {
                        ret = tmp;
                    }
                }
                else
                {
                    // A failed parse prints a message only for a missing folder or file. Other
                    // parse errors skip the command silently.
                    string sFileDirNotExist = "";

                    if (result == ConsoleResult.Error_FileDirNotExist)
                        sFileDirNotExist = ProductManager.ReadResource("App/Strings/CommandLine/Errors/FileDirNotExist");
                    else if (result == ConsoleResult.Error_FileDoesntExist)
                        sFileDirNotExist = ProductManager.ReadResource("App/Strings/CommandLine/Errors/FileNotExist");

                    if (!string.IsNullOrEmpty(sFileDirNotExist))
                        Console.WriteLine(sFileDirNotExist + Environment.NewLine);
                }
            }
            return ret;
        }

        private void CalculateUtcOffset()
        {
            try
            {
                // Examples: +3 h gives "(UTC+03:00)", -5 h 30 min gives "(UTC-05:30)", and no
                // offset gives "(UTC)". Errors are logged and leave the previous text.
                TimeSpan tmzToUtcSpan = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);

                if (tmzToUtcSpan.Hours == 0 && tmzToUtcSpan.Minutes == 0)
                {
                    _utcOffset = "(UTC)";
                    return;
                }

                _utcOffset = string.Format(tmzToUtcSpan.Hours > 0 ? "(UTC+{0:00}:{1:00})" : "(UTC{0:00}:{1:00})", tmzToUtcSpan.Hours, Math.Abs(tmzToUtcSpan.Minutes));
            }
            catch (Exception ex)
            {
                Log(LogType.FileAndConsole, "CalculateUtcOffset error " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// TryToRecover
        /// </summary>
        /// <returns></returns>
        public int TryToRecover()
        {
            try
            {
                // Recovers every path in FilePaths and then writes the single report. The start
                // time names that report.
                DateTime startRecoveryDateTime = DateTime.Now;
                CalculateUtcOffset();
                WriteStartMessages();

                var logPath = ProductManager.GetLogFolder() + Path.DirectorySeparatorChar + "log_" + ProductManager.InternalProductHandle + ".log";

                Replace = IsReplace;
                // In file-to-file mode an existing output is deleted first. If it is locked, the
                // run stops at once with code 3.
                if (SingleFile && ZlpIOHelper.FileExists(OutputPath))
                {
                    if (IsFileLocked(OutputPath))
                    {
                        string message = Resources.CommandLine.CannotReplace;
                        message = String.Format(message, OutputPath);
                        Console.WriteLine();
                        Console.WriteLine(message);
                        return 3;
                    }
                    ZlpIOHelper.DeleteFile(OutputPath);
                }

                // A nonzero product number is passed to the library in place of the license value.
                int prLicense = Convert.ToInt32(ProductManager.ProductNumber);
                if (prLicense == 0)
                {
                    prLicense = (int) _license;
                }

                // Attaches this class's callbacks, so progress and results flow back through
                // WriteConsoleLog and the other handlers.
                Wrapper.InitWrapper(
                    ProductManager.InternalProductHandle,
                    KeyWorker.ProductStringToCode(),
                    prLicense,
                    WriteConsoleLog,
                    SetConsoleLabel,
                    SetConsoleProgressBar,
                    OnConsoleRecoverEnds,
                    OnConsoleWrapperLog,
                    logPath);

                _recoverLicense = License;

                if (!SingleFile && !ZlpIOHelper.DirectoryExists(OutputPath))
                {
                    ZlpIOHelper.CreateDirectory(OutputPath);
                }

                var allFiles = new List<string>();
                // Starts at -1 so the first file gets 0. WriteReportHeader and CheckReloadWrapper
                // both treat file 0 differently.
                int fileCounter = -1;

                foreach (string file in FilePaths)
                {
                    TryToRecoverFile(file, allFiles, ref fileCounter, ref logPath);
                }

                CreateSingleReport(IsReport, startRecoveryDateTime);
            }
            catch (Exception ex)
            {
                _errorResultIs = true;
                Console.WriteLine(string.Format("\n[{0}] ", Resources.CommandLine.Error) + ex.Message);
                Log(LogType.FileAndConsole,
                                   "Caught exception. Recovery session terminated. " + Environment.NewLine +
                                   ex.Message + Environment.NewLine + ex.StackTrace);
            }

            ProductManager.WriteTerminationInfo(true);
            // When the console should stay open, a key press is awaited, or a key message is
            // posted to the saved parent window.
            if (UGStartup.KeepConsoleAfterFinish)
            {
                if (ConsoleHandle == IntPtr.Zero)
                {
                    Console.Write(PressAnyKeyText);
                    Console.ReadKey();
                }
                else
                {
                    // simulate Enter keypress
                    Win32.PostMessage(new HandleRef(null, ConsoleHandle), 0x100, (IntPtr)0xD, (IntPtr)0);
                }
            }

            // Exit codes: 3 if any file failed or an exception occurred, 0 if something succeeded
            // and no file got an NDR result, 1 if there were both successes and NDR results, and 2
            // otherwise.
            if (_errorResultIs)
            {
                return 3;
            }

            if (_noErrorResultIs && !_ndrResultIs)
            {
                return 0;
            }

            if (_noErrorResultIs && _ndrResultIs)
            {
                return 1;
            }

            return 2;
        }

        private void TryToRecoverFile(string file, List<string> allFiles, ref int fileCounter, ref string logPath)
        {
            // A file already handled in this run is skipped, and so are files whose product cannot
            // be detected. A locked file is reported and counted as an error.
            if (allFiles.Contains(file))
            {
                return;
            }

            if (ZlpIOHelper.FileExists(file) && IsFileLocked(file))
            {
                string errMessage = ProductManager.ReadResource("App/Strings/CommandLine/Errors/FileIsUsed");
                errMessage = string.Format(errMessage, file);
                Console.WriteLine();
                Console.WriteLine(errMessage);
                _errorResultIs = true;
                return;
            }

            var ftr = new FileToRecover(file);
            
            DetectFileRecoveryProduct(ref ftr, _inputFormat);
            
            if (ftr.RecoveryProduct.Handle == EmptyProduct.Handle)
            {
                // Do nothing for unknown file type.
                return;
            }
            string nameMask = string.Empty;
            string outMask = string.Empty;

            _filesToRecover.Add(ftr);

            // Should add this file due to all files from source folder adding in list before.
            allFiles.Add(ftr.Path);

            try
            {
                fileCounter++;
                DateTime oneFileRecoveryStartDateTime = DateTime.Now;
                _needInsertLine = false;
                Environment.CurrentDirectory = ProductManager.ProductPath();

                // List sources write each file's results next to that file.
                if (NeedRefreshOutputPath)
                {
                    OutputPath = ZlpPathHelper.GetDirectoryName(file);
                }

                Console.Write(_recoveringText + ftr.Path + Environment.NewLine);

                CheckUnsupportedParams(ftr.RecoveryProduct);

                // Reloads the library when needed before anything else talks to Wrapper for this
                // file.
                CheckReloadWrapper(ftr.RecoveryProduct.Handle, fileCounter);

                // Reports go to the output folder unless GetOutputPath changes OutputReportPath
                // for /s.
                OutputReportPath = OutputPath;

                bool noLicense = false;
                string outPath = GetOutputPath(file, ftr, ref noLicense);

                if (IsLogPathSet)
                {
                    Wrapper.SetLogPath(_logPath);
                }

                string tmpDirPath = IsTempDirSet
                                        ? _tempPath
                                        : CreateTempPath(ProductManager.GetTempPath(), ProductManager.ProductHandle);

                // The mask starts with one bit set per ParamInfosList entry: three entries give
                // 2^3 - 1 = 7. When the check returns -1, the returned mask is read as CmdArgs,
                // and WriteCmdCheckResMsg prints a message for each cleared flag it tests.
                uint curCmdFlags = (uint)Math.Pow(2, ParamInfosList.Count) - 1;
                var par = ParamInfosList.ToArray();

                int resCmd = Wrapper.CheckCommandLineParams(ref curCmdFlags, par, par.Length);

                if (resCmd == -1)
                {
                    WriteCmdCheckResMsg((CmdArgs)curCmdFlags);
                }

                // Order matters: the header clears the sections and creates a new browser, then
                // the file info is added, and the progress section comes last so library callbacks
                // write into it.
                WriteReportHeader(fileCounter, oneFileRecoveryStartDateTime);
                WriteStartFileInfo(0, file, true);
                WriteRecoveryInProgress(true);

                if (_isSingleReport && _reportTypes.Contains(ReportHtml))
                {
                    WriteStartFileInfo(fileCounter, file, false);
                    WriteRecoveryInProgress(false);
                }

                if (_prePath != "")
                {
                    StartPrePost(0, file, logPath, outPath, tmpDirPath);
                }

                // True when the output path is the plain output folder. In common-folder mode, or
                // when noLicense is set, a listing of the folder taken before recovery lets new
                // files be found by difference afterwards.
                bool isOutPathExist = OutputPath == outPath;
                ZlpFileInfo[] filesBeforeRecovery = null;
                if ((IsSaveToCommonDir && (ftr.RecoveryProduct.IsCommonDirSupported || isOutPathExist)) || noLicense)
                {
                    ZlpDirectoryInfo initialDirectory = new ZlpDirectoryInfo(OutputReportPath);
                    filesBeforeRecovery = initialDirectory.GetFiles();
                }

                int result;
                bool replaceNeeded = false;
                bool licenseReplaceNeeded = false;
                string replaceNeededOld = "";

                // For the Olr product with /replace and an existing output, recovery writes to a
                // free name first, and ReplaceFile then moves it over the old file. Other products
                // receive the output folder, while Olr receives the full file path.
                if (ftr.RecoveryProduct.Handle.ToLower() == UGController.ProductsNames.Olr.ToString().ToLower() && ZlpIOHelper.FileExists(outPath) && IsReplace)
                {
                    replaceNeededOld = outPath;
                    CheckReplaceParam(ftr, ref replaceNeededOld);

                    result = RunRecover(ftr.Path, replaceNeededOld, tmpDirPath, fileCounter);
                    licenseReplaceNeeded = true;
                }
                else
                {
                    if (IsReplace && ZlpIOHelper.FileExists(outPath))
                    {
                        replaceNeeded = true;
                    }

                    result = RunRecover(ftr.Path,
                                    ftr.RecoveryProduct.Handle.ToLower() !=
                                    UGController.ProductsNames.Olr.ToString().ToLower()
                                        ? ZlpPathHelper.GetDirectoryName(outPath)
                                        : outPath, tmpDirPath, fileCounter);

                }

                var recoveryFilesList = new List<ZlpFileInfo>();
                if (licenseReplaceNeeded && ZlpIOHelper.FileExists(replaceNeededOld))
                {
                    ReplaceFile(ref outPath, replaceNeededOld, recoveryFilesList);
                }

                if ((IsSaveToCommonDir && (ftr.RecoveryProduct.IsCommonDirSupported || isOutPathExist)) || noLicense)
                {
                    CreateCommonDirRecoveryFilesList(recoveryFilesList, filesBeforeRecovery);
                }


                _recoveryFinished = DateTime.Now;
                _timeElapsed = _recoveryFinished - oneFileRecoveryStartDateTime;
                ORWrapper.RecoveryResults results = new ORWrapper.RecoveryResults();
                Wrapper.GetRecoveryReport(ref results);

                string sRecRes = "";
                bool bIsResultSuccess = false;
                ORRetCodeAnalyzer.GetCodeInfo(result, ref sRecRes, ref bIsResultSuccess);

                if (result == -3000)
                {
                    sRecRes = string.Format(sRecRes, _forceTimeout);
                }

                // With /replace the existing output path counts as a result file when recovery
                // succeeded.
                if (replaceNeeded)
                {
                    if (bIsResultSuccess)
                    {
                        recoveryFilesList.Add(new ZlpFileInfo(outPath));
                    }
                }
                UpdateReportStatisticsResults(bIsResultSuccess, result);
                sRecRes = RemoveHtmlTags(sRecRes);

                Console.WriteLine(sRecRes);
                string fullOutPathReportRecover = outPath;
                // The protection log path is read before DeInitWrapper releases the library.
                string protectLogpath = Wrapper.GetProtectionLogPath();
                Wrapper.DeInitWrapper();


                ZlpFileInfo[] recoveryFiles;

                // Result files are either the files found by difference or a listing of the output
                // location.
                if ((IsSaveToCommonDir && (ftr.RecoveryProduct.IsCommonDirSupported || isOutPathExist)) || noLicense)
                {
                    recoveryFiles = recoveryFilesList.ToArray();
                }
                else
                {
                    recoveryFiles = CreateRecoveryFilesList(outPath);
                }


                // Real value of mask creates in recoverer.
                if (!string.IsNullOrEmpty(nameMask))
                {
                    DnMask = nameMask;
                }
                if (!string.IsNullOrEmpty(outMask))
                {
                    FnMask = outMask;
                }


                // Hashes are computed before WriteEndFileInfo, so in HTML their table sits between
                // the progress row and the time rows.
                CalculateHashes(file, recoveryFiles, protectLogpath);

                if (_caseInfo != "" && ZlpIOHelper.FileExists(_caseInfo))
                {
                    string caseInfo = ZlpIOHelper.ReadAllText(_caseInfo);
                    caseInfo = caseInfo.Replace("\n", @"<br/>");
                    // Case info is added only to the per-file HTML report here. The plain and XML
                    // reports add it on their own.
                    AppendTableSection("Encase Entry Info", caseInfo, "", "EncaseEntryInfo");
                }

                if (_postPath != "")
                {
                    StartPrePost(1, file, logPath, OutputReportPath, tmpDirPath);
                }

                if (bIsResultSuccess)
                {
                    fullOutPathReportRecover = !ZlpIOHelper.FileExists(OutputReportPath)
                                                   ? OutputReportPath
                                                   : ZlpPathHelper.GetDirectoryName(OutputReportPath);
                    fullOutPathReportRecover = fullOutPathReportRecover.TrimEnd(new[] { Path.DirectorySeparatorChar });
                    fullOutPathReportRecover = fullOutPathReportRecover + Path.DirectorySeparatorChar;

                    var launchRecoPath = fullOutPathReportRecover;
                    // && binds tighter than ||, so the file mask is added for Pelnerix only when
                    // RecoveryToSubfolderCmd is off, but always for Olr. For example "C:\out\"
                    // plus "rec_0*.abc".
                    if (!ProductManager.RecoveryToSubfolderCmd &&
                        ftr.RecoveryProduct.Handle.ToLower() == UGController.ProductsNames.Pelnerix.ToString().ToLower() ||
                        ftr.RecoveryProduct.Handle.ToLower() == UGController.ProductsNames.Olr.ToString().ToLower())
                    {
                        launchRecoPath += GetResultFilesMask(recoveryFiles);
                    }
                    Console.WriteLine(_recoveredToText + launchRecoPath);
                }

                WriteEndFileInfo(result, fullOutPathReportRecover, results, true);

                if (_isSingleReport && _reportTypes.Contains(ReportHtml))
                {
                    WriteEndFileInfo(result, fullOutPathReportRecover, results, false);
                }

                WriteEndRecoverInfo(true);
                CreateReports(IsReport, IsHash, file, sRecRes);

                //save statistic
                AddStatistic(file, recoveryFiles);

                //delete Output directory if it was created and nothing was recovered
                try
                {
                    // An output folder created for this file is removed again if it ended up
                    // empty.
                    if (IsDirectoryCreate && ZlpIOHelper.DirectoryExists(OutputReportPath) && (ZlpIOHelper.GetDirectories(OutputReportPath).Length + ZlpIOHelper.GetFiles(OutputReportPath).Length == 0))
                    {
                        ZlpIOHelper.DeleteDirectory(OutputReportPath, true);
                    }
                }
                catch (Exception ex)
                {
                    Log(LogType.FileAndConsole, "DeleteDirectory_error " + ex.Message + " " + ex.StackTrace);
                }

                // The console time is measured again here, so unlike the report time it also
                // includes hashing and report writing.
                var timeElapsed = DateTime.Now - oneFileRecoveryStartDateTime;

                string stime = ProductManager.ReadResource("App/Strings/CommandLine/Report/TableFileRecoveryTime");

                if (timeElapsed.Days > 0)
                    stime = stime + timeElapsed.Days.ToString("0#") + ":";

                stime = stime + timeElapsed.Hours.ToString("0#") + ":" + timeElapsed.Minutes.ToString("0#") + ":" + timeElapsed.Seconds.ToString("0#");

                Console.WriteLine(stime);
                Console.WriteLine("");
                Thread.Sleep(1000);
            }
            catch (PathTooLongException)
            {
                // Paths that are too long show a specific message. Any exception marks the run as
                // failed, and the loop continues with the next file.
                _errorResultIs = true;
                Console.WriteLine(string.Format("\n[{0}] ", Resources.CommandLine.Error) + _outputPathTooLongText + Environment.NewLine);
            }
            catch (Exception ex)
            {
                _errorResultIs = true;
                Console.WriteLine(string.Format("\n[{0}] ", Resources.CommandLine.Error) + ex.Message + Environment.NewLine);
            }
        }

        private void CheckUnsupportedParams(ORProduct recoveryProduct)
        {
            // A password is never passed on, so a warning is always printed when /pwd was given.
            if (HasPassword)
            {
                // not support password
                Console.Write(ProductManager.ReadResource("App/Strings/CommandLine/Messages/PasswordNotSupport") + Environment.NewLine,
                    recoveryProduct.Name);
            }
            // A product without a FileOutput resource, "-", does not support the date format, file
            // name or replace switches, so each one that was given is reported.
            string res = ProductManager.ReadResourceDefault("App/Strings/CommandLine/FileOutput/" + recoveryProduct.Handle, "-");
            //current recoverer doesn't support command line params
            if (res == "-")
            {
                if (DateFormatSet)
                {
                    Console.WriteLine(Resources.CommandLine.ParametrNotSupport, recoveryProduct.Name, DataFormatParam);
                }
                if (FnMaskSet)
                {
                    Console.WriteLine(Resources.CommandLine.ParametrNotSupport, recoveryProduct.Name, FnParam);
                }
                if (IsReplace)
                {
                    Console.WriteLine(Resources.CommandLine.ParametrNotSupport, recoveryProduct.Name, ReplaceParam);
                }
            }
            // An output extension chosen for single-file mode must occur in this product's list,
            // by substring, or a message is printed.
            if (!string.IsNullOrEmpty(_outputFormat) && res.IndexOf(_outputFormat) == -1)
            {
                string str = Resources.CommandLine.OfBadFormat;
                Console.WriteLine(str);
            }
        }

        private void CheckReloadWrapper(string productHandle, int fileCounter)
        {
            //if the recoverer is not original
            if (productHandle != ProductManager.InternalProductHandle)
            {
                ReloadWrapper(productHandle, _recoverLicense);
                Wrapper.SetProductSid(productHandle);
            }
            //if license type has been changed
            if (_recoverLicense != _license)
            {
                ReloadWrapper(productHandle, _recoverLicense);
                Wrapper.SetProductSid(productHandle);
            }
            else if (fileCounter != 0)
            {
                ReloadWrapper(productHandle, _recoverLicense);
                Wrapper.SetProductSid(productHandle);
            }
            if (IsDemoMode)
            {
                ReloadWrapper(productHandle, LicenseVersion.Demo);
            }
        }

        private string GetOutputPath(string file, FileToRecover ftr, ref bool noLicense)
        {
            // With /s the source folder layout is mirrored. For root "C:\src\" and file
            // "C:\src\a\b\x.db", the part "a\b" is added to OutputPath and the folder is created.
            // A file directly in the root keeps OutputPath.
            string outPath = "";
            if (IsS)
            {
                if (string.IsNullOrEmpty(FileRoot))
                {
                    outPath = OutputPath;
                    OutputReportPath = OutputPath;
                }
                else
                {
                    int end = file.LastIndexOf(Path.DirectorySeparatorChar);
                    string s1 = file.Substring(0, end + 1);
                    s1 = s1.Substring(FileRoot.Length - 1, s1.Length - FileRoot.Length);
                    if (s1 != "")
                    {
                        s1 = s1.Substring(1, s1.Length - 1);
                    }

                    outPath = OutputPath + s1;
                    OutputReportPath = outPath;
                    if (!ZlpIOHelper.DirectoryExists(outPath))
                    {
                        ZlpIOHelper.CreateDirectory(outPath);
                    }
                }
            }

            // Common-folder mode applies only to products that support it. File-to-file mode keeps
            // the output path as it is.
            if (IsSaveToCommonDir && ftr.RecoveryProduct.IsCommonDirSupported)
            {
                outPath = SingleFile
                              ? (IsS ? outPath : OutputPath)
                              : CreateRecoverResultPath(ZlpPathHelper.GetFileName(ftr.Path),
                                    IsS ? outPath : OutputPath, !IsSaveToCommonDir, FnMask,
                                                                                   FnTypes);
            }
            else
            {
                if (SingleFile)
                {
                    outPath = OutputPath;
                }
                else
                {
                    if (outPath == "")
                    {
                        outPath = OutputPath;
                    }

                    // When RecoveryToSubfolderCmd is off, noLicense is set, so result files are
                    // found by comparing folder listings instead of listing the result path.
                    if (!ProductManager.RecoveryToSubfolderCmd)
                    {
                        outPath = CreateRecoverResultPath(ZlpPathHelper.GetFileName(ftr.Path), outPath, IsSaveToCommonDir, FnMask, FnTypes);
                        noLicense = true;
                    }
                    else
                    {
                        outPath = CreateRecoverResultPath(ZlpPathHelper.GetFileName(ftr.Path),
                                    IsS ? outPath : OutputPath,
                                                          !IsSaveToCommonDir, FnMask, FnTypes);
                    }
                }
            }
            return outPath;
        }

        private void CheckReplaceParam(FileToRecover ftr, ref string newOutPath)
        {
            // Picks an unused name. "x (2).abc" then "x (3).abc" when the output keeps the source
            // extension. Otherwise the suffix goes after the full name, as in "x.out (2)". Later
            // rounds cut off the previous number and its ")" before adding the next, so "x (9)"
            // becomes "x (10)".
            int counter = 2;
            bool extAdded = false;
            while (ZlpIOHelper.FileExists(newOutPath))
            {
                if (!extAdded)
                {
                    newOutPath = (ZlpPathHelper.GetExtension(ftr.Name) == ZlpPathHelper.GetExtension(newOutPath))
                                     ? ZlpPathHelper.GetDirectoryName(newOutPath) + "\\" +
                                        ZlpPathHelper.GetFileNameWithoutExtension(newOutPath) + " (" + counter++ + ")" + ZlpPathHelper.GetExtension(newOutPath)
                                         : ZlpPathHelper.GetDirectoryName(newOutPath) + "\\" +
                                             ZlpPathHelper.GetFileName(newOutPath) + " (" + counter++ + ")";
                    extAdded = true;
                }
                else
                {
                    string str;

                    int num = counter - 1;
                    if (ZlpPathHelper.GetExtension(ftr.Name) ==
                        ZlpPathHelper.GetExtension(newOutPath))
                    {
                        str = ZlpPathHelper.GetFileNameWithoutExtension(newOutPath);
                        newOutPath = ZlpPathHelper.GetDirectoryName(newOutPath) + "\\" + str.Substring(0, str.Length - num.ToString(CultureInfo.InvariantCulture).Length - 1) + counter++ + ")" + ZlpPathHelper.GetExtension(newOutPath);
                    }
                    else
                    {
                        str = ZlpPathHelper.GetFileName(newOutPath);
                        newOutPath = ZlpPathHelper.GetDirectoryName(newOutPath) + "\\" + str.Substring(0, str.Length - num.ToString(CultureInfo.InvariantCulture).Length - 1) + counter++ + ")";
                    }
                }
            }
        }

        private void ReplaceFile(ref string outPath, string newOutPath, List<ZlpFileInfo> recoveryFilesList)
        {
            // Tries to delete the old output. If that works, the new file is moved to the old name
            // and recorded as a result. If not, a message is shown and the new name becomes the
            // output path.
            var canNotReplace = false;
            try
            {
                ZlpIOHelper.DeleteFile(outPath);
            }
            catch
            {
                canNotReplace = true;
                string message = Resources.CommandLine.CannotReplace;
                Console.WriteLine(message, "\"" + outPath + "\"");
            }
            finally
            {
                if (canNotReplace)
                {
                    outPath = newOutPath;
                }
                else
                {
                    var fi = new ZlpFileInfo(newOutPath);
                    fi.MoveTo(outPath);
                    recoveryFilesList.Add(fi);
                }
            }
        }

        private void CreateCommonDirRecoveryFilesList(List<ZlpFileInfo> recoveryFilesList, ZlpFileInfo[] recoveryFiles)
        {
            // Lists the output folder without subfolders and keeps files whose names were not
            // there before. Files that replaced one with the same name are therefore not counted.
            ZlpDirectoryInfo finalDirectory = new ZlpDirectoryInfo(OutputReportPath);
            ZlpFileInfo[] files = finalDirectory.GetFiles();

            foreach (ZlpFileInfo fi in files)
            {
                bool equal = true;
                foreach (ZlpFileInfo r in recoveryFiles)
                {
                    if (r.Name == fi.Name)
                    {
                        equal = false;
                        break;
                    }
                }
                if (equal && !recoveryFilesList.Contains(fi))
                {
                    recoveryFilesList.Add(fi);
                }
            }
        }

        private void UpdateReportStatisticsResults(bool bIsResultSuccess, int iRecResult)
        {
            // Success counts as successful. Code -3 counts as an NDR result. Every other failure
            // counts as an error.
            if (bIsResultSuccess)
            {
                _successfullyResults++;
                _noErrorResultIs = true;
            }
            else
            {
                if (iRecResult == -3)
                {
                    _ndrResults++;
                    _ndrResultIs = true;
                }
                else
                {
                    _errorResults++;
                    _errorResultIs = true;
                }
            }
        }

        /// <summary>
        /// CreateRecoveryFilesList()
        /// </summary>
        /// <param name="outPath"></param>
        /// <returns></returns>
        private ZlpFileInfo[] CreateRecoveryFilesList(string outPath)
        {
            // If the report path is a folder, all its files including subfolders are listed. If
            // there are none, the files under outPath are listed instead. If the report path is a
            // file, that single file is the result.
            ZlpDirectoryInfo finalDirectory;
            ZlpFileInfo[] recoveryFiles;
            if (!ZlpIOHelper.FileExists(OutputReportPath))
            {
                finalDirectory = new ZlpDirectoryInfo(OutputReportPath);
                recoveryFiles = finalDirectory.GetFiles("*.*", SearchOption.AllDirectories);
                if (recoveryFiles.Length == 0 && ZlpIOHelper.DirectoryExists(outPath))
                {
                    finalDirectory = new ZlpDirectoryInfo(outPath);
                    recoveryFiles = finalDirectory.GetFiles("*.*", SearchOption.AllDirectories);
                }
            }
            else
            {
                recoveryFiles = new ZlpFileInfo[1];
                recoveryFiles[0] = new ZlpFileInfo(OutputReportPath);
            }
            return recoveryFiles;
        }

        private void CalculateHashes(string file, IEnumerable<ZlpFileInfo> recoverFileList, string protectLogpath)
        {
            // Runs only with /hash and replaces the previous file's hashes. Without /report the
            // hashes are also printed, because then they appear in no report.
            if (IsHash)
            {
                _resultHash.Clear();
                _logHash.Clear();
                _sourceHash.File = file;
                if (!IsReport)
                {
                    Console.WriteLine(_recoveryHashes);
                }
                if (_hashTypes.Contains(HashMd5) || _hashTypes.Count == 0)
                {
                    _sourceHash.HashMd5 = CalculateMd5(file);
                    if (!IsReport)
                    {
                        Console.WriteLine(@"""" + ZlpPathHelper.GetFileName(_sourceHash.File) + @""" MD5: " + _sourceHash.HashMd5);
                    }
                }
                if (_hashTypes.Contains(HashSha1))
                {
                    _sourceHash.HashSha1 = CalculateSha1(file);
                    if (!IsReport)
                    {
                        Console.WriteLine(@"""" + ZlpPathHelper.GetFileName(_sourceHash.File) + @""" SHA1: " + _sourceHash.HashSha1);
                    }
                }
                if (_hashTypes.Contains(HashCrc32))
                {
                    _sourceHash.HashCrc32 = CalculateCrc32(file);
                    if (!IsReport)
                    {
                        Console.WriteLine(@"""" + ZlpPathHelper.GetFileName(_sourceHash.File) + @""" CRC32: " + _sourceHash.HashCrc32);
                    }
                }

                foreach (ZlpFileInfo fileInfo in recoverFileList)
                {
                    var recoverHash = new Hash {File = fileInfo.FullName};
                    if (_hashTypes.Contains(HashMd5) || _hashTypes.Count == 0)
                    {
                        recoverHash.HashMd5 = CalculateMd5(fileInfo.FullName);
                        if (!IsReport)
                        {
                            Console.WriteLine(@"""" + ZlpPathHelper.GetFileName(recoverHash.File) + @""" MD5: " + recoverHash.HashMd5);
                        }
                    }
                    if (_hashTypes.Contains(HashSha1))
                    {
                        recoverHash.HashSha1 = CalculateSha1(fileInfo.FullName);
                        if (!IsReport)
                        {
                            Console.WriteLine(@"""" + ZlpPathHelper.GetFileName(recoverHash.File) + @""" SHA1: " + recoverHash.HashSha1);
                        }
                    }
                    if (_hashTypes.Contains(HashCrc32))
                    {
                        recoverHash.HashCrc32 = CalculateCrc32(fileInfo.FullName);
                        if (!IsReport)
                        {
                            Console.WriteLine(@"""" + ZlpPathHelper.GetFileName(recoverHash.File) + @""" CRC32: " + recoverHash.HashCrc32);
                        }
                    }

                    _resultHash.Add(recoverHash);
                }

                // The main log is the default log file unless /log gave another one. A protection
                // log is hashed only when the library reported one that exists.
                string logFullPath = ProductManager.GetLogFolder() + Path.DirectorySeparatorChar + "log_" + ProductManager.InternalProductHandle + ".log";
                if (IsLogPathSet)
                {
                    logFullPath = _logPath;
                }

                AddLogHash(logFullPath, !IsReport);

                if (!string.IsNullOrEmpty(protectLogpath) && ZlpIOHelper.FileExists(protectLogpath))
                {
                    AddLogHash(protectLogpath, !IsReport);
                }

                WriteHashInfo(file);
            }
        }

        /// <summary>
        /// ChangedFileName
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private string ChangedFileName(string name)
        {
            // Picks a free name. "r.txt" becomes "r (2).txt", then "r (3).txt". Each later round
            // cuts the old number and ")" off the name without extension, so "r (9)" becomes "r
            // (10)".
            var counter = 2;
            var extAdded = false;
            string path = ZlpPathHelper.GetDirectoryName(name);
            if (!path.EndsWith(@"\"))
                path += @"\";
            while (ZlpIOHelper.FileExists(name))
            {
                if (!extAdded)
                {
                    name = path + ZlpPathHelper.GetFileNameWithoutExtension(name) + " (" + counter++ + ")" + ZlpPathHelper.GetExtension(name);
                    extAdded = true;
                }
                else
                {
                    int num = counter - 1;
                    string fileName = ZlpPathHelper.GetFileNameWithoutExtension(name);
                    name = path + fileName.Substring(0, fileName.Length - num.ToString(CultureInfo.InvariantCulture).Length - 1) + counter++ + ")" + ZlpPathHelper.GetExtension(name);
                }
            }
            return name;
        }

        /// <summary>
        /// GetResultFilesMask
        /// </summary>
        /// <param name="recoverFileList"></param>
        /// <returns></returns>
        private string GetResultFilesMask(ZlpFileInfo[] recoverFileList)
        {
            // Builds a wildcard from the longest common prefix and suffix of the names:
            // "rec_01.abc" and "rec_02.abc" give "rec_0*.abc". One file gives its own name, none
            // or an error gives "".
            try
            {
                string prefix = "";
                if (recoverFileList.Length <= 0)
                {
                    return string.Empty;
                }
                if (recoverFileList.Length == 1)
                {
                    return recoverFileList[0].Name;
                }
                for (int i = 0; i < recoverFileList[0].Name.Length; i++)
                {
                    bool prefixFound = true;
                    for (int j = 1; j < recoverFileList.Length; j++)
                    {
                        if (recoverFileList[j].Name.Length <= i ||
                            recoverFileList[j].Name[i] != recoverFileList[0].Name[i])
                        {
                            prefixFound = false;
                            break;
                        }
                    }

                    if (!prefixFound)
                    {
                        break;
                    }

                    prefix = prefix + recoverFileList[0].Name[i];
                }
                prefix += "*";
                string suffix = "";

                // The suffix is found on the reversed names and reversed back before it is
                // appended.
                for (int i = 0; i < recoverFileList[0].Name.Length; i++)
                {
                    bool suffixFound = true;
                    for (int j = 1; j < recoverFileList.Length; j++)
                    {
                        if (recoverFileList[j].Name.Length <= i ||
                            ReverseString(recoverFileList[j].Name)[i] != ReverseString(recoverFileList[0].Name)[i])
                        {
                            suffixFound = false;
                            break;
                        }
                    }

                    if (!suffixFound)
                    {
                        break;
                    }

                    suffix = suffix + ReverseString(recoverFileList[0].Name)[i];
                }
                prefix += ReverseString(suffix);
                return prefix;
            }
            catch
            {
                return string.Empty;
            }
        }

        private string ReverseString(string str)
        {
            char[] arr = str.ToCharArray();
            Array.Reverse(arr);
            return new string(arr);
        }

        /// <summary>
        /// Remove HTML tags for console output
        /// </summary>
        /// <param name="sRecRes"></param>
        private string RemoveHtmlTags(string sRecRes)
        {
            // "<br>" becomes a newline and all other tags are removed, so "Done<br><b>OK</b>"
            // becomes "Done\nOK".
            sRecRes = sRecRes.Replace("<br>", "\n");
            var reg = new Regex("<[^>]*>");
            sRecRes = reg.Replace(sRecRes, String.Empty);
            return sRecRes;
        }

        private void WriteStartMessages()
        {
            // Prints the source folder, when known, the destination, and any warnings gathered
            // while the arguments were parsed.
            if (!string.IsNullOrEmpty(FileRoot))
            {
                Console.WriteLine(_sourceDirText + FileRoot);
            }
            Console.WriteLine(_destinationText + OutputPath);
            Console.WriteLine("");
            if (!string.IsNullOrEmpty(_fileNotFoundWarningMessage))
            {
                Console.WriteLine(_fileNotFoundWarningMessage + Environment.NewLine);
            }
            if (_notSupportedExtensionSet)
            {
                string text = ProductManager.ReadResource("App/Strings/CommandLine/Errors/NotSupportedExtensionSet");
                Console.WriteLine(text);
            }
        }

        private DateTime GetDateTime()
        {
            // Returns the later of now plus six hours and a stored tick count plus six hours. A
            // stored value that is not a number makes long.Parse throw.
            DateTime dtNow = DateTime.Now;
            dtNow = dtNow.AddHours(6);

            string time = ProductManager.ReadResourceDefault("User/Activation/SystemConfigurationMode", "");
            if (!string.IsNullOrEmpty(time))
            {
                var serverTime = long.Parse(time);
                var dtNet = new DateTime(serverTime);

                dtNet = dtNet.AddHours(6);
                if (dtNet > dtNow)
                {
                    dtNow = dtNet;
                }
            }
            return dtNow;
        }

        private void ReloadWrapper(string product, LicenseVersion licenseVersion)
        {
            // Releases the current library, selects the one for product and starts it again with
            // the same callbacks. The product number overrides the license as in TryToRecover.
            Wrapper.DeInitWrapper();
            SetWrapper(product);

            int prLicense = Convert.ToInt32(ProductManager.ProductNumber);
            if (prLicense == 0)
            {
                prLicense = (int) licenseVersion;
            }

            Wrapper.InitWrapper(
                product,
                KeyWorker.ProductStringToCode(product),
                prLicense,
                WriteConsoleLog,
                SetConsoleLabel,
                SetConsoleProgressBar,
                OnConsoleRecoverEnds,
                OnConsoleWrapperLog,
                ProductManager.GetLogFolder() + Path.DirectorySeparatorChar + "log_" + ProductManager.InternalProductHandle + ".log");
        }

        public void HideProcessWindow(Process process, bool hide)
        {
            // Acts only on a process named "cmd". Hiding saves the handle, and restoring uses the
            // saved handle and brings it to the front. Only Win32Exception is caught and logged.
            if (process == null)
            {
                return;
            }

            try
            {
                if (process.ProcessName == "cmd")
                {
                    var wnd = process.MainWindowHandle;
                    if (hide)
                    {
                        _parentWindowHandle = wnd;
                        Win32.ShowWindow(wnd, 0); //0 = SW_HIDE
                    }
                    else
                    {
                        Win32.ShowWindow(_parentWindowHandle, 9); //9 = SW_RESTORE
                        Win32.SetForegroundWindow(_parentWindowHandle);
                    }
                }
            }
            catch (Win32Exception ex)
            {
                Log(LogType.FileAndConsole, "HideProcessWindow Error " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void WriteCmdCheckResMsg(CmdArgs curCmdFlags)
        {
            // Prints one resource message for each of the six tested flags that is clear in the
            // mask returned by the library check.
            Console.WriteLine();

            string str;
            if ((curCmdFlags & CmdArgs.FileMaskPath) == 0)
            {
                str = ProductManager.ReadResource("App/Strings/CommandLine/Errors/CheckCmdParams/FileMaskPath");
                Console.WriteLine(str);
            }
            if ((curCmdFlags & CmdArgs.LogPath) == 0)
            {
                str = ProductManager.ReadResource("App/Strings/CommandLine/Errors/CheckCmdParams/LogPath");
                Console.WriteLine(str);
            }
            if ((curCmdFlags & CmdArgs.OutputDir) == 0)
            {
                str = ProductManager.ReadResource("App/Strings/CommandLine/Errors/CheckCmdParams/OutputDir");
                Console.WriteLine(str);
            }
            if ((curCmdFlags & CmdArgs.Pwd) == 0)
            {
                str = ProductManager.ReadResource("App/Strings/CommandLine/Errors/CheckCmdParams/Pwd");
                Console.WriteLine(str);
            }
            if ((curCmdFlags & CmdArgs.RunDemo) == 0)
            {
                str = ProductManager.ReadResource("App/Strings/CommandLine/Errors/CheckCmdParams/RunDemo");
                Console.WriteLine(str);
            }
            if ((curCmdFlags & CmdArgs.TempDir) == 0)
            {
                str = ProductManager.ReadResource("App/Strings/CommandLine/Errors/CheckCmdParams/TempDir");
                Console.WriteLine(str);
            }
        }

        public void ShowHelp()
        {
            // Starts a separate wrapper with the key worker's license to ask the library for its
            // own help text, which is appended when the call succeeds and returns text.
            string help = ProductManager.ReadResource("App/Strings/CommandLine/Help");

            ORWrapperBase wrapper = new ORWrapper();
            var keyWorker = CommonUtils.GetKeyWorker();
            wrapper.InitWrapper(
                ProductManager.InternalProductHandle,
                keyWorker.ProductStringToCode(),
                keyWorker.LicenseType,
                WriteConsoleLog,
                SetConsoleLabel,
                SetConsoleProgressBar,
                OnConsoleRecoverEnds,
                OnConsoleWrapperLog,
                ProductManager.GetLogFolder() + Path.DirectorySeparatorChar + "log_" + ProductManager.InternalProductHandle + ".log");
            string dllHelp = "";
            if (wrapper.GetDllCommandLineHelp(ref dllHelp) >= 0 && !string.IsNullOrEmpty(dllHelp))
            {
                help += Environment.NewLine + dllHelp;
            }

            // The closing hint matches how TryToRecover waits: any key without a parent window,
            // Enter with one.
            if (UGStartup.KeepConsoleAfterFinish)
            {
                if (ConsoleHandle == IntPtr.Zero)
                {
                    help += Resources.CommandLine.PressAnyKey;
                }
                else
                {
                    help += Resources.CommandLine.PressEnter;
                }
            }

            Console.WriteLine(help);
        }

        public void ShowError(ConsoleResult res, MainMode mode)
        {
            // Maps a result code to a message, many of them formatted with the quoted full command
            // line. Codes not listed show nothing.
            string error = "";
            switch (res)
            {
                case ConsoleResult.Error_BadParametrs:
                    error = ProductManager.ReadResource("App/Strings/CommandLine/Errors/BadParameters");
                    break;
                case ConsoleResult.Error_FileDirNotExist:
                    error = ProductManager.ReadResource("App/Strings/CommandLine/Errors/FileDirDoesntExist");
                    break;

                case ConsoleResult.Error_FileDoesntExist:
                    error = ProductManager.ReadResource("App/Strings/CommandLine/Errors/FileDoesntExist");
                    break;

                case ConsoleResult.Error_FileDirIsEmpty:
                    error = ProductManager.ReadResource("App/Strings/CommandLine/Errors/FileDirIsEmpty");
                    error = String.Format(error, FileRoot);
                    break;

                case ConsoleResult.Error_NoLicense:
                    error = ProductManager.ReadResource("App/Strings/CommandLine/Errors/CommandLineNotSupported");

                    // The license type number picks the name in the message: 1, 2 and 3 have
                    // names, and anything else gives "No License".
                    var license = CommonUtils.GetKeyWorker();
                    var licenseName = license.LicenseType == 1
                                          ? "Standart"
                                          : (license.LicenseType == 2
                                                 ? "Enterprise"
                                                 : (license.LicenseType == 3 ? "Service" : "No License"));
                    error = String.Format(error, licenseName);
                    break;

                case ConsoleResult.Error_Key:
                    error = Resources.CommandLine.InvalidSign;
                    break;

                case ConsoleResult.Error_TempDirDoesntExist:
                    error = ProductManager.ReadResource("App/Strings/CommandLine/Errors/TempDirPathDoesntExist");
                    break;

                case ConsoleResult.Error_FileListDoesntExist:
                    error = ProductManager.ReadResource("App/Strings/CommandLine/Errors/FileListNotFound");
                    break;

                case ConsoleResult.Error_FileOutputSFError:
                    error = ProductManager.ReadResource("App/Strings/CommandLine/Errors/SFNotSupported");
                    break;

                case ConsoleResult.Error_OutputFormatBad:
                    {
                        error = Resources.CommandLine.OfBadFormat;
                        break;
                    }
                case ConsoleResult.Error_FiBadFormat:
                    {
                        error = Resources.CommandLine.FiBadFormat;
                        break;
                    }
                case ConsoleResult.Error_SfManyFiles:
                    error = ProductManager.ReadResource("App/Strings/CommandLine/Errors/SfManyFiles");
                    break;
                case ConsoleResult.Error_FileOutputSFNoFilename:
                    error = ProductManager.ReadResource("App/Strings/CommandLine/Errors/SfNoFileName");
                    break;
                case ConsoleResult.Error_RunParamWrong:
                    error = Resources.CommandLine.UnknownArgument;
                    error = string.Format(error, @"""" + Environment.CommandLine + @"""");
                    break;
                case ConsoleResult.Error_WrongFileListType:
                    error = Resources.CommandLine.FileListWrongTypeMessage;
                    var product = new ORProduct(ProductManager.InternalProductHandle);
                    error = string.Format(error, product.Name);
                    break;
                case ConsoleResult.Error_BadCombination:
                    error = ProductManager.ReadResource("App/Strings/CommandLine/Errors/BadCombinationSourceDest");
                    error = String.Format(error, @"""" + Environment.CommandLine + @"""");
                    break;
                case ConsoleResult.Error_BadCombinationSparam:
                    error = Resources.CommandLine.BadCombination;
                    error = string.Format(error, @"""" + Environment.CommandLine + @"""", SParam);
                    break;
                case ConsoleResult.Error_BadCombinationSflatparam:
                    error = Resources.CommandLine.BadCombination;
                    error = string.Format(error, @"""" + Environment.CommandLine + @"""", SflatParam);
                    break;
                case ConsoleResult.Error_BadParametr:
                    error = ProductManager.ReadResource("App/Strings/CommandLine/Errors/BadParametr");
                    error = string.Format(error, @"""" + Environment.CommandLine + @"""", @"""" + ErrorParameter + @"""");
                    break;
            }

            if (!string.IsNullOrEmpty(error))
            {
                // In Console mode the message is printed and help follows, except for license and
                // key errors. Other modes show a warning box.
                if (mode == MainMode.Console)
                {
                    Console.WriteLine();
                    Console.WriteLine(error);
                    switch (res)
                    {
                        case ConsoleResult.Error_BadParametrs:
                            ShowHelp();
                            break;
                        case ConsoleResult.Error_NoLicense:
                        case ConsoleResult.Error_Key:
                            return;
                        default:
                            ShowHelp();
                            break;
                    }
                }
                else
                {
                    MessageBox.Show(error, Resources.Common.CompanyName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }
    }
}
