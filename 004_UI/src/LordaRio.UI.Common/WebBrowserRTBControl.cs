using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace LordaRio.UI.Common
{
    /// <summary>
    /// A message panel: HTML in a browser, or, where no browser control exists, coloured text in a rich text box.
    /// </summary>
    public class WebBrowserRTBControl : UserControl
    {
        public UGWebBrowser WbBrowser;
        public RichTextBox50W TextBox;

        public HtmlDocument Document
        {
            get { return WbBrowser == null ? null : WbBrowser.Document; }
        }

        public void OpenNew(string html)
        {
            CommonUtils.OpenNew(WbBrowser, html);
        }

        public virtual void OpenNew(List<TextBoxMessage> messages)
        {
            TextBox.Clear();
            foreach (TextBoxMessage message in messages)
            {
                int start = TextBox.TextLength;
                TextBox.AppendText(message.Message + Environment.NewLine);
                TextBox.Select(start, message.Message.Length);
                TextBox.SelectionColor = message.Color;
            }
            TextBox.Select(0, 0);
        }
    }
}
