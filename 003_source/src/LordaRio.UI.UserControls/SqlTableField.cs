using System;
using System.Drawing;
using System.Windows.Forms;

namespace LordaRio.UI.UserControls
{
    /// <summary>
    /// Row of the related-data search: check box of a table that refers to the searched one.
    /// </summary>
    public class SqlTableField : UserControl
    {
        private readonly CheckBox _check;
        private bool _suppressCheckChanged;

        public event EventHandler CheckChanged;

        public SqlTableField(SqlTableFieldsPanel.TableId table)
        {
            Table = table;
            _check = new CheckBox { Text = table.Name, AutoEllipsis = true, Location = new Point(3, 2), Height = 18 };
            _check.CheckedChanged += (s, e) =>
            {
                if (!_suppressCheckChanged && CheckChanged != null)
                    CheckChanged(this, e);
            };
            Controls.Add(_check);
            Height = 22;
        }

        public SqlTableFieldsPanel.TableId Table { get; private set; }

        public bool IsChecked
        {
            get { return _check.Checked; }
        }

        /// <summary>
        /// Sets the check without raising CheckChanged (restoring a saved form).
        /// </summary>
        public void SetControlCheckState(bool state)
        {
            _suppressCheckChanged = true;
            _check.Checked = state;
            _suppressCheckChanged = false;
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            _check.Width = Math.Max(ClientSize.Width - 6, 20);
        }
    }
}
