namespace LordaRio.ServiceClasses
{
    /// <summary>
    /// Priority of a status bar message: the highest one with a text is shown.
    /// </summary>
    public enum StatusMessagePriority
    {
        MP_NORMAL,
        MP_PARSE,
        MP_RECOVER,
        MP_SEARCH,
        MP_GETITEMS,
        MP_TOPLEVEL,
        SMP_ERROR
    }
}
