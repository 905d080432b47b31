using System.Windows.Forms;

namespace LordaRio.UI.Controls
{
    /// <summary>
    /// Panel that paints nothing: it catches the mouse and drag events over the controls behind it.
    /// </summary>
    public class TransparentPanel : Panel
    {
        private const int WsExTransparent = 0x20;

        protected override CreateParams CreateParams
        {
            get
            {
                var createParams = base.CreateParams;
                createParams.ExStyle |= WsExTransparent;
                return createParams;
            }
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }
    }
}
