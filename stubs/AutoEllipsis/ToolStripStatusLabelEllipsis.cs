// Stand-in for AutoEllipsis.ToolStripStatusLabelEllipsis: a status label that shows its text cut with "..." to fit its width.
using System;
using System.Windows.Forms;

namespace AutoEllipsis
{
    public class ToolStripStatusLabelEllipsis : ToolStripStatusLabel
    {
        private string _fullText = string.Empty;
        private bool _updating;

        public string FullText
        {
            get { return _fullText; }
        }

        protected override void OnTextChanged(EventArgs e)
        {
            if (_updating)
            {
                return;
            }
            _fullText = base.Text ?? string.Empty;
            RefreshText();
            base.OnTextChanged(e);
        }

        protected override void OnBoundsChanged()
        {
            base.OnBoundsChanged();
            RefreshText();
        }

        private void RefreshText()
        {
            string shown = AutoSize ? _fullText : Ellipsis.Compact(_fullText, Font, Width - Padding.Horizontal, EllipsisFormat.End);
            ToolTipText = shown != _fullText ? _fullText : null;
            if (base.Text != shown)
            {
                _updating = true;
                base.Text = shown;
                _updating = false;
            }
        }
    }
}
