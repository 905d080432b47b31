using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using LordaRio.ServiceClasses;

namespace LordaRio.UI.Common
{
    /// <summary>
    /// Message box with an icon, the message and, when given, a link the user may open.
    /// </summary>
    public class ORMessageBox : Form
    {
        private ORMessageBox(string caption, string text, string link, Icon icon)
        {
            Text = caption;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Padding = new Padding(12);

            var layout = new TableLayoutPanel { AutoSize = true, ColumnCount = 2 };
            layout.Controls.Add(new PictureBox { Image = icon.ToBitmap(), Size = icon.Size, Margin = new Padding(0, 0, 12, 0) }, 0, 0);
            layout.Controls.Add(new Label { Text = text, AutoSize = true, MaximumSize = new Size(400, 0) }, 1, 0);
            if (!string.IsNullOrEmpty(link))
            {
                var linkLabel = new LinkLabel { Text = link, AutoSize = true };
                linkLabel.LinkClicked += (sender, e) => OpenLink(link);
                layout.Controls.Add(linkLabel, 1, 1);
            }
            var ok = new Button { Text = Resources.Dialogs.Ok, DialogResult = DialogResult.OK, Anchor = AnchorStyles.Right };
            layout.Controls.Add(ok, 1, 2);
            AcceptButton = ok;
            Controls.Add(layout);
        }

        public static DialogResult Execute(string caption, string text, string link, Icon icon, IWin32Window owner = null)
        {
            using (var box = new ORMessageBox(caption, text, link, icon))
            {
                return box.ShowDialog(owner);
            }
        }

        private static void OpenLink(string link)
        {
            try
            {
                Process.Start(link);
            }
            catch (Exception ex)
            {
                Logger.Log(LogType.Error, "ORMessageBox: cannot open " + link + ". " + ex.Message);
            }
        }
    }
}
