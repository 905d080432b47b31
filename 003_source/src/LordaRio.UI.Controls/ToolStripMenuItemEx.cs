using System.Windows.Forms;

namespace LordaRio.UI.Controls
{
    /// <summary>
    /// Menu item of the main menu and the context menus.
    /// </summary>
    public class ToolStripMenuItemEx : ToolStripMenuItem
    {
    }
}
