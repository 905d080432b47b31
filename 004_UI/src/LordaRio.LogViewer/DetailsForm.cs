using System.Drawing;
using System.Windows.Forms;

namespace LordaRio.LogViewer
{
    /// <summary>
    /// Shows one log entry in full.
    /// </summary>
    public class DetailsForm : Form
    {
        private DetailsForm(LogEntry entry)
        {
            var tbDetails = new TextBox();
            tbDetails.Name = "tbDetails";
            tbDetails.Multiline = true;
            tbDetails.ReadOnly = true;
            tbDetails.ScrollBars = ScrollBars.Both;
            tbDetails.Dock = DockStyle.Fill;
            tbDetails.Lines = string.Format("Time: {0:yyyy-MM-dd HH:mm:ss.fff}\nProduct: {1}\nType: {2}\n\n{3}",
                                            entry.Time, entry.Product, entry.Type, entry.Message).Split('\n');

            var bClose = new Button();
            bClose.Name = "bClose";
            bClose.Text = "Close";
            bClose.Dock = DockStyle.Bottom;
            bClose.DialogResult = DialogResult.OK;

            Controls.Add(tbDetails);
            Controls.Add(bClose);
            AcceptButton = bClose;
            CancelButton = bClose;
            ClientSize = new Size(600, 350);
            StartPosition = FormStartPosition.CenterParent;
            Text = "Entry details";
        }

        public static void Execute(LogEntry entry)
        {
            using (var form = new DetailsForm(entry))
            {
                form.ShowDialog();
            }
        }
    }
}
