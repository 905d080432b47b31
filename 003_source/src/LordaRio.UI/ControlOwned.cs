namespace LordaRio.UI
{
    /// <summary>
    /// Panel that owns a control: the main (source) workspace, the destination, a search dialog tree,
    /// or a search page (its id, greater than zero). Callers spell the main panel several ways
    /// (the declaration order makes Main the name of the value).
    /// </summary>
    public enum ControlOwned
    {
        FirstPanel = Main,
        Source = Main,
        Unknown = Main,
        Main = 0,
        NONE = Main,
        SimpleSearch = Main,
        Destination = -1,
        SearchDialogTree = -2
    }
}
