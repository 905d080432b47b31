namespace LordaRio.ServiceClasses
{
    /// <summary>
    /// Where the restore prefix is added to folder names (kept as a number in the user settings).
    /// </summary>
    public enum RestorePrefixMod
    {
        No = 0,
        None = No,
        Injection,
        Pst,
        Both
    }
}
