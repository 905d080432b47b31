namespace LordaRio.ServiceClasses
{
    /// <summary>
    /// Log entry kind. Callers spell the same kind several ways: those spellings are aliases.
    /// </summary>
    public enum LogType
    {
        Info = 0,
        INFO = Info,
        INF = Info,
        Normal = Info,
        Default = Info,
        Warning = 1,
        WARNING = Warning,
        LT_WARNING = Warning,
        Error = 2,
        ERROR = Error,
        ERR = Error,
        LogError = Error,
        LogERROR = Error,
        logError = Error,
        logERROR = Error,
        LogTypeError = Error,
        LT_ERROR = Error,
        llError = Error,
        Fatal = 3,
        Debug = 4,
        DEBUG = Debug,
        LogDEBUG = Debug,
        Trace = 5,
        TRACE = Trace,
        LogTrace = Trace,
        File = 6,
        FILE = File,
        FileOnly = File,
        ToFile = File,
        FileMain = File,
        FILE_INFO = File,
        FileError = 7,
        FILE_ERROR = FileError,
        ErrorsOnly = FileError,
        SilentError = FileError,
        FileWarn = 8,
        FileAndConsole = 9,
        FileAndConsoleWithTrace = 10,
        CONSOLE = 11,
        FileAndEvent = 12,
        FileAndService = 13,
        FileAndView = 14,
        FILE_AND_VIEW = FileAndView,
        Full = 15,
        LogTypeFull = Full
    }
}
