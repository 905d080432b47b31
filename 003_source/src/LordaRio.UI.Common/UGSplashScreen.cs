using System.Drawing;
using System.Windows.Forms;

namespace LordaRio.UI.Common
{
    /// <summary>
    /// Window shown while the program loads: the product caption over a line of text.
    /// </summary>
    public class UGSplashScreen : Form
    {
        private readonly Label _caption;
        private readonly Label _text;

        public UGSplashScreen(string text, int width, int height)
        {
            FormBorderStyle = FormBorderStyle.FixedSingle;
            ControlBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(width, height);
            BackColor = SystemColors.Window;

            _caption = new Label
                       {
                           Dock = DockStyle.Top,
                           Height = height / 3,
                           TextAlign = ContentAlignment.MiddleCenter,
                           Font = new Font(Font.FontFamily, Font.Size * 1.5f, FontStyle.Bold)
                       };
            _text = new Label
                    {
                        Dock = DockStyle.Fill,
                        TextAlign = ContentAlignment.MiddleCenter,
                        Text = text
                    };
            Controls.Add(_text);
            Controls.Add(_caption);
        }

        public void SetCaption(string caption)
        {
            _caption.Text = caption;
            Text = caption;
        }

        public void SetText(string text)
        {
            _text.Text = text;
        }
    }
}
