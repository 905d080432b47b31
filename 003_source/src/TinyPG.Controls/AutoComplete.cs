using System;
using System.Drawing;
using System.Windows.Forms;

namespace TinyPG.Controls
{
    /// <summary>
    /// Popup list of words for a text editor: opens while a word is typed (or on Ctrl+Space),
    /// Up/Down/PageUp/PageDown move in the list, Enter/Tab/double click insert the word, Escape closes
    /// </summary>
    public class AutoComplete : Form
    {
        private const int MaxVisibleItems = 10;

        public ListBox WordList;

        protected readonly RichTextBox Editor;

        public event EventHandler AutoCompleteShowing;
        public event EventHandler AutoCompleteShown;

        /// <summary>
        /// True while the popup is being shown (the editor may lose the focus meanwhile)
        /// </summary>
        public bool IsShowing { get; private set; }

        public AutoComplete(RichTextBox editor)
        {
            Editor = editor;

            WordList = new ListBox();
            WordList.Dock = DockStyle.Fill;
            WordList.IntegralHeight = false;
            WordList.MouseDoubleClick += WordList_MouseDoubleClick;
            Controls.Add(WordList);

            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            TopMost = true;
            Size = new Size(150, 100);

            Editor.KeyDown += Editor_KeyDown;
            Editor.KeyUp += Editor_KeyUp;
            Editor.LostFocus += Editor_LostFocus;
            Editor.MouseDown += Editor_MouseDown;
        }

        protected override bool ShowWithoutActivation
        {
            get { return true; }
        }

        public void UnsubscribeEvents()
        {
            Editor.KeyDown -= Editor_KeyDown;
            Editor.KeyUp -= Editor_KeyUp;
            Editor.LostFocus -= Editor_LostFocus;
            Editor.MouseDown -= Editor_MouseDown;
        }

        /// <summary>
        /// Fits the popup to the words of the list
        /// </summary>
        public void UpdateFormSize()
        {
            int width = 100;
            foreach (object item in WordList.Items)
                width = Math.Max(width, TextRenderer.MeasureText(item.ToString(), WordList.Font).Width + SystemInformation.VerticalScrollBarWidth + 8);
            int rows = Math.Max(1, Math.Min(WordList.Items.Count, MaxVisibleItems));
            Size = new Size(width, rows * WordList.ItemHeight + 4);
        }

        /// <summary>
        /// The part of the text before the caret that the selected word replaces; null if the list does not fit it
        /// </summary>
        protected virtual string CurrentWord()
        {
            string text = TextBeforeCaret();
            int start = text.Length;
            while (start > 0 && !char.IsWhiteSpace(text[start - 1]))
                start--;
            return text.Substring(start);
        }

        /// <summary>
        /// Whether the list opens by itself when nothing of a word is typed yet
        /// </summary>
        protected virtual bool ShowOnEmptyWord
        {
            get { return false; }
        }

        protected string TextBeforeCaret()
        {
            return Editor.Text.Substring(0, Math.Min(Editor.SelectionStart, Editor.Text.Length));
        }

        protected int FindItem(string word)
        {
            for (int i = 0; i < WordList.Items.Count; i++)
            {
                if (WordList.Items[i].ToString().StartsWith(word, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }

        protected virtual void InsertSelectedWord()
        {
            string word = CurrentWord() ?? "";
            if (WordList.SelectedItem != null)
            {
                int start = Editor.SelectionStart - word.Length;
                string text = WordList.SelectedItem.ToString();
                if (word.Length == 0 && start > 0 && !char.IsWhiteSpace(Editor.Text[start - 1]) && Editor.Text[start - 1] != '(')
                    text = " " + text;
                Editor.Select(start, word.Length);
                Editor.SelectedText = text;
            }
            Hide();
        }

        private void ShowList(bool force)
        {
            string word = CurrentWord();
            int index = word == null ? -1 : FindItem(word);
            if (WordList.Items.Count == 0 || (!force && (index < 0 || (word.Length == 0 && !ShowOnEmptyWord))))
            {
                Hide();
                return;
            }
            WordList.SelectedIndex = Math.Max(index, 0);
            if (Visible)
                return;

            IsShowing = true;
            AutoCompleteShowing?.Invoke(this, EventArgs.Empty);
            Point caret = Editor.GetPositionFromCharIndex(Math.Max(0, Editor.SelectionStart - 1));
            Location = Editor.PointToScreen(new Point(caret.X, caret.Y + Editor.Font.Height + 2));
            UpdateFormSize();
            Show();
            Editor.Focus();
            IsShowing = false;
            AutoCompleteShown?.Invoke(this, EventArgs.Empty);
        }

        private void MoveSelection(int delta)
        {
            if (WordList.Items.Count == 0)
                return;
            WordList.SelectedIndex = Math.Max(0, Math.Min(WordList.Items.Count - 1, WordList.SelectedIndex + delta));
        }

        private void Editor_KeyDown(object sender, KeyEventArgs e)
        {
            if (!Enabled)
                return;
            if (e.KeyCode == Keys.Space && e.Control)
            {
                ShowList(true);
            }
            else if (!Visible)
            {
                return;
            }
            else
            {
                int page = Math.Max(1, WordList.ClientSize.Height / WordList.ItemHeight);
                switch (e.KeyCode)
                {
                    case Keys.Escape: Hide(); break;
                    case Keys.Enter:
                    case Keys.Tab: InsertSelectedWord(); break;
                    case Keys.Up: MoveSelection(-1); break;
                    case Keys.Down: MoveSelection(1); break;
                    case Keys.PageUp: MoveSelection(-page); break;
                    case Keys.PageDown: MoveSelection(page); break;
                    default: return;
                }
            }
            e.Handled = true;
            e.SuppressKeyPress = true;
        }

        private void Editor_KeyUp(object sender, KeyEventArgs e)
        {
            if (!Enabled || e.Control || e.Alt)
                return;
            switch (e.KeyCode)
            {
                case Keys.Escape: case Keys.Enter: case Keys.Tab:
                case Keys.Up: case Keys.Down: case Keys.Left: case Keys.Right:
                case Keys.PageUp: case Keys.PageDown: case Keys.Home: case Keys.End:
                case Keys.ShiftKey: case Keys.ControlKey: case Keys.Menu:
                    return;
            }
            ShowList(false);
        }

        private void Editor_LostFocus(object sender, EventArgs e)
        {
            if (!Visible)
                return;
            BeginInvoke((MethodInvoker)delegate
            {
                if (!ContainsFocus && !Editor.Focused)
                    Hide();
            });
        }

        private void Editor_MouseDown(object sender, MouseEventArgs e)
        {
            Hide();
        }

        private void WordList_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            InsertSelectedWord();
            Editor.Focus();
        }
    }
}
