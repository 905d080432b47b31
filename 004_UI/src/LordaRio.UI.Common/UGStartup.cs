using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AsyncClient.DataTypes.Full;

namespace LordaRio.UI.Common
{
    /// <summary>
    /// The command line: the program's own switches set these fields; the rest is handed on to the console.
    /// </summary>
    public static class UGStartup
    {
        // The main window is the default run; the console and the licence manager modes are set from the arguments.
        public static MainMode RunMode = MainMode.Wizard;
        public static bool IsIncorrectParams;
        public static bool SetLanguageAndCloseApp;
        public static bool InitDirSet;
        public static string InitDir = "";
        public static bool InputFileSet;
        public static string InputFile = "";
        public static string TransactionLogsDir = "";
        public static bool NeedClearTemp;
        public static bool NeedShowSwitchList;
        public static bool ShowSearchEdbForm;
        public static bool IsDebugMode;
        public static bool FullDebug;
        public static bool ShowErrorInConsole = Environment.GetCommandLineArgs().Length > 1;
        public static bool KeepConsoleAfterFinish;
        public static bool UseStream;
        public static bool UseStreamFile;
        public static bool UseAwsStream;
        public static bool UseAzure;
        public static string StmPath = "";
        public static string InjectionUser = "";
        public static string InjectionPassword = "";
        public static List<InitParam> InitParams = new List<InitParam>();
        public static List<string> ListParamList = new List<string>();
        public static List<List<string>> PreParamList = new List<List<string>>();
        public static List<List<string>> PostParamList = new List<List<string>>();

        /// <summary>
        /// The arguments the program was started with.
        /// </summary>
        public static string[] ParseCommandLine()
        {
            return ParseCommandLine(string.Join(" ", Environment.GetCommandLineArgs().Skip(1).Select(Quote)));
        }

        /// <summary>
        /// Splits a command line into arguments: blanks separate them, except inside quotes and braces.
        /// </summary>
        public static string[] ParseCommandLine(string commandLine)
        {
            var args = new List<string>();
            var current = new StringBuilder();
            bool quoted = false;
            int braces = 0;
            foreach (char c in commandLine ?? "")
            {
                if (c == '"')
                {
                    quoted = !quoted;
                    continue;
                }
                if (!quoted)
                {
                    if (c == '{') braces++;
                    if (c == '}') braces--;
                    if (char.IsWhiteSpace(c) && braces <= 0)
                    {
                        if (current.Length > 0) args.Add(current.ToString());
                        current.Clear();
                        continue;
                    }
                }
                current.Append(c);
            }
            if (current.Length > 0)
            {
                args.Add(current.ToString());
            }
            IsIncorrectParams = quoted || braces != 0;
            return args.ToArray();
        }

        /// <summary>
        /// Takes the program's own switches out of the arguments; the console's ones stay.
        /// </summary>
        public static void ProcessCommandLine(ref string[] args)
        {
            var rest = new List<string>();
            foreach (string arg in args)
            {
                string name = arg.Split('=')[0].ToLowerInvariant();
                string value = arg.Length > name.Length + 1 ? arg.Substring(name.Length + 1) : "";
                switch (name)
                {
                    case "/debugmode":
                        IsDebugMode = true;
                        break;
                    case "/cleartemp":
                        NeedClearTemp = true;
                        break;
                    case "/switchlist":
                        NeedShowSwitchList = true;
                        break;
                    case "/showsearchedb":
                        ShowSearchEdbForm = true;
                        break;
                    case "/restartapp":
                        break;
                    case "/initdir":
                        InitDirSet = value.Length > 0;
                        InitDir = value;
                        IsIncorrectParams |= !InitDirSet;
                        break;
                    case "/inputfile":
                        InputFileSet = value.Length > 0;
                        InputFile = value;
                        if (InitDir.Length == 0 && InputFileSet)
                        {
                            InitDir = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(value));
                        }
                        IsIncorrectParams |= !InputFileSet;
                        break;
                    case "/logsdir":
                        TransactionLogsDir = value;
                        IsIncorrectParams |= value.Length == 0;
                        break;
                    case "/setlanguage":
                        SetLanguageAndCloseApp = ProductManager.Languages.Any(l => l.Abbreviation == value);
                        if (SetLanguageAndCloseApp)
                        {
                            XmlManager.ResourceSet(ProductManager.InternalProductHandle, "Language", value);
                        }
                        IsIncorrectParams |= !SetLanguageAndCloseApp;
                        break;
                    default:
                        if (name == "/list" && value.StartsWith("{"))
                        {
                            ListParamList.AddRange(SplitList(value));
                        }
                        else if (name == "/pre" || name == "/post")
                        {
                            (name == "/pre" ? PreParamList : PostParamList).Add(SplitList(value));
                        }
                        rest.Add(arg);
                        break;
                }
            }
            args = rest.ToArray();
            ShowErrorInConsole = args.Length > 0;
        }

        private static List<string> SplitList(string value)
        {
            return value.Trim('{', '}').Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
        }

        private static string Quote(string arg)
        {
            return arg.IndexOfAny(new[] { ' ', '\t' }) >= 0 && !arg.Contains("{") ? "\"" + arg + "\"" : arg;
        }
    }
}
