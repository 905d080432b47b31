namespace LordaRio.UI.Common
{
    /// <summary>
    /// Results of the console run; the callers name the same result several ways.
    /// </summary>
    public enum ConsoleResult
    {
        Error_None = 0,
        Success = Error_None,
        Successfully = Error_None,
        Warnings = 1,
        Errors = 2,
        InitializingError = 3,
        InputError = Error_BadParametrs,
        InvalidCommand = Error_BadParametr,
        Error_Help = 6,
        HelpRequested = Error_Help,
        Error_NoLicense = 7,
        NotSupportedLicense = Error_NoLicense,
        Error_CmdNotSupportedByLicense = 8,
        NotSupportedEdition = Error_CmdNotSupportedByLicense,
        CommandLineParameterInvalid = Error_RunParamWrong,
        CheckNotInitedError = Error_Key,
        Error_Key = 11,
        Error_CommandLineNotSupported = 12,
        Error_BadParametr = 13,
        Error_BadParametrs = 14,
        Error_BadCombination = 15,
        Error_BadCombinationSparam = 16,
        Error_BadCombinationSflatparam = 17,
        Error_FileDoesntExist = 18,
        Error_FileDirNotExist = 19,
        Error_FileDirIsEmpty = 20,
        Error_FileListDoesntExist = 21,
        Error_WrongFileListType = 22,
        Error_TempDirDoesntExist = 23,
        Error_SfManyFiles = 24,
        Error_FileOutputSFNoFilename = 25,
        Error_FileOutputSFError = 26,
        Error_RunParamWrong = 27,
        Error_OutputFormatBad = 28,
        Error_FiBadFormat = 29
    }
}
