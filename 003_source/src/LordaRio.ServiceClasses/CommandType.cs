namespace LordaRio.ServiceClasses
{
    /// <summary>
    /// What a command line path names.
    /// </summary>
    public enum CommandType
    {
        File = 1,
        Dir,
        Mask,
        List
    }
}
