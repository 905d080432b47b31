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
    public class MainMessageControl : WebBrowserRTBControl
    {
        private static readonly Regex LinkRegex = new Regex("<a\\s[^>]*href\\s*=\\s*[\"']?([^\"' >]*)[\"']?[^>]*>(.*?)</a>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex BreakRegex = new Regex("<br\\s*/?>", RegexOptions.IgnoreCase);
        private static readonly Regex TagRegex = new Regex("<[^>]+>");

        private readonly List<KeyValuePair<CharacterRange, string>> _links = new List<KeyValuePair<CharacterRange, string>>();

        public MainMessageControl()
        {
            if (CommonUtils.CheckServerCoreOs())
            {
                TextBox = new RichTextBox50W { Dock = DockStyle.Fill, ReadOnly = true, BorderStyle = BorderStyle.None, DetectUrls = false };
                TextBox.MouseUp += TextBoxMouseUp;
                TextBox.MouseMove += TextBoxMouseMove;
                Controls.Add(TextBox);
            }
            else
            {
                WbBrowser = new UGWebBrowser { Dock = DockStyle.Fill };
                WbBrowser.Navigating += (sender, e) => { if (NavigatingWb != null) NavigatingWb(sender, e); };
                Controls.Add(WbBrowser);
            }
        }

        public event NavigatingEventHandler NavigatingRtb;
        public event WebBrowserNavigatingEventHandler NavigatingWb;

        public string DocumentText
        {
            get { return WbBrowser == null ? TextBox.Text : WbBrowser.DocumentText; }
            set
            {
                if (WbBrowser != null)
                {
                    WbBrowser.DocumentText = value;
                }
            }
        }

        public bool IsWebBrowserContextMenuEnabled
        {
            get { return WbBrowser != null && WbBrowser.IsWebBrowserContextMenuEnabled; }
            set
            {
                if (WbBrowser != null)
                {
                    WbBrowser.IsWebBrowserContextMenuEnabled = value;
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
            get { return TextBox == null ? 0 : TextBox.GetCharIndexFromPosition(Point.Empty); }
            set
            {
                if (TextBox != null)
                {
                    TextBox.SelectionStart = Math.Min(Math.Max(value, 0), TextBox.TextLength);
                    TextBox.ScrollToCaret();
                }
            }
        }

        private Control ViewControl
        {
            get { return (Control)WbBrowser ?? TextBox; }
        }

        public override Color BackColor
        {
            get { return base.BackColor; }
            set
            {
                base.BackColor = value;
                if (TextBox != null)
                {
                    TextBox.BackColor = value;
                }
            }
        }

        public void Navigate(string url)
        {
            if (WbBrowser != null)
            {
                WbBrowser.Navigate(url);
            }
        }

        public override void OpenNew(List<TextBoxMessage> messages)
        {
            if (TextBox == null)
            {
                return;
            }
            _links.Clear();
            TextBox.Clear();
            foreach (var message in messages)
            {
                var start = TextBox.TextLength;
                AppendMessage(message.Message ?? string.Empty);
                TextBox.Select(start, TextBox.TextLength - start);
                TextBox.SelectionColor = message.Color;
                TextBox.AppendText(Environment.NewLine);
            }
            foreach (var link in _links)
            {
                TextBox.Select(link.Key.First, link.Key.Length);
                TextBox.SelectionFont = new Font(TextBox.Font, FontStyle.Underline);
                TextBox.SelectionColor = Resources.Colors.LinkColor;
            }
            TextBox.Select(0, 0);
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
                var start = TextBox.TextLength;
                AppendPlain(match.Groups[2].Value);
                _links.Add(new KeyValuePair<CharacterRange, string>(new CharacterRange(start, TextBox.TextLength - start), match.Groups[1].Value));
                position = match.Index + match.Length;
            }
            AppendPlain(html.Substring(position));
        }

        private void AppendPlain(string html)
        {
            var text = TagRegex.Replace(BreakRegex.Replace(html, Environment.NewLine), string.Empty);
            TextBox.AppendText(System.Net.WebUtility.HtmlDecode(text));
        }

        private string GetLinkAt(Point location)
        {
            var index = TextBox.GetCharIndexFromPosition(location);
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
            TextBox.Cursor = GetLinkAt(e.Location) != null ? Cursors.Hand : Cursors.IBeam;
        }

        private void TextBoxMouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left || TextBox.SelectionLength > 0)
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
            if (TextBox != null)
            {
                TextBox.Clear();
            }
            else
            {
                OpenNew(string.Empty);
            }
        }

        public string GetSelectedText()
        {
            return WbBrowser != null ? WbBrowser.GetSelectedBrowserText() : TextBox.SelectedText;
        }

        public void SelectAllText()
        {
            if (WbBrowser != null)
            {
                if (WbBrowser.Document != null)
                {
                    WbBrowser.Document.ExecCommand("SelectAll", false, null);
                }
            }
            else
            {
                TextBox.SelectAll();
            }
        }
    }
}
