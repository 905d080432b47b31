using System;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.API;

namespace LordaRio.UI.Common
{
    /// <summary>
    /// The browser control of the program's HTML panels (not used where CommonUtils.CheckServerCoreOs() holds).
    /// </summary>
    public class UGWebBrowser : WebBrowser, IBodyControl
    {
        private int _pendingPosition;

        public event EventHandler VScrollEvent;
        public event EventHandler ScrollInfoChanged;

        public bool VerticalScrollBarVisible
        {
            get { return Body != null && Body.ScrollRectangle.Height > ClientSize.Height; }
        }

        /// <summary>
        /// Scroll position of the page (kept until a page is there to scroll).
        /// </summary>
        public int VerticalPosition
        {
            get { return Body != null ? Body.ScrollTop : _pendingPosition; }
            set
            {
                _pendingPosition = value;
                if (Body != null)
                {
                    Body.ScrollTop = value;
                }
            }
        }

        private HtmlElement Body
        {
            get { return Document == null ? null : Document.Body; }
        }

        public bool GetScrollInfo(ref Win32.SCROLLINFO scrollInfo)
        {
            if (Body == null)
            {
                return false;
            }
            scrollInfo.nMin = 0;
            scrollInfo.nMax = Body.ScrollRectangle.Height;
            scrollInfo.nPage = (uint)ClientSize.Height;
            scrollInfo.nPos = Body.ScrollTop;
            scrollInfo.nTrackPos = Body.ScrollTop;
            return true;
        }

        public void RemoveEventHandlers()
        {
            VScrollEvent = null;
            ScrollInfoChanged = null;
        }

        protected override void OnDocumentCompleted(WebBrowserDocumentCompletedEventArgs e)
        {
            base.OnDocumentCompleted(e);
            if (Document != null && Document.Window != null)
            {
                Document.Window.Scroll += (sender, args) => { if (VScrollEvent != null) VScrollEvent(this, EventArgs.Empty); };
                Document.Window.Resize += (sender, args) => { if (ScrollInfoChanged != null) ScrollInfoChanged(this, EventArgs.Empty); };
            }
            if (Body != null && _pendingPosition != 0)
            {
                Body.ScrollTop = _pendingPosition;
            }
            if (ScrollInfoChanged != null)
            {
                ScrollInfoChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The text the user selected in the page (the document's selection range).
        /// </summary>
        public string GetSelectedBrowserText()
        {
            if (Document == null || Document.DomDocument == null)
            {
                return string.Empty;
            }
            object selection = CallMember(Document.DomDocument, "selection", BindingFlags.GetProperty);
            object range = selection == null ? null : CallMember(selection, "createRange", BindingFlags.InvokeMethod);
            return range == null ? string.Empty : (CallMember(range, "text", BindingFlags.GetProperty) as string ?? string.Empty);
        }

        private static object CallMember(object target, string name, BindingFlags flags)
        {
            return target.GetType().InvokeMember(name, flags, null, target, null);
        }
    }
}
