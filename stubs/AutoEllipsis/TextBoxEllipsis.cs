// Stand-in for AutoEllipsis.TextBoxEllipsis: a rich text box that shows its text cut with "..." to fit its width.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace AutoEllipsis
{
    public class TextBoxEllipsis : RichTextBox
    {
        private string _fullText = string.Empty;
        private EllipsisFormat _autoEllipsis;
        private bool _updating;

        public TextBoxEllipsis()
        {
            TextToolTip = new ToolTip();
            HighlightedWords = new List<string>();
            HighlightedColor = Color.Yellow;
        }

        public ToolTip TextToolTip { get; }
        public List<string> HighlightedWords { get; }
        public Color HighlightedColor { get; set; }
        public bool ShowToolTipWhenMaximized { get; set; }
        public bool IsEllipsis { get; private set; }

        public EllipsisFormat AutoEllipsis
        {
            get { return _autoEllipsis; }
            set
            {
                _autoEllipsis = value;
                RefreshText();
            }
        }

        protected override void OnTextChanged(EventArgs e)
        {
            if (_updating)
            {
                return;
            }
            _fullText = base.Text;
            RefreshText();
            base.OnTextChanged(e);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            RefreshText();
        }

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            RefreshText();
        }

        private void RefreshText()
        {
            if (TextToolTip == null)
            {
                return;
            }
            string shown = Multiline ? _fullText : Ellipsis.Compact(_fullText, Font, ClientSize.Width, _autoEllipsis);
            IsEllipsis = shown != _fullText;
            if (base.Text != shown)
            {
                _updating = true;
                try
                {
                    base.Text = shown;
                    foreach (string word in HighlightedWords)
                    {
                        for (int i = shown.IndexOf(word, StringComparison.CurrentCultureIgnoreCase); word.Length > 0 && i >= 0;
                             i = shown.IndexOf(word, i + word.Length, StringComparison.CurrentCultureIgnoreCase))
                        {
                            Select(i, word.Length);
                            SelectionBackColor = HighlightedColor;
                        }
                    }
                    Select(0, 0);
                }
                finally
                {
                    _updating = false;
                }
            }
            TextToolTip.SetToolTip(this, IsEllipsis || (ShowToolTipWhenMaximized && Multiline) ? _fullText : null);
        }
    }
}
