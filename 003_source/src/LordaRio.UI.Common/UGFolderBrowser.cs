using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace LordaRio.UI.Common
{
    /// <summary>
    /// Dialog that asks for a folder (and, when saving to PST, for the PST format).
    /// </summary>
    public class UGFolderBrowser : Form
    {
        private readonly Label _text;
        private readonly TextBox _path;
        private readonly Button _browse;
        private readonly RadioButton _unicode;
        private readonly RadioButton _ansi;
        private readonly Button _ok;
        private bool _showNewFolderButton;

        public UGFolderBrowser()
        {
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(420, 150);

            _text = new Label { Location = new Point(12, 12), Size = new Size(396, 30) };
            _path = new TextBox { Location = new Point(12, 45), Size = new Size(310, 20) };
            _browse = new Button { Location = new Point(328, 43), Size = new Size(80, 24), Text = ProductManager.ReadResource("App/Strings/FolderBrowser/Browse") };
            _browse.Click += BrowseClick;
            _unicode = new RadioButton { Location = new Point(12, 75), AutoSize = true, Text = ProductManager.ReadResource("App/Strings/FolderBrowser/PstUnicode"), Checked = true };
            _ansi = new RadioButton { Location = new Point(210, 75), AutoSize = true, Text = ProductManager.ReadResource("App/Strings/FolderBrowser/PstAnsi") };
            _ok = new Button { Location = new Point(247, 115), Size = new Size(75, 24), Text = Resources.Dialogs.Ok };
            _ok.Click += OkClick;
            var cancel = new Button { Location = new Point(333, 115), Size = new Size(75, 24), Text = Resources.Dialogs.Cancel, DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[] { _text, _path, _browse, _unicode, _ansi, _ok, cancel });
            AcceptButton = _ok;
            CancelButton = cancel;
            PstEncoding = UGController.PstEncodings.None;
        }

        /// <summary>
        /// The PST format the user chose; None when the dialog did not ask for one.
        /// </summary>
        public UGController.PstEncodings PstEncoding { get; private set; }

        /// <summary>
        /// Asks for a folder; null when the user cancels.
        /// </summary>
        public string SelectFolder(string description, string initialPath, IntPtr owner, string text, UGController.PstEncodings encoding, bool showNewFolderButton)
        {
            Text = description;
            _text.Text = text;
            _path.Text = initialPath;
            _showNewFolderButton = showNewFolderButton;
            var askEncoding = encoding != UGController.PstEncodings.None;
            _unicode.Visible = _ansi.Visible = askEncoding;
            _ansi.Checked = encoding == UGController.PstEncodings.ANSI;
            _unicode.Checked = !_ansi.Checked;

            var ownerControl = Control.FromHandle(owner);
            var result = ownerControl != null ? ShowDialog(ownerControl) : ShowDialog();
            if (result != DialogResult.OK)
            {
                return null;
            }
            if (askEncoding)
            {
                PstEncoding = _ansi.Checked ? UGController.PstEncodings.ANSI : UGController.PstEncodings.Unicode;
            }
            return _path.Text;
        }

        public string SelectFolder(string initialPath, string text)
        {
            return SelectFolder(Resources.FolderBrowser.DialogTitle, initialPath, IntPtr.Zero, text, UGController.PstEncodings.None, true);
        }

        private void BrowseClick(object sender, EventArgs e)
        {
            using (var dialog = new FolderBrowserDialog { Description = _text.Text, ShowNewFolderButton = _showNewFolderButton })
            {
                if (Directory.Exists(_path.Text))
                {
                    dialog.SelectedPath = _path.Text;
                }
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    _path.Text = dialog.SelectedPath;
                }
            }
        }

        private void OkClick(object sender, EventArgs e)
        {
            if (!Directory.Exists(_path.Text))
            {
                MessageBox.Show(this, ProductManager.ReadResource("App/Strings/FolderBrowser/FolderNotFound"), Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            DialogResult = DialogResult.OK;
        }
    }
}
