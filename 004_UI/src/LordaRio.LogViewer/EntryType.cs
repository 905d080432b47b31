namespace LordaRio.LogViewer
{
    /// <summary>
    /// Type of a log entry, as written in the type attribute of the log.
    /// </summary>
    public enum EntryType
    {
        Debug,
        Info,
        Warning,
        Error
    }
}
