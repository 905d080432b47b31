using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using LordaRio.UI.Common;

namespace LordaRio.UI.UserControls
{
    /// <summary>
    /// The notification panel's view: HTML in a browser, or, where no browser control exists (Server Core, Mono),
    /// the messages as coloured text whose links raise NavigatingRtb.
    /// </summary>
    public class MainMessageControl : UserControl
    {
        private static readonly Regex LinkRegex = new Regex("<a\\s[^>]*href\\s*=\\s*[\"']?([^\"' >]*)[\"']?[^>]*>(.*?)</a>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex BreakRegex = new Regex("<br\\s*/?>", RegexOptions.IgnoreCase);
        private static readonly Regex TagRegex = new Regex("<[^>]+>");

        private readonly UGWebBrowser _browser;
        private readonly RichTextBox50W _textBox;
        private readonly List<KeyValuePair<CharacterRange, string>> _links = new List<KeyValuePair<CharacterRange, string>>();

        public MainMessageControl()
        {
            if (CommonUtils.CheckServerCoreOs())
            {
                _textBox = new RichTextBox50W { Dock = DockStyle.Fill, ReadOnly = true, BorderStyle = BorderStyle.None, DetectUrls = false };
                _textBox.MouseUp += TextBoxMouseUp;
                _textBox.MouseMove += TextBoxMouseMove;
                Controls.Add(_textBox);
            }
            else
            {
                _browser = new UGWebBrowser { Dock = DockStyle.Fill };
                _browser.Navigating += (sender, e) => { if (NavigatingWb != null) NavigatingWb(sender, e); };
                Controls.Add(_browser);
            }
        }

        public event NavigatingEventHandler NavigatingRtb;
        public event WebBrowserNavigatingEventHandler NavigatingWb;

        public HtmlDocument Document
        {
            get { return _browser == null ? null : _browser.Document; }
        }

        public string DocumentText
        {
            get { return _browser == null ? _textBox.Text : _browser.DocumentText; }
            set
            {
                if (_browser != null)
                {
                    _browser.DocumentText = value;
                }
            }
        }

        public bool IsWebBrowserContextMenuEnabled
        {
            get { return _browser != null && _browser.IsWebBrowserContextMenuEnabled; }
            set
            {
                if (_browser != null)
                {
                    _browser.IsWebBrowserContextMenuEnabled = value;
                }
            }
        }

        /// <summary>
        /// The menu of the view (its source control is the browser or the text box).
        /// </summary>
        public ContextMenuStrip ContextMenuStripEx
        {
            get { return ViewControl.ContextMenuStrip; }
            set { ViewControl.ContextMenuStrip = value; }
        }

        /// <summary>
        /// Scroll position of the text view.
        /// </summary>
        public int VerticalPosition
        {
            get { return _textBox == null ? 0 : _textBox.GetCharIndexFromPosition(Point.Empty); }
            set
            {
                if (_textBox != null)
                {
                    _textBox.SelectionStart = Math.Min(Math.Max(value, 0), _textBox.TextLength);
                    _textBox.ScrollToCaret();
                }
            }
        }

        private Control ViewControl
        {
            get { return (Control)_browser ?? _textBox; }
        }

        public override Color BackColor
        {
            get { return base.BackColor; }
            set
            {
                base.BackColor = value;
                if (_textBox != null)
                {
                    _textBox.BackColor = value;
                }
            }
        }

        public void Navigate(string url)
        {
            if (_browser != null)
            {
                _browser.Navigate(url);
            }
        }

        public void OpenNew(string html)
        {
            CommonUtils.OpenNew(_browser, html);
        }

        public void OpenNew(List<TextBoxMessage> messages)
        {
            if (_textBox == null)
            {
                return;
            }
            _links.Clear();
            _textBox.Clear();
            foreach (var message in messages)
            {
                var start = _textBox.TextLength;
                AppendMessage(message.Message ?? string.Empty);
                _textBox.Select(start, _textBox.TextLength - start);
                _textBox.SelectionColor = message.Color;
                _textBox.AppendText(Environment.NewLine);
            }
            foreach (var link in _links)
            {
                _textBox.Select(link.Key.First, link.Key.Length);
                _textBox.SelectionFont = new Font(_textBox.Font, FontStyle.Underline);
                _textBox.SelectionColor = Resources.Colors.LinkColor;
            }
            _textBox.Select(0, 0);
        }

        /// <summary>
        /// Appends the message's text: tags dropped, line breaks kept, links remembered by their text range.
        /// </summary>
        private void AppendMessage(string html)
        {
            var position = 0;
            foreach (Match match in LinkRegex.Matches(html))
            {
                AppendPlain(html.Substring(position, match.Index - position));
                var start = _textBox.TextLength;
                AppendPlain(match.Groups[2].Value);
                _links.Add(new KeyValuePair<CharacterRange, string>(new CharacterRange(start, _textBox.TextLength - start), match.Groups[1].Value));
                position = match.Index + match.Length;
            }
            AppendPlain(html.Substring(position));
        }

        private void AppendPlain(string html)
        {
            var text = TagRegex.Replace(BreakRegex.Replace(html, Environment.NewLine), string.Empty);
            _textBox.AppendText(System.Net.WebUtility.HtmlDecode(text));
        }

        private string GetLinkAt(Point location)
        {
            var index = _textBox.GetCharIndexFromPosition(location);
            foreach (var link in _links)
            {
                if (index >= link.Key.First && index < link.Key.First + link.Key.Length)
                {
                    return link.Value;
                }
            }
            return null;
        }

        private void TextBoxMouseMove(object sender, MouseEventArgs e)
        {
            _textBox.Cursor = GetLinkAt(e.Location) != null ? Cursors.Hand : Cursors.IBeam;
        }

        private void TextBoxMouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left || _textBox.SelectionLength > 0)
            {
                return;
            }
            var link = GetLinkAt(e.Location);
            if (link != null && NavigatingRtb != null)
            {
                NavigatingRtb(this, new NavigatingEventArgs(link));
            }
        }

        public void ClearAllText()
        {
            _links.Clear();
            if (_textBox != null)
            {
                _textBox.Clear();
            }
            else
            {
                OpenNew(string.Empty);
            }
        }

        public string GetSelectedText()
        {
            return _browser != null ? _browser.GetSelectedBrowserText() : _textBox.SelectedText;
        }

        public void SelectAllText()
        {
            if (_browser != null)
            {
                if (_browser.Document != null)
                {
                    _browser.Document.ExecCommand("SelectAll", false, null);
                }
            }
            else
            {
                _textBox.SelectAll();
            }
        }
    }
}
