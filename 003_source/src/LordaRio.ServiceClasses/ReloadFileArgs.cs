namespace LordaRio.ServiceClasses
{
    /// <summary>
    /// File to open again, with or without the engine cache and with the folder of its logs.
    /// </summary>
    public class ReloadFileArgs
    {
        public ReloadFileArgs(string fileName, bool useCache, string logFilesPath)
        {
            FileName = fileName;
            UseCache = useCache;
            LogFilesPath = logFilesPath;
        }

        public string FileName { get; private set; }

        public bool UseCache { get; private set; }

        public string LogFilesPath { get; private set; }
    }
}
