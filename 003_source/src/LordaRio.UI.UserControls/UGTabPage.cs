using System.Windows.Forms;

namespace LordaRio.UI.UserControls
{
    /// <summary>
    /// Page of the preview tab control; painted double-buffered.
    /// </summary>
    public class UGTabPage : TabPage
    {
        public UGTabPage()
        {
            DoubleBuffered = true;
        }
    }
}
