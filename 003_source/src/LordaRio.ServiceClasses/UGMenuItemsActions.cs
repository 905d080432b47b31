namespace LordaRio.ServiceClasses
{
    /// <summary>
    /// What to do with a menu item.
    /// </summary>
    public enum UGMenuItemsActions
    {
        Enable,
        Disable,
        Show,
        Hide
    }
}
