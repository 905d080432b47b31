namespace LordaRio.ServiceClasses
{
    /// <summary>
    /// Toolbar buttons changed their state: the menu follows.
    /// </summary>
    public delegate void UGVisibilityChangedDelegate(UGVisibilityEventArgs e);
}
