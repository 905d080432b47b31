namespace LordaRio.UI.UserControls
{
    public delegate void NavigatingEventHandler(object sender, NavigatingEventArgs e);
}
