using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.API;
using ORDllWrapper;

namespace LordaRio.UI.Common
{
    /// <summary>
    /// The rich text box of the text panels shown instead of HTML: RichEdit 5.0 where msftedit.dll is there,
    /// a close button over its corner, a Copy / Copy all menu, and the scroll data the item preview follows.
    /// </summary>
    public class RichTextBox50W : RichTextBox, IBodyControl
    {
        private const int SbThumbPosition = 4;
        private static bool? _msftEditLoaded;
        private readonly Button _closeButton;
        private bool _lastVScrollVisible;

        public RichTextBox50W()
        {
            _closeButton = new Button
                           {
                               Size = new Size(16, 16),
                               FlatStyle = FlatStyle.Flat,
                               Text = "x",
                               Font = new Font(FontFamily.GenericSansSerif, 6f),
                               Cursor = Cursors.Default,
                               Visible = false,
                               TabStop = false
                           };
            _closeButton.FlatAppearance.BorderSize = 0;
            _closeButton.Click += (sender, e) => { if (OnCloseButtonClick != null) OnCloseButtonClick(this, e); };
            Controls.Add(_closeButton);
        }

        public event EventHandler OnCloseButtonClick;
        public event EventHandler VScrollEvent;
        public event EventHandler ScrollInfoChanged;
        public event EventHandler VisibleVScrollChanged;

        /// <summary>
        /// Keeps the plain RichTextBox class instead of RichEdit 5.0.
        /// </summary>
        public bool UseDefaulRichEdit { get; set; }

        /// <summary>
        /// Inserts formatted text at a position (-1: at the end).
        /// </summary>
        public void AppendText(string text, Color color, int startPosition, bool underline, bool bold)
        {
            int start = startPosition < 0 || startPosition > TextLength ? TextLength : startPosition;
            Select(start, 0);
            SelectionColor = color;
            SelectionFont = new Font(Font, (underline ? FontStyle.Underline : FontStyle.Regular) | (bold ? FontStyle.Bold : FontStyle.Regular));
            SelectedText = text;
            SelectionColor = ForeColor;
            SelectionFont = Font;
        }

        public bool CloseButtonVisible
        {
            get { return _closeButton.Visible; }
            set
            {
                _closeButton.Visible = value;
                PlaceCloseButton();
            }
        }

        public bool VerticalScrollBarVisible
        {
            get { return IsHandleCreated && (Win32.GetWindowLong(Handle, Win32.GWL_STYLE) & Win32.WS_VSCROLL) != 0; }
        }

        public int VerticalPosition
        {
            get { return IsHandleCreated ? Win32.GetScrollPos(Handle, Win32.SB_VERT) : 0; }
            set
            {
                if (IsHandleCreated)
                {
                    Win32.SetScrollPos(Handle, Win32.SB_VERT, value, true);
                    Win32.SendMessage(Handle, Win32.WM_VSCROLL, SbThumbPosition | (value << 16), 0);
                }
            }
        }

        protected override CreateParams CreateParams
        {
            get
            {
                var createParams = base.CreateParams;
                if (!UseDefaulRichEdit && MsftEditLoaded)
                {
                    createParams.ClassName = "RICHEDIT50W";
                }
                return createParams;
            }
        }

        private static bool MsftEditLoaded
        {
            get
            {
                if (!_msftEditLoaded.HasValue)
                {
                    _msftEditLoaded = DllImports.LoadLibrary("msftedit.dll") != IntPtr.Zero;
                }
                return _msftEditLoaded.Value;
            }
        }

        public bool GetScrollInfo(ref Win32.SCROLLINFO scrollInfo)
        {
            return IsHandleCreated && Win32.GetVScrollInfo(this, ref scrollInfo);
        }

        public void RemoveEventHandlers()
        {
            VScrollEvent = null;
            ScrollInfoChanged = null;
        }

        /// <summary>
        /// Gives the box the Copy / Copy all menu with these captions.
        /// </summary>
        public void InitializeStrings(string copyText, string copyAllText)
        {
            var menu = new ContextMenuStrip();
            var copy = menu.Items.Add(copyText, null, (sender, e) => Copy());
            var copyAll = menu.Items.Add(copyAllText, null, (sender, e) => Clipboard.SetText(Text));
            menu.Opening += (sender, e) => { copy.Enabled = SelectionLength > 0; copyAll.Enabled = TextLength > 0; };
            ContextMenuStrip = menu;
        }

        protected override void OnVScroll(EventArgs e)
        {
            base.OnVScroll(e);
            if (VScrollEvent != null)
            {
                VScrollEvent(this, e);
            }
        }

        protected override void OnContentsResized(ContentsResizedEventArgs e)
        {
            base.OnContentsResized(e);
            OnScrollInfoChanged();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            PlaceCloseButton();
            OnScrollInfoChanged();
        }

        private void OnScrollInfoChanged()
        {
            if (ScrollInfoChanged != null)
            {
                ScrollInfoChanged(this, EventArgs.Empty);
            }
            var visible = VerticalScrollBarVisible;
            if (visible != _lastVScrollVisible)
            {
                _lastVScrollVisible = visible;
                PlaceCloseButton();
                if (VisibleVScrollChanged != null)
                {
                    VisibleVScrollChanged(this, EventArgs.Empty);
                }
            }
        }

        private void PlaceCloseButton()
        {
            var right = ClientSize.Width - (_lastVScrollVisible ? 0 : 2);
            _closeButton.Location = new Point(right - _closeButton.Width - 2, 2);
        }
    }
}
