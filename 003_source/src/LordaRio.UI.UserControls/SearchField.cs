namespace LordaRio.UI.UserControls
{
    /// <summary>
    /// Criteria of the mail search (quick search keywords, advanced search form, console /auto s).
    /// </summary>
    public enum SearchField
    {
        HasWords,
        DoesntHaveWords,
        From,
        To,
        Subject,
        Body,
        HasAttach,
        DateFrom,
        DateTo
    }
}
