using System;
using System.Windows.Forms;
using LordaRio.UI.Common;

namespace LordaRio.UI.Controls
{
    /// <summary>
    /// Edit menu of the text boxes: undo, cut, copy, paste, delete, select all.
    /// </summary>
    public class UGTextBoxContextMenu : ContextMenuStrip
    {
        private readonly ToolStripMenuItem _undo;
        private readonly ToolStripMenuItem _cut;
        private readonly ToolStripMenuItem _copy;
        private readonly ToolStripMenuItem _paste;
        private readonly ToolStripMenuItem _delete;
        private readonly ToolStripMenuItem _selectAll;

        public UGTextBoxContextMenu()
        {
            _undo = new ToolStripMenuItem(string.Empty, null, (sender, e) => TextBox.Undo());
            _cut = new ToolStripMenuItem(string.Empty, null, (sender, e) => TextBox.Cut());
            _copy = new ToolStripMenuItem(string.Empty, null, (sender, e) => TextBox.Copy());
            _paste = new ToolStripMenuItem(string.Empty, null, (sender, e) => TextBox.Paste());
            _delete = new ToolStripMenuItem(string.Empty, null, (sender, e) => TextBox.SelectedText = string.Empty);
            _selectAll = new ToolStripMenuItem(string.Empty, null, (sender, e) => TextBox.SelectAll());
            Items.AddRange(new ToolStripItem[] { _undo, new ToolStripSeparator(), _cut, _copy, _paste, _delete, new ToolStripSeparator(), _selectAll });
            InitializeStrings();
        }

        private TextBoxBase TextBox
        {
            get { return SourceControl as TextBoxBase; }
        }

        public void InitializeStrings()
        {
            _undo.Text = ProductManager.ReadResource("App/Strings/TextBoxMenu/Undo");
            _cut.Text = ProductManager.ReadResource("App/Strings/TextBoxMenu/Cut");
            _copy.Text = ProductManager.ReadResource("App/Strings/TextBoxMenu/Copy");
            _paste.Text = ProductManager.ReadResource("App/Strings/TextBoxMenu/Paste");
            _delete.Text = ProductManager.ReadResource("App/Strings/TextBoxMenu/Delete");
            _selectAll.Text = ProductManager.ReadResource("App/Strings/TextBoxMenu/SelectAll");
        }

        protected override void OnOpening(System.ComponentModel.CancelEventArgs e)
        {
            base.OnOpening(e);
            var textBox = TextBox;
            if (textBox == null)
            {
                e.Cancel = true;
                return;
            }
            var hasSelection = textBox.SelectionLength > 0;
            _undo.Enabled = !textBox.ReadOnly && textBox.CanUndo;
            _cut.Enabled = !textBox.ReadOnly && hasSelection;
            _copy.Enabled = hasSelection;
            _paste.Enabled = !textBox.ReadOnly && Clipboard.ContainsText();
            _delete.Enabled = !textBox.ReadOnly && hasSelection;
            _selectAll.Enabled = textBox.TextLength > 0;
        }
    }
}
