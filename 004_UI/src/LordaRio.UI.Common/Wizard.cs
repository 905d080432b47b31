/*
 * Runs a step-by-step wizard inside a container panel: callers register pages with AddPage, each
 * pairing a control with an ordering Number, a visibility flag, a header title and a list of
 * notification messages, then call Run. Draw lays out a header strip of page titles, a messages
 * pane, the current page control and the footer, and Next and Previous move Currentpage among
 * visible pages and redraw. Button clicks are handled in two phases: InitBeforePanels subscribes
 * handlers that disable the buttons, and InitAfterPanels subscribes handlers that navigate and
 * re-enable them. On Server Core the browsers are not used and messages go to a rich text box.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Media;
using System.Windows.Forms;
using LordaRio.ServiceClasses;
using WizardResources = LordaRio.Resources.Wizard;

namespace LordaRio.UI.Common
{
    public class Wizard
    {
        /// <summary>
        /// One wizard step; AddPage and RemovePage keep its Number equal to its position in
        /// Wizard.Pages, and Next and Previous compare Numbers to find neighbouring pages.
        /// </summary>
        public class Page
        {
            /// <summary>
            /// Invoked at the end of each Draw that switches to this page, whether or not the page
            /// is Valid.
            /// </summary>
            public MethodInvoker PostShowDeleg;
            public string Title;

            public List<NotificationMessage> MessagesList;
            public Control Controls;
            public int Number;
            public bool Visible;
            public NotificationMessage IntroMsg;
            /// <summary>
            /// While false, Next will not leave this page.
            /// </summary>
            public bool Valid = true;
            public string TitlePath;
            public string IntroPath = "";

            public Page(Control controls, MethodInvoker postShow, int number, bool visible, string title,
                        string intro, string titlePath = "", string introPath = "")
            {
                Controls = controls;
                PostShowDeleg = postShow;
                Number = number;
                Visible = visible;
                Title = title;
                TitlePath = titlePath;
                IntroPath = introPath;
                MessagesList = new List<NotificationMessage>();
                // A non-null intro becomes the first message in the list, typed Intro, with an
                // empty path.
                if (intro != null)
                {
                    IntroMsg = new NotificationMessage(
                        NotificationMessage.MessageTypes.Intro, intro, "");
                    MessagesList.Add(IntroMsg);
                }
            }

            public string Messages()
            {
                // Returns null rather than an empty string when there are no messages;
                // DrawMessages concatenates the result, which then gives an empty messages div.
                if (MessagesList.Count == 0)
                    return null;

                string strMessages = "";


                // Groups messages by type in the fixed order Intro, Error, Warning, Info, Tip,
                // keeping insertion order within a type; any other type is left out. For [Info
                // "a", Error "b"] the result is <div class=Error>b</div><div class=Info>a</div>.
                foreach (
                    NotificationMessage.MessageTypes type in
                        new[]
                            {
                                NotificationMessage.MessageTypes.Intro,
                                NotificationMessage.MessageTypes.Error,
                                NotificationMessage.MessageTypes.Warning, NotificationMessage.MessageTypes.Info,
                                NotificationMessage.MessageTypes.Tip
                            })
                {
                    foreach (NotificationMessage message in MessagesList)
                    {
                        // The enum member name becomes the div's class, and the message text is
                        // inserted as HTML without escaping.
                        if (message.Type == type)
                            strMessages += "<div class=" + Enum.GetName(typeof (NotificationMessage.MessageTypes), type) +
                                           ">" + message.Message + "</div>";
                    }
                }
                return strMessages;
            }

            public List<TextBoxMessage> GetMessagesList()
            {
                var list = new List<TextBoxMessage>();
                // Unlike Messages, no messages yields an empty list, not null.
                if (MessagesList.Count == 0)
                    return list;

                foreach (
                    NotificationMessage.MessageTypes type in
                        new[]
                            {
                                NotificationMessage.MessageTypes.Intro,
                                NotificationMessage.MessageTypes.Error,
                                NotificationMessage.MessageTypes.Warning, NotificationMessage.MessageTypes.Info,
                                NotificationMessage.MessageTypes.Tip
                            })
                {
                    // Walks backwards, so within each type the newest message comes first, while
                    // the types still follow the fixed order above.
                    for (int i = MessagesList.Count - 1; i >= 0; i--)
                    {
                        NotificationMessage message = MessagesList[i];
                        if (message.Type == type)
                        {
                            var tsMessage = new TextBoxMessage();
                            // Intro and Info keep the window text colour; Tip, Error and Warning
                            // become green, red and coral.
                            Color clr = SystemColors.WindowText;

                            if (message.Type == NotificationMessage.MessageTypes.Tip)
                            {
                                clr = Color.Green;
                            }
                            else if (message.Type == NotificationMessage.MessageTypes.Error)
                            {
                                clr = Color.Red;
                            }
                            else if (message.Type == NotificationMessage.MessageTypes.Warning)
                            {
                                clr = Color.Coral;
                            }
                            else if (message.Type == NotificationMessage.MessageTypes.Disabled)
                            {
                                clr = Color.DimGray;
                            }

                            tsMessage.Color = clr;
                            // Only opening <p> tags are stripped; any other markup stays in the
                            // text.
                            tsMessage.Message = message.Message.Replace("<p>", "");
                            tsMessage.Type = message.Type;

                            list.Add(tsMessage);
                        }
                    }
                }
                return list;
            }

            private void PlayErrorSound()
            {
                SystemSounds.Hand.Play();
            }

            public NotificationMessage AddMessage(NotificationMessage.MessageTypes type, string message, string path = "")
            {
                return AddMessage(type, message, true, path);
            }

            public NotificationMessage AddMessage(NotificationMessage.MessageTypes type, string message,
                                                  bool errorSound, string path = "")
            {
                var tstat = new NotificationMessage(type, message, path);
                MessagesList.Add(tstat);
                // The Hand system sound plays only when errorSound is set and the type is Error;
                // the shorter overload passes true.
                if (errorSound && type == NotificationMessage.MessageTypes.Error)
                    PlayErrorSound();

                return tstat;
            }

            public void RemoveAllMessages()
            {
                MessagesList.Clear();
            }

            public void RemoveMessage(NotificationMessage message)
            {
                if (message == null)
                    return;

                bool removed;
                // Matches by reference, not by equality, and removes every occurrence of that same
                // instance. After each removal the scan starts over, because removing from a List
                // inside foreach would make the enumerator throw on its next step.
                do
                {
                    removed = false;
                    foreach (NotificationMessage notificationMessage in MessagesList)
                    {
                        if ((object) notificationMessage != (object) message) continue;

                        MessagesList.Remove(notificationMessage);
                        removed = true;
                        break;
                    }
                } while (removed);
            }
        }

        /// <summary>
        /// Left and right margins of the messages pane, subtracted from the footer's width.
        /// </summary>
        private const int CtrlLeftOffset = 17;
        private const int CtrlRightOffset = 14;
        private const string HeaderId = "header";
        private const string HeaderRowId = "header_tr";

        /// <summary>
        /// CSS classes for header cells: pages before the current one, the current one, pages after
        /// it, and the last page in the list.
        /// </summary>
        private const string HeaderCurrent = "header_current";
        private const string HeaderDone = "header_done";
        private const string HeaderNotDone = "header_notdone";
        private const string HeaderFinal = "header_final";

        /// <summary>
        /// Page drawn last; Draw compares against it to avoid rebuilding the header and container
        /// for the same page.
        /// </summary>
        private Page _lastPage;

        public WizardResult Result;

        private readonly Panel _pContainer;

        private readonly WebBrowser _wHeader;
        public WebRtfMesageControl WMessages;

        public Page Currentpage;
        public Panel PFooter;
        /// <summary>
        /// Pages in display order; AddPage and RemovePage keep each Page.Number equal to its
        /// position here.
        /// </summary>
        public readonly ArrayList Pages;

        public WizardStatus Status;
        public Button BNext;
        public Button BPrevious;
        public Button BCancel;

        private readonly string _template;

        public bool NeedCancelEvent;
        /// <summary>
        /// While false, bNext_Click_After keeps Next disabled on a page whose control is named
        /// pOptionsUol.
        /// </summary>
        public bool GetOptionsEnd;


        /// <summary>
        /// Defaults the functionality to Recover, which selects the button-label rules in
        /// OnPageChange.
        /// </summary>
        public Wizard(Panel pContainer, WebBrowser wHeader, WebBrowser wMessages, Panel pFooter, Button bCancel,
                      Button bPrevious, Button bNext)
            : this(pContainer, wHeader, wMessages, pFooter, bCancel, bPrevious, bNext, WizardFuctionality.Recover)
        {
        }

        public Wizard(Panel pContainer, WebBrowser wHeader, WebBrowser wMessages, Panel pFooter, Button bCancel,
                      Button bPrevious, Button bNext, WizardFuctionality func)
        {
            Result = new WizardResult { WizardFunctionality = func };

            Status = WizardStatus.Ready;

            _pContainer = pContainer;
            // On Server Core _wHeader stays null and the messages control wraps a rich text box
            // instead of a browser; the drawing code checks the same condition before touching the
            // header.
            if (!CommonUtils.CheckServerCoreOs())
            {
                _wHeader = wHeader;
                WMessages = new WebRtfMesageControl((UGWebBrowser)wMessages);

                wHeader.Url = new Uri("", UriKind.Relative);
                wMessages.Url = new Uri("", UriKind.Relative);
            }
            else
            {
                WMessages = new WebRtfMesageControl();
            }

            PFooter = pFooter;
            BCancel = bCancel;
            BPrevious = bPrevious;
            BNext = bNext;
            Pages = new ArrayList();
            Currentpage = null;
            // HTML head prefixed to both the header and the messages documents, each of which is
            // then closed with </body></html>.
            _template = CommonUtils.ReadEmbedded("UiCommon.src.Template.htm");
        }

        public Page GetPage(Control ctrl)
        {
            // Matches by reference to the page control; null when the control was never added.
            foreach (Page page in Pages)
            {
                if (page.Controls == ctrl)
                {
                    return page;
                }
            }
            return null;
        }

        public void ResetEvents()
        {
            // Removing a handler that is not subscribed has no effect, so this can run before
            // either Init method.
            BNext.Click -= bNext_Click_After;
            BNext.Click -= bNext_Click_Before;
            BPrevious.Click -= bPrevious_Click_After;
            BPrevious.Click -= bPrevious_Click_Before;
        }

        /// <summary>
        /// Event handlers run in subscription order, so Click handlers subscribed after this call
        /// and before InitAfterPanels run while the buttons are disabled and before navigation.
        /// Calling an Init method twice without ResetEvents runs its handlers twice per click.
        /// </summary>
        public void InitBeforePanels()
        {
            BNext.Click += bNext_Click_Before;
            BPrevious.Click += bPrevious_Click_Before;
        }

        public void InitAfterPanels()
        {
            BNext.Click += bNext_Click_After;
            BPrevious.Click += bPrevious_Click_After;
        }

        private void bPrevious_Click_Before(object sender, EventArgs e)
        {
            try
            {
                // On the last visible page the buttons are left as they are.
                if (Currentpage == GetLastVisiblePage())
                    return;

                Log(LogType.Info, "[Wizard] Previous Click Before");
                EnableButtons(false);
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "Wizard bPrevious_Click_Before error:" + ex.Message + " " + ex.StackTrace);
            }
        }

        private void bPrevious_Click_After(object sender, EventArgs e)
        {
            try
            {
                // Back navigation is skipped only when on the last visible page and Result.Ended
                // is set.
                if (Currentpage == GetLastVisiblePage() && Result.Ended)
                    return;
                Log(LogType.Info, "[Wizard] Previous Click After");
                Previous();
                EnableButtons(true);
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "Wizard bPrevious_Click_After error:" + ex.Message + " " + ex.StackTrace);
            }
        }

        private void bNext_Click_Before(object sender, EventArgs e)
        {
            try
            {
                Log(LogType.Info, "[Wizard] Next Click Before");
                EnableButtons(false);
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "Wizard bNext_Click_Before error:" + ex.Message + " " + ex.StackTrace);
            }
        }

        private void bNext_Click_After(object sender, EventArgs e)
        {
            try
            {
                Log(LogType.Info, "[Wizard] Next Click After");
                Next();
                EnableButtons(true);

                // Next stays disabled on the pOptionsUol page until GetOptionsEnd is set;
                // EnableButtons has just enabled it, so this check has to follow that call.
                foreach (Page page in Pages)
                {
                    if ((page.Controls.Name == "pOptionsUol") && (page == Currentpage) && (!GetOptionsEnd))
                    {
                        BNext.Enabled = false;
                    }

                }

            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so a failure never propagates out of the
                // Click event.
                Log(LogType.Error, "Wizard bNext_Click_After error:" + ex.Message + " " + ex.StackTrace);
            }
        }

        public void DisableButtons(bool disable)
        {
            MethodInvoker delegDisableButtons = () =>
                                                    {
                                                        BCancel.Enabled = BPrevious.Enabled = BNext.Enabled = !disable;
                                                    };

            // The setter is marshalled through BCancel.Invoke only when all three buttons report
            // InvokeRequired; otherwise the properties are set on the calling thread.
            if (BCancel.InvokeRequired && BPrevious.InvokeRequired && BNext.InvokeRequired)
            {
                BCancel.Invoke(delegDisableButtons);
            }
            else
            {
                BCancel.Enabled = BPrevious.Enabled = BNext.Enabled = !disable;
            }
        }

        public void EnableButtons(bool enable)
        {
            // While Disabled the buttons are left untouched; OnPageChange still runs but returns
            // at once in that state.
            if (Status != WizardStatus.Disabled)
            {
                BCancel.Enabled = BPrevious.Enabled = BNext.Enabled = enable;
            }
            OnPageChange();
        }

        public void AddPage(Control panel, MethodInvoker postShow, bool visible, string title, string intro,
                            string titlePath = "", string introPath = "")
        {
            // A control already registered is ignored, so each control belongs to at most one
            // page.
            if (GetPage(panel) != null)
                return;
            // The new page's Number is Pages.Count before adding, which is the position it takes
            // at the end.
            Pages.Add(new Page(panel, postShow, Pages.Count, visible, title, intro, titlePath, introPath));
        }

        public void AddPage(Control panel, MethodInvoker postShow, bool visible, string title, string intro, int index)
        {
            if (GetPage(panel) != null)
                return;
            // Shifts later pages so Numbers stay equal to positions: with pages 0, 1, 2 and index
            // 1, the old 1 and 2 become 2 and 3 and the new page takes 1. This overload leaves
            // titlePath and introPath empty.
            foreach (Page ext in Pages)
                if (ext.Number >= index)
                    ext.Number++;
            Pages.Insert(index, new Page(panel, postShow, index, visible, title, intro));
        }

        public void RemovePage(Control pageCtrl)
        {
            Page page = GetPage(pageCtrl);
            if (page == null)
                return;
            var number = page.Number;
            Pages.Remove(page);
            // Pages after the removed one move down a position, so their Numbers drop by one:
            // removing 1 from 0..3 renumbers the old 2 and 3 to 1 and 2.
            for (int i = number; i < Pages.Count; i++)
                ((Page) Pages[i]).Number--;
        }

        public void Run()
        {
            Log(LogType.Info, "Running wizard...");

            Status = WizardStatus.Running;
            Clear();
            //  those Draw calls are no error. First Draw shows wizard, second draws messages
            Draw();
            // With _lastPage now equal to Currentpage, this call takes the same-page branch of
            // Draw and redraws only messages and page bounds, and only when the page control has
            // children.
            Draw();
        }

        private void Clear()
        {
            Log(LogType.Info, "Clearing...");            

            CommonUtils.RemoveControls(_pContainer);

            Log(LogType.Info, "Clear finished");
        }

        public void SetWaitCursor(bool isWaiting)
        {
            SetWaitCursorPage(isWaiting);
            SetWaitCursorFooter(isWaiting);
        }

        public void SetWaitCursorPage(bool isWaiting)
        {
            // Does nothing before the first page has been chosen.
            if (Currentpage != null) Currentpage.Controls.UseWaitCursor = isWaiting;
        }

        public void SetWaitCursorFooter(bool isWaiting)
        {
            PFooter.UseWaitCursor = isWaiting;
        }


        public void Draw()
        {
            // On the first draw picks the first visible page, or Pages[0] when none is visible.
            if (Pages.Count == 0)
                return;
            if (Currentpage == null)
                Currentpage = GetFirstVisiblePage();
            if (Currentpage == null)
                Currentpage = (Page) Pages[0];

            // A repeat draw of the same page refreshes only messages and page bounds, and only
            // when the page control has child controls; header, container changes and
            // PostShowDeleg are skipped.
            if (_lastPage == Currentpage)
            {
                if (Currentpage.Controls.Controls.Count != 0)
                {
                    DrawMessages();
                    DrawPage();
                }
                return; // no need to Draw same page twice
            }

            // -1 means the page control is not yet in the container, which drives the swap below.
            int index = _pContainer.Controls.IndexOf(Currentpage.Controls);

            DrawHeader();
            DrawFooter();
            // A page with no child controls skips the messages redraw here; the pane is made to
            // fill the area below instead.
            if (Currentpage.Controls.Controls.Count != 0)
            {
                DrawMessages();
            }
            DrawPage();

            // The first container control other than the page is removed. If the page has children
            // it is added and moved to that control's child index; if it has none it is not added,
            // because index is no longer -1. An empty container leaves index at -1, so the page is
            // simply appended.
            if (index == -1)
                foreach (Control ctrl in _pContainer.Controls)
                    if (ctrl != Currentpage.Controls)
                    {
                        index = _pContainer.Controls.IndexOf(ctrl);
                        _pContainer.Controls.RemoveAt(index);
                        if (Currentpage.Controls.Controls.Count == 0)
                            break;
                        _pContainer.Controls.Add(Currentpage.Controls);
                        _pContainer.Controls.SetChildIndex(Currentpage.Controls, index);
                        break;
                    }

            if (index == -1)
                _pContainer.Controls.Add(Currentpage.Controls);

            // Messages pane, header and footer are each added once and stay in the container
            // across page changes.
            index = _pContainer.Controls.IndexOf(WMessages);
            if (index == -1)
                _pContainer.Controls.Add(WMessages);

            if (!CommonUtils.CheckServerCoreOs())
            {
                index = _pContainer.Controls.IndexOf(_wHeader);
                if (index == -1)
                    _pContainer.Controls.Add(_wHeader);
            }

            index = _pContainer.Controls.IndexOf(PFooter);
            if (index == -1)
                _pContainer.Controls.Add(PFooter);

            // For a page with no child controls the messages pane fills the area and takes the tab
            // stop in its place.
            if (Currentpage.Controls.Controls.Count == 0)
            {
                WMessages.Dock = DockStyle.Fill;
                WMessages.TabStop = true;
            }
            else
            {
                WMessages.TabStop = false;
            }

            _lastPage = Currentpage;
            _pContainer.Focus();
            PerformPostEvent(Currentpage);
        }

        private void PerformPostEvent(Page page)
        {
            // perform post show event regardless of page valid state
            if (page.PostShowDeleg != null)
                page.PostShowDeleg();
        }

        /// <summary>
        /// While Executing, Previous and Next are disabled and Cancel gets focus; otherwise only
        /// the last visible page changes, with Next becoming an enabled Done button and Previous
        /// disabled.
        /// </summary>
        public void OnProcessingComplete()
        {
            if (Status == WizardStatus.Executing)
            {
                BPrevious.Enabled = false;
                BNext.Enabled = false;
                BCancel.Focus();
                BCancel.Select();
            }
            else
            {
                if (Currentpage == GetLastVisiblePage())
                {
                    BNext.Enabled = true;
                    BNext.Text = WizardResources.Done;
                    BNext.Focus();
                    BNext.Select();
                    BPrevious.Enabled = false;
                }
            }
        }

        public void OnPageChange()
        {
            if (Status == WizardStatus.Disabled)
            {
                return;
            }

            if (Status == WizardStatus.Executing)
            {
                BPrevious.Enabled = false;
                BNext.Enabled = false;
                return;
            }

            // License mode hides and shows Previous and Cancel rather than disabling them.
            if (Result.WizardFunctionality == WizardFuctionality.License)
            {
                if (Currentpage == GetFirstVisiblePage())
                {
                    BPrevious.Visible = false;
                }
                else if (VisiblePageCount > 1)
                {
                    BPrevious.Visible = true;
                }

                // On the last visible page Next reads Finish and Cancel is hidden; Previous is
                // hidden too unless Result.WizardStatus is Running.
                if (Currentpage == GetLastVisiblePage())
                {
                    BNext.Text = WizardResources.Finish;
                    BNext.Focus();
                    if (Result.WizardStatus != WizardStatus.Running)
                    {
                        BPrevious.Visible = false;
                    }
                    BCancel.Visible = false;
                }
                else
                {
                    // The next-to-last visible page gets the Activate or Deactivate label from
                    // Result.Activation: with visible pages A, B, C the label goes on B. With
                    // fewer than two visible pages the label and Cancel are left unchanged.
                    var visiblePages = new List<Page>();

                    foreach (Page pge in Pages)
                    {
                        if (pge.Visible)
                        {
                            visiblePages.Add(pge);
                        }
                    }

                    if (visiblePages.Count >= 2)
                    {
                        if (Currentpage == visiblePages[visiblePages.Count - 2])
                        {
                            BNext.Text = Result.Activation ? WizardResources.Activate : WizardResources.Deactivate;
                        }
                        else
                        {
                            BNext.Text = WizardResources.Next;
                        }

                        BCancel.Visible = true;
                    }
                }
            }

            // Recover mode disables Previous on the first visible page and labels the last visible
            // page Done.
            if (Result.WizardFunctionality == WizardFuctionality.Recover)
            {
                if (Currentpage == GetFirstVisiblePage())
                {
                    BPrevious.Enabled = false;
                    BNext.Focus();
                }
                else if (VisiblePageCount > 1)
                {
                    BPrevious.Enabled = true;
                    BNext.Focus();
                }

                if (Currentpage == GetLastVisiblePage())
                {
                    BNext.Text = WizardResources.Done;
                    BPrevious.Enabled = false;
                }

                // This position test counts all pages, visible or not: with four pages, Pages[2]
                // gets Start and every other page gets Next.
                if (Pages.Count > 1)
                {
                    BNext.Text = (Currentpage == Pages[Pages.Count - 2]) ? WizardResources.Start : WizardResources.Next;
                }
            }           
        }

        public void WriteSimpleString(string str)
        {
            // Does nothing until the messages browser has a document with a body, and appends only
            // when the body has a first child element.
            if (WMessages == null || WMessages.Document == null || WMessages.Document.Body == null)
            {
                return;
            }
            HtmlElement firstChild = WMessages.Document.Body.FirstChild;

            HtmlElement outElement = WMessages.Document.CreateElement("<div class=Info>" + str + "</div>");
            if (outElement != null)
            {
                outElement.InnerHtml = str;
                if (firstChild != null)
                {
                    firstChild.AppendChild(outElement);
                }
            }
        }

        public void DrawHeader()
        {
            // Builds one table row with a cell per visible page. The style starts as done, becomes
            // current on Currentpage and notdone after it, and the last page in Pages also gets
            // header_final. With visible A, B, C and current B: A done, B current, C notdone and
            // final.
            string strHeader = _template + "<body><table width=100% cellspacing=0 cellpadding=0 border=0><tr>";

            string style = HeaderDone;
            foreach (Page pge in Pages)
                if (pge.Visible)
                {
                    if (pge == Currentpage)
                        style = HeaderCurrent;
                    if (pge == Pages[Pages.Count - 1])
                        style += " " + HeaderFinal;
                    // Cell width uses integer division: three visible pages give 33% each.
                    strHeader += "<td width=" + (100/VisiblePageCount) + "% class=" + style + ">" + pge.Title +
                                 "</td>";
                    if (pge == Currentpage)
                        style = HeaderNotDone;
                }

            strHeader += "</tr></table></body></html>";

            // The header HTML is built even on Server Core but rendered only elsewhere.
            if (!CommonUtils.CheckServerCoreOs())
            {
                CommonUtils.OpenNew(_wHeader, strHeader);

                try
                {
                    if (_wHeader != null && _wHeader.Document != null)
                    {
                        HtmlElement correctMain = _wHeader.Document.Body;

                        // The browser height follows the rendered body's scroll height, so the
                        // header grows to fit its titles; DrawMessages and DrawPage take their top
                        // from this height.
                        _wHeader.Height = correctMain.ScrollRectangle.Height;
                        _wHeader.Visible = true;

                        _wHeader.Dock = DockStyle.Top;
                    }
                }
                catch (Exception ex)
                {
                    Log(LogType.Error, string.Format("Exception in DrawHeader: {0}; {1}", ex.Message, ex.StackTrace));
                }
            }
        }

        public void DrawMessages()
        {
            string strMessage;
            List<TextBoxMessage> list;
            if (!CommonUtils.CheckServerCoreOs())
            {
                if (Currentpage != null)
                {
                    strMessage = _template + "<body><div class=\"messages\">" + Currentpage.Messages() + "</div></body></html>";
                }
                else
                {
                    strMessage = _template + "<body><div class=\"messages\"></div></body></html>";
                }
                WMessages.OpenNew(strMessage);                 
            }
            else
            {
                // On Server Core the messages go to the rich text box as coloured plain-text
                // entries instead of HTML.
                list = Currentpage.GetMessagesList();
                WMessages.OpenNew(list);
            }           

            WMessages.ScrollBarsEnabled = false;

            try
            {
                if (WMessages == null)
                {
                    return;
                }
                if (WMessages.Document == null && !CommonUtils.CheckServerCoreOs())
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "Exception when drawing messages: " + ex.Message + "; " + ex.StackTrace);
                return;
            }

            // Pane height: available = container height - top - footer height. If 35% of that is
            // under 70 pixels the pane takes the 35% and shows scroll bars, otherwise it is a
            // fixed 70 without them. Available 300 gives 105, so 70; available 150 gives 52, with
            // scrolling.
            int tHeightMin = 70;
            int top = 10;
            // Without a header browser the pane starts 10 pixels from the top.
            if (!CommonUtils.CheckServerCoreOs())
                top = _wHeader.Height;
            WMessages.Top = top;
            WMessages.Left = CtrlLeftOffset;
            WMessages.Width = PFooter.Width - CtrlLeftOffset - CtrlRightOffset;

            int tHeightMax = _pContainer.Height - top - PFooter.Height;
            if (tHeightMin > (int) (tHeightMax*0.35))
            {
                WMessages.Height = (int) (tHeightMax*0.35);
                WMessages.ScrollBarsEnabled = true;
            }
            else
            {
                WMessages.ScrollBarsEnabled = false;
                WMessages.Height = tHeightMin;
            }
            WMessages.Visible = true;

            WMessages.Refresh();
        }

        private void DrawPage()
        {
            if (Currentpage.Controls != null)
            {
                int top = 10;
                if (!CommonUtils.CheckServerCoreOs())
                    top = _wHeader.Height;
                // The page fills the container width and the height left between the messages pane
                // and the footer: client height 500, header 40, messages 70 and footer 50 give
                // height 340 at top 110.
                Currentpage.Controls.Left = 0; 
                Currentpage.Controls.Width = _pContainer.Width;
                Currentpage.Controls.Top = top + WMessages.Height;
                Currentpage.Controls.Height = _pContainer.ClientSize.Height - top - WMessages.Height - PFooter.Height - 0;
                Currentpage.Controls.Visible = true;
            }
        }

        private void DrawFooter()
        {
            PFooter.Visible = true;
            PFooter.Dock = DockStyle.Bottom;
        }

        public void Cancel()
        {
            Clear();
        }

        /// <summary>
        /// Calls both Next handlers directly in click order, so it works whether or not they are
        /// subscribed.
        /// </summary>
        public void NextPage()
        {
            bNext_Click_Before(null, null);
            bNext_Click_After(null, null);
        }

        public void Next()
        {
            // Moves to the first visible page in list order with a greater Number; nothing happens
            // on the last visible page or while Currentpage.Valid is false. The container is
            // hidden while Draw runs and shown again afterwards.
            foreach (Page page in Pages)
                if (page.Number > Currentpage.Number && page.Visible && Currentpage.Valid)
                {
                    _pContainer.Visible = false;
                    Currentpage = page;
                    Draw();
                    _pContainer.Visible = true;
                    return;
                }
        }

        public void Previous()
        {
            // Scans from the end to find the nearest visible page with a smaller Number.
            int i = Pages.Count;
            while (--i >= 0)
            {
                var page = (Page) Pages[i];
                if (page.Number < Currentpage.Number && page.Visible)
                {
                    _pContainer.Visible = false;
                    Currentpage = page;
                    Draw();
                    _pContainer.Visible = true;
                    return;
                }
            }
        }

        private int VisiblePageCount
        {
            get
            {
                int count = 0;
                foreach (Page page in Pages)
                    if (page.Visible)
                        count++;
                return count;
            }
        }

        private Page GetLastVisiblePage()
        {
            Page result = null;
            foreach (Page page in Pages)
                if (page.Visible)
                    result = page;
            return result;
        }

        private Page GetFirstVisiblePage()
        {
            // Scans backwards and keeps overwriting result, so it ends on the first visible page;
            // null when none is visible.
            int i = Pages.Count;
            Page result = null;
            while (--i >= 0)
            {
                var page = (Page) Pages[i];
                if (page.Visible)
                    result = page;
            }
            return result;
        }

        private void Log(LogType type, string message)
        {
            Logger.Log(type, string.Format("[Wizard]{0}", message), false);
        }
    }

    #region WebRtfMesageControl

    /// <summary>
    /// Messages pane that wraps either a browser or, on Server Core, a rich text box; Wizard uses
    /// the browser constructor off Server Core and the parameterless one on it.
    /// </summary>
    public class WebRtfMesageControl : WebBrowserRTBControl
    {
        public bool ScrollBarsEnabled
        {
            // Ignored on Server Core, where there is no browser to configure.
            set
            {
                if (!CommonUtils.CheckServerCoreOs())
                    WbBrowser.ScrollBarsEnabled = value;
            }
        }

        /// <summary>
        /// On Server Core builds a read-only rich text box with a 10-point font inside a panel with
        /// 5 pixels of left padding; on other systems it adds no child control.
        /// </summary>
        public WebRtfMesageControl()
        {
            if (CommonUtils.CheckServerCoreOs())
            {
                TextBox = new RichTextBox50W
                        {
                            Dock = DockStyle.Fill,
                            ReadOnly = true,
                            BorderStyle = BorderStyle.None,
                            BackColor = SystemColors.Window,
                            DetectUrls = false
                        };
                TextBox.Font = new Font(TextBox.Font.FontFamily, 10);

                var pnl = new Panel
                        {
                            Dock = DockStyle.Fill,
                            BackColor = TextBox.BackColor,
                            Padding = new Padding(5, 0, 0, 0)
                        };
                pnl.Controls.Add(TextBox);
                Controls.Add(pnl);
            }
        }

        public WebRtfMesageControl(UGWebBrowser wb)
        {
            WbBrowser = wb;
            Controls.Add(WbBrowser);
            WbBrowser.Dock = DockStyle.Fill;
        }
    }

    /// <summary>
    /// One plain-text message with its colour and type, as built by Page.GetMessagesList for the
    /// rich text box.
    /// </summary>
    public class TextBoxMessage
    {
        public Color Color;
        public string Message;
        public NotificationMessage.MessageTypes Type;
    }

    #endregion
}
