using System.Drawing;
using System.Windows.Forms;

namespace LordaRio.UI.Controls
{
    /// <summary>
    /// Text box that shows a grey hint while it is empty and not focused.
    /// </summary>
    public class CueTextBox : TextBox
    {
        private const int WmPaint = 0x000F;
        private string _cue;

        public string Cue
        {
            get { return _cue; }
            set
            {
                _cue = value;
                Invalidate();
            }
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            if (m.Msg == WmPaint && !Focused && TextLength == 0 && !string.IsNullOrEmpty(_cue))
            {
                using (var graphics = CreateGraphics())
                {
                    TextRenderer.DrawText(graphics, _cue, Font, ClientRectangle, SystemColors.GrayText, BackColor,
                                          TextFormatFlags.Left | TextFormatFlags.VerticalCenter);
                }
            }
        }

        protected override void OnGotFocus(System.EventArgs e)
        {
            base.OnGotFocus(e);
            Invalidate();
        }

        protected override void OnLostFocus(System.EventArgs e)
        {
            base.OnLostFocus(e);
            Invalidate();
        }
    }
}
