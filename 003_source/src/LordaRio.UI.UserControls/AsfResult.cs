namespace LordaRio.UI.UserControls
{
    /// <summary>
    /// Result of adding a search field to a find query.
    /// </summary>
    public enum AsfResult
    {
        Added,
        NotAdded,
        Error
    }
}
