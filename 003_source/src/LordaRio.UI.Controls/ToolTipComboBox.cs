using System;
using System.Drawing;
using System.Windows.Forms;

namespace LordaRio.UI.Controls
{
    /// <summary>
    /// Owner-drawn combo box whose drop-down shows the whole text of an item too wide for it in a tool tip.
    /// </summary>
    public class ToolTipComboBox : ComboBox
    {
        private readonly ToolTip _toolTip = new ToolTip();

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            base.OnDrawItem(e);
            if (e.Index < 0)
            {
                return;
            }
            e.DrawBackground();
            var text = GetItemText(Items[e.Index]);
            TextRenderer.DrawText(e.Graphics, text, e.Font, e.Bounds, e.ForeColor, TextFormatFlags.Left | TextFormatFlags.VerticalCenter);
            if (DroppedDown && (e.State & DrawItemState.Selected) == DrawItemState.Selected)
            {
                if (TextRenderer.MeasureText(text, e.Font).Width > e.Bounds.Width)
                {
                    _toolTip.Show(text, this, e.Bounds.Right, e.Bounds.Bottom + Height);
                }
                else
                {
                    _toolTip.Hide(this);
                }
            }
            e.DrawFocusRectangle();
        }

        protected override void OnDropDownClosed(EventArgs e)
        {
            base.OnDropDownClosed(e);
            _toolTip.Hide(this);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _toolTip.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
