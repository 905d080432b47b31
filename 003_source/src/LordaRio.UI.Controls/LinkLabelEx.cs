using System.Windows.Forms;

namespace LordaRio.UI.Controls
{
    /// <summary>
    /// Link label that shows the hand cursor over its link only.
    /// </summary>
    public class LinkLabelEx : LinkLabel
    {
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            Cursor = PointInLink(e.X, e.Y) != null ? Cursors.Hand : Cursors.Default;
        }
    }
}
