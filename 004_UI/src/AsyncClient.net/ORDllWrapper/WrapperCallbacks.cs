namespace ORDllWrapper
{
    public delegate void WriteDiagLog(string text, int id);

    public delegate void SetStatusLabel(string text, int id);

    public delegate void SetProgressBar(int percent, int id);

    public delegate void RecoveryEnds(int id);

    public delegate void LogCallback(string text);
}
