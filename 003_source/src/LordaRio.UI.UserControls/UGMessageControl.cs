/*
 * Keeps a list of notification messages and shows them newest-first in an embedded
 * MainMessageControl, either as HTML built from an embedded template or as a list of coloured
 * TextBoxMessage entries. Messages arrive mostly through Notification commands, get a time stamp,
 * are skipped when they repeat an active message with the same ID and text, and can later be
 * switched to the Disabled type by ID, by type or all at once; every change rebuilds the whole
 * display through DrawMessages, which marshals to the UI thread. Clicks on links in the rendered
 * content reach the two navigating handlers, and ExecuteCommand turns the link text into
 * notifications to the publisher. A context menu enables Select all, Copy and Clear from the state
 * of the control that opened it, and the close button asks the publisher to hide the panel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using AsyncClient.DataTypes.Enums;
using AsyncClient.DataTypes.Full;
using LordaRio.Resources;
using LordaRio.ServiceClasses;
using LordaRio.UI.Common;
using Control = System.Windows.Forms.Control;

namespace LordaRio.UI.UserControls
{
    #region class UGMessageControl

    /// <summary>
    /// Besides the designer controls, the only state is the _messages list, the reopen-tip flag and
    /// the inherited mPublisher that most commands notify.
    /// </summary>
    public class UGMessageControl : UGContainer
    {
        #region fields
        /// <summary>
        /// Age limit in seconds for an Update message to survive a clear: one added 4 seconds
        /// earlier is kept (4 &lt;= 5), one added 6 seconds earlier is dropped.
        /// </summary>
        private const int UpdateMessageShowTime = 5;
        /// <summary>
        /// Kept in insertion order; entries are changed in place (Type and Message) by the disable
        /// and injection refresh paths, and the render methods walk the list backwards so the
        /// newest message is drawn first.
        /// </summary>
        private readonly List<NotificationMessage> _messages = new List<NotificationMessage>();
        /// <summary>
        /// Read once in the constructor; DrawMessages appends the body and the closing html tag to
        /// it, so it is used as the document part that comes before the body.
        /// </summary>
        private readonly string _template;
        /// <summary>
        /// {0} is the error count and {1} the error text, so count 3 and "Timeout" give "Count: 3.
        /// Timeout"; InitializeStrings replaces this default with a resource string.
        /// </summary>
        private string _injectionErrorMask = "Count: {0}. {1}";
        /// <summary>
        /// Gates the reload-file tip on FileDestroy notifications; ReOpenFile clears it and
        /// EnableReloadFile sets it to the value it is given.
        /// </summary>
        private bool _showReopenTip = true;

        private System.ComponentModel.IContainer components;
        private ContextMenuStrip ctxMenuBrowser;
        private ToolStripMenuItem mCopy;
        private PictureBox bCloseControl;
        private ToolTip closeToolTip;
        private ToolStripMenuItem mSelect;
        private ToolStripMenuItem mClear;
        /// <summary>
        /// Raises NavigatingWb and NavigatingRtb, which are wired in InitializeComponent to the two
        /// navigating handlers below.
        /// </summary>
        private MainMessageControl _mainMessageControl;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public UGMessageControl()
        {
            // Must run first, because every following line uses controls that it creates.
            InitializeComponent();

            _mainMessageControl.VerticalPosition = 0;
            _mainMessageControl.ContextMenuStripEx = ctxMenuBrowser;

            // Replaces the designer image with the grey cross; the MouseEnter and MouseLeave
            // handlers swap between the black and grey versions.
            bCloseControl.Image = Images.CrossGrey.ToBitmap();

            // Recomputes the enabled state of the three items each time the menu opens, rather
            // than once.
            ctxMenuBrowser.Opening += CtxMessageControlMenuOnOpening;

            ContainerName = "UGMessageControl";
            ControlFiller();

            // wbBrowser_Navigating lets about:blank through without cancelling it, so this
            // navigation completes; in HTML mode DrawMessages draws nothing while Document is
            // null.
            _mainMessageControl.Navigate("about:blank");

            _template = CommonUtils.ReadEmbedded("UiCommon.src.Template.htm");

            bCloseControl.Size = new Size(10, 10);
            // Pins the button to the top-right inside the scroll bar: with Width 869 and a 17 px
            // scroll bar, x = 869 - 10 - 17 - 4 = 838. OnSizeChanged repeats the same formula.
            bCloseControl.Location = new Point(Width - bCloseControl.Width - SystemInformation.VerticalScrollBarWidth - 4, 4);

            // Runs after InitializeComponent so the localized texts overwrite the designer
            // defaults.
            InitializeStrings();
        }
        #endregion

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Pen pen = new Pen(Color.FromArgb(180, 180, 180));
            // Shrinking width and height by one keeps the right and bottom edges of the 1 px
            // outline inside the clip rectangle.
            Rectangle rec = new Rectangle(e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle.Width - 1, e.ClipRectangle.Height - 1);
            e.Graphics.DrawRectangle(pen, rec);
        }

        #region Log
        /// <summary>
        /// Логгирование
        /// </summary>
        private void Log(LogType type, string text)
        {
            // Every entry is prefixed with the class tag so this control's lines can be told apart
            // in the log.
            Logger.Log(type, string.Format("[UGMessageControl]{0}", text), false);
        }
        #endregion

        #region Strings
        /// <summary>
        /// Initialize strings
        /// </summary>
        private void InitializeStrings()
        {
            closeToolTip.SetToolTip(bCloseControl, ProductManager.ReadResource("App/Strings/UGMessageControl/CloseToolTip"));
            _injectionErrorMask = ProductManager.ReadResource("App/Strings/UGMessageControl/ErrorsCountMask");
            mSelect.Text = ProductManager.ReadResource("App/Strings/UGMessageControl/SelectAll");
            mCopy.Text = ProductManager.ReadResource("App/Strings/UGMessageControl/Copy");
            mClear.Text = ProductManager.ReadResource("App/Strings/UGMessageControl/Clear");
        }
        #endregion

        #region OnSizeChanged
        /// <summary>
        /// OnSizeChanged
        /// </summary>
        /// <param name="e"></param>
        protected override void OnSizeChanged(EventArgs e)
        {
            try
            {
                // The button's location is recomputed from the new Width; if this throws,
                // base.OnSizeChanged is skipped and the exception is only logged.
                bCloseControl.Location = new Point(Width - bCloseControl.Width - SystemInformation.VerticalScrollBarWidth - 4, 4);
                base.OnSizeChanged(e);
            }
            catch (Exception ex)
            {
                Log(LogType.FileAndConsole, "OnSizeChanged Error: " + ex.Message + " " + ex.StackTrace);
            }
        }
        #endregion

        #region CtxMessageControlMenuOnOpening
        /// <summary>
        /// CtxMessageControlMenuOnOpening
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CtxMessageControlMenuOnOpening(object sender, CancelEventArgs e)
        {
            try
            {
                // SourceControl is the control the menu opened over; the three checks only
                // understand UGWebBrowser and RichTextBox50W, so any other source disables every
                // item.
                var cms = (ContextMenuStrip)sender;
                mSelect.Enabled = HasSelectedAllText(cms.SourceControl);
                mCopy.Enabled = HasSelectedText(cms.SourceControl);
                mClear.Enabled = HasText(cms.SourceControl);
            }
            catch (Exception ex)
            {
                Log(LogType.FileAndConsole, "CtxMessageControlMenuOnOpening Error: " + ex.Message + " " + ex.StackTrace);
            }
        }
        #endregion

        #region HasText
        /// <summary>
        /// HasText
        /// </summary>
        /// <param name="sourceControl"></param>
        /// <returns></returns>
        private bool HasText(Control sourceControl)
        {
            // For the browser, a null Document or Body falls through to the final false, so an
            // unloaded page counts as empty.
            if(sourceControl is UGWebBrowser)
            {
                UGWebBrowser gwb = sourceControl as UGWebBrowser;
                if(gwb.Document != null && gwb.Document.Body != null)
                {
                    return !string.IsNullOrEmpty(gwb.Document.Body.InnerText);
                }
            }
            else if(sourceControl is RichTextBox50W)
            {
                RichTextBox50W rtb = sourceControl as RichTextBox50W;
                return !string.IsNullOrEmpty(rtb.Text);
            }
            return false;
        }
        #endregion

        #region HasSelectedAllText
        /// <summary>
        /// HasSelectedAllText
        /// </summary>
        /// <param name="sourceControl"></param>
        /// <returns></returns>
        private bool HasSelectedAllText(Control sourceControl)
        {
            // True means selecting everything would change something: there is text and it is not
            // already fully selected.
            if(sourceControl is UGWebBrowser)
            {
                string selectedText = string.Empty;
                var gwb = sourceControl as UGWebBrowser;
                if(!HasText(sourceControl))
                {
                    return false;
                }
                if(gwb.Document != null && gwb.Document.Body != null)
                {
                    selectedText = gwb.GetSelectedBrowserText();
                    // Example: body text "A B" with "A" selected gives true; with nothing selected
                    // it also gives true; with "A B" selected it gives false.
                    return string.IsNullOrEmpty(selectedText) || !gwb.Document.Body.InnerText.Equals(selectedText);
                }
            }
            else if(sourceControl is RichTextBox50W)
            {
                RichTextBox50W rtb = sourceControl as RichTextBox50W;
                if(string.IsNullOrEmpty(rtb.Text))
                {
                    return false;
                }
                // Empty text has already returned false, so this only compares the whole text
                // against the current selection.
                return !rtb.Text.Equals(rtb.SelectedText);
            }
            return false;
        }
        #endregion

        #region HasSelectedText
        /// <summary>
        /// HasSelectedText
        /// </summary>
        /// <param name="sourceControl"></param>
        /// <returns></returns>
        private bool HasSelectedText(Control sourceControl)
        {
            // Copy is enabled only when the source control has a non-empty selection.
            if(sourceControl is UGWebBrowser)
            {
                string selectedText = string.Empty;
                var gwb = sourceControl as UGWebBrowser;
                selectedText = gwb.GetSelectedBrowserText();
                return !string.IsNullOrEmpty(selectedText);
            }
            if(sourceControl is RichTextBox50W)
            {
                RichTextBox50W rtb = sourceControl as RichTextBox50W;
                return !string.IsNullOrEmpty(rtb.SelectedText);
            }
            return false;
        }
        #endregion

        #region ClearCtrl
        /// <summary>
        /// Clear
        /// </summary>
        private void ClearCtrl()
        {
            // Used by the menu's Clear item and by the clear notification when no recent Update
            // message exists; it empties both the list and the rendered text.
            _messages.Clear();
            if(_mainMessageControl != null)
            {
                _mainMessageControl.ClearAllText();
            }
        }
        #endregion

        #region Notification
        /// <summary>
        /// Notification
        /// </summary>
        /// <param name="command"></param>
        /// <param name="obj"></param>
        /// <param name="toElement"></param>
        /// <returns></returns>
        public override void Notification(UGCommand command, object obj, string toElement = "")
        {
            try
            {
                switch (command)
                {
                    case UGCommand.ClearCtrl:
                    case UGCommand.DeleteProcessing:
                        {
                            string container = (string)obj;
                            // && binds tighter than ||, so the command is skipped when a non-empty
                            // container name differs from this one, or when the inner control is
                            // disposed; a null or empty name targets every container, and a
                            // non-string obj throws an InvalidCastException that the outer catch
                            // logs.
                            if(!string.IsNullOrEmpty(container) && !string.Equals(container, ContainerName) || _mainMessageControl.IsDisposed)
                                break;
                            // If an Update message younger than UpdateMessageShowTime exists, the
                            // list is reduced to that one message and redrawn; otherwise
                            // everything is cleared. ReAddMessage does not add a new time stamp,
                            // so the kept message shows its original one.
                            EmptyDel mes = () =>
                                {
                                    var msgUpdate = CheckUpdateMessage();
                                    if(msgUpdate != null)
                                    {
                                        _messages.Clear();
                                        ReAddMessage(msgUpdate);
                                    }
                                    else
                                    {
                                        ClearCtrl();
                                        _messages.Clear();
                                    }
                                };
                            // BeginInvoke queues the work on the UI thread without making the
                            // caller wait.
                            if(InvokeRequired)
                                BeginInvoke(mes);
                            else mes.Invoke();
                        } break;
                    case UGCommand.AddMessage:
                        {
                            var msg = (NotificationMessage)obj;
                            // Messages that carry an InjectionError go through the count mask and
                            // may update an existing entry instead of adding a new one.
                            if(msg.InjectionError != null)
                            {
                                AddInjectionErrorMessage(msg);
                            }
                            else
                            {
                                AddMessage(msg);
                            }
                        } break;
                    case UGCommand.SetPublisher:
                        {
                            // Only the first publisher is accepted; later SetPublisher commands
                            // are ignored here.
                            if(mPublisher == null)
                                base.Notification(command, obj);
                        } break;
                    case UGCommand.DspchNotifyGot:
                        {
                            Notify notify = (Notify)obj;
                            if(notify.Code == NotifyCode.MemLow)
                            {
                                // The pattern is the two characters backslash and n, not a
                                // newline, so literal "\n" sequences in the resource text are
                                // removed.
                                Notification(UGCommand.AddMessage, new NotificationMessage(NotificationMessage.MessageTypes.Error, Messages.NoMoreMemoryText.Replace("\\n", ""))); 
                            }
                            if(notify.Code == NotifyCode.ConnectionBreak)
                            {
                                // The text comes from Messages when UGController.IsEdbDllInited is
                                // true, and from a resource string otherwise.
                                string text = UGController.IsEdbDllInited ? Messages.ConnectionBreakText : ProductManager.ReadResource("App/Strings/CommandLine/Testing/ConnectionBreakFile");
                                Notification(UGCommand.AddMessage, new NotificationMessage(NotificationMessage.MessageId.ConnectionBreak, NotificationMessage.MessageTypes.Error, text.Replace("\\n", ""), "", true));
                            }
                            // The tip is added only when ProductManager allows reloading and the
                            // tip has not been suppressed by ReOpenFile.
                            if(notify.Code == NotifyCode.FileDestroy && ProductManager.CanReloadFile && _showReopenTip)
                            {
                                Notification(UGCommand.AddMessage, new NotificationMessage(NotificationMessage.MessageId.ReloadFileTip, NotificationMessage.MessageTypes.Ok, Messages.ReloadFileTip, "", true));
                            }
                            // Completion of the analysis greys out the in-progress message rather
                            // than removing it.
                            if(notify.Code == NotifyCode.RdmpAnalysisComplete)
                            {
                                DisableMessage(NotificationMessage.MessageId.InjectionAnalyzingInProgress);
                            }
                        } break;
                    case UGCommand.ReOpenFile:
                        {
                            // After a reopen the tip is suppressed here, and EnableReloadFile
                            // false is also sent out through the publisher.
                            _showReopenTip = false;
                            mPublisher.Notify(UGCommand.EnableReloadFile, false);
                        } break;
                    case UGCommand.EnableReloadFile:
                        {
                            bool showReopenTip = (bool)obj;
                            _showReopenTip = showReopenTip;
                        } break;
                    case UGCommand.DisableErrorMessages:
                        {
                            // Only Error entries change to Disabled; entries of every other type
                            // keep their style, and the list is redrawn once.
                            foreach(NotificationMessage msg in _messages)
                            {
                                if(msg.Type == NotificationMessage.MessageTypes.Error)
                                {
                                    msg.Type = NotificationMessage.MessageTypes.Disabled;
                                }
                            }
                            DrawMessages();
                        } break;
                    case UGCommand.DisableMessage:
                        {
                            // Unboxing works for a boxed int as well, which is what ExecuteCommand
                            // sends: for val 3 the id is int.MinValue + 3 = -2147483645.
                            NotificationMessage.MessageId id = (NotificationMessage.MessageId)obj;
                            DisableMessage(id);
                        } break;
                    case UGCommand.DisableAllMessages:
                        {
                            DisableAllMessages();
                        } break;
                    default:
                        {
                            // Commands not handled here are passed to the UGContainer base.
                            base.Notification(command, obj);
                        } break;
                }
            }
            catch (Exception ex)
            {
                // Any failure, including bad casts of obj, is logged with the command name and not
                // rethrown.
                Log(LogType.FileAndConsole, "Notification Error: " + command + " " + ex.Message + " " + ex.StackTrace);
            }
        }
        #endregion

        #region Query
        /// <summary>
        /// Query
        /// </summary>
        /// <param name="command"></param>
        /// <param name="obj"></param>
        /// <param name="toElement"></param>
        /// <returns></returns>
        public override object Query(UGCommand command, object obj, string toElement = "")
        {
            try
            {
                // Both branches return null, so every caller gets null; only an exception from
                // ControlOwned.ToString reaches the catch.
                if(!string.IsNullOrEmpty(toElement) && ControlOwned.ToString() != toElement)
                {
                    return null;
                }
                return null;
            }
            catch (Exception ex)
            {
                Log(LogType.FileAndConsole, "Query Error: " + command.ToString() + " " + ex.Message + " " + ex.StackTrace);
                return null;
            }
        }
        #endregion

        #region DisableAllMessages
        /// <summary>
        /// DisableAllMessages
        /// </summary>
        private void DisableAllMessages()
        {
            // Every entry becomes Disabled, which in HTML mode gives it the Disabled class and in
            // list mode the DimGray colour.
            foreach(NotificationMessage msg in _messages)
            {
                msg.Type = NotificationMessage.MessageTypes.Disabled;
            }
            DrawMessages();
        }
        #endregion

        #region AddInjectionErrorMessage
        /// <summary>
        /// AddInjectionErrorMessage
        /// </summary>
        /// <param name="msg">Сообщение</param>
        public void AddInjectionErrorMessage(NotificationMessage msg)
        {
            var injectionError = msg.InjectionError;
            // The Refresh flag decides whether to look for an earlier entry with the same
            // injection Id; GetInjectionErrorMessage returns the newest match.
            NotificationMessage oldMessage = msg.InjectionError.Refresh ? GetInjectionErrorMessage(injectionError.Id) : null;
            if(oldMessage != null)
            {
                // The old entry's text is rebuilt from the new count and the old entry's stored
                // InjectionError.Message, given the new message's prefix and then a fresh time
                // stamp; its position and AddTime stay the same.
                oldMessage.Message = msg.AddPrefix(string.Format(_injectionErrorMask, injectionError.Count, oldMessage.InjectionError.Message));
                oldMessage.Message = AddTimeToMessage(oldMessage.Message);
                DrawMessages();
            }
            else
            {
                // The mask and prefix are applied here and AddMessage adds the time stamp, so in
                // both branches the time stamp ends up outermost.
                msg.Message = string.Format(_injectionErrorMask, injectionError.Count, injectionError.Message);
                msg.Message = msg.AddPrefix(msg.Message);
                AddMessage(msg);
            }
        }
        #endregion
        #region AddMessage
        /// <summary>
        /// AddMessage
        /// </summary>
        /// <param name="msg">Сообщение</param>
        public void AddMessage(NotificationMessage msg)
        {
            // An incoming message is dropped only when an entry with the same ID (not None) is not
            // Disabled, duplicates are not allowed, and its text without the time stamp equals the
            // new text. Example: an active ConnectionBreak entry "[time] Lost" blocks a new
            // "Lost", but a Disabled one does not, and None-ID messages are never dropped.
            foreach(NotificationMessage mess in _messages)
            {
                if(mess.ID == msg.ID && msg.ID != NotificationMessage.MessageId.None)
                {
                    if(mess.Type != NotificationMessage.MessageTypes.Disabled && msg.AllowDuplicates == false)
                    {
                        if(RemoveTimeFromMessage(mess.Message).Equals(msg.Message))
                        {
                            return;
                        }
                    }
                }
            }
            msg.Message = AddTimeToMessage(msg.Message);
            // An error asks the publisher to show the notification panel before the message is
            // stored and drawn.
            if(mPublisher != null && msg.Type == NotificationMessage.MessageTypes.Error)
            {
                //show dialog immediately
                mPublisher.Notify(UGCommand.ShowNotificationPanel, null);
            }
            // CheckUpdateMessage measures the age of Update messages from this value.
            msg.AddTime = DateTime.Now;
            _messages.Add(msg);
            DrawMessages();
        }
        #endregion

        #region AddTimeToMessage
        /// <summary>
        /// AddTimeToMessage
        /// </summary>
        /// <param name="msg">Сообщение</param>
        /// <returns></returns>
        private string AddTimeToMessage(string msg)
        {
            // Uses the current culture's general date and time pattern, giving "[time] text";
            // RemoveTimeFromMessage relies on the "] " that follows it.
            return string.Format(CultureInfo.CurrentCulture, "[{0}] {1}", DateTime.Now, msg);
        }
        #endregion
        #region RemoveTimeFromMessage
        /// <summary>
        /// RemoveTimeFromMessage
        /// </summary>
        /// <param name="msg">Сообщение</param>
        /// <returns></returns>
        private string RemoveTimeFromMessage(string msg)
        {
            // Cuts everything up to the first "] " and trims, so "[t] Hello " becomes "Hello"; any
            // text that starts with "[" and contains "] " is cut the same way, stamped or not.
            if(msg.StartsWith("["))
            {
                var index = msg.IndexOf("] ", StringComparison.Ordinal);
                if(index != -1) msg = msg.Substring(index + "] ".Length, msg.Length - (index + "] ".Length)).Trim();
            }
            return msg;
        }
        #endregion

        #region GetInjectionErrorMessage
        private NotificationMessage GetInjectionErrorMessage(int id)
        {
                // Walks backwards so the most recently added entry with the id is the one
                // returned.
                for(int i = _messages.Count - 1; i >= 0; i--)
                {
                    NotificationMessage message = _messages[i];
                    if(message.InjectionError != null && message.InjectionError.Id == id)
                        return message;
                }
            return null;
        }
        #endregion
        #region ReAddMessage
        /// <summary>
        /// Unlike AddMessage, this does no duplicate check and leaves both the text and AddTime
        /// unchanged.
        /// </summary>
        private void ReAddMessage(NotificationMessage msg)
        {
            if(mPublisher != null && msg.Type == NotificationMessage.MessageTypes.Error)
            {
                //show dialog immediately
                mPublisher.Notify(UGCommand.ShowNotificationPanel, null);
            }
            _messages.Add(msg);
            DrawMessages();            
        }
        #endregion

        #region DrawMessages
        /// <summary>
        /// Отрисовка сообщений в зависимости от выбранного режима отображения полей
        /// </summary>
        private void DrawMessages()
        {
            // Local function so the same body can run directly or through Invoke; Invoke makes the
            // caller wait until the redraw has finished.
            void Message()
            {
                // The render mode is chosen by CommonUtils.CheckServerCoreOs: false builds an HTML
                // document, true passes a list of coloured TextBoxMessage items.
                if(!CommonUtils.CheckServerCoreOs())
                {
                    if (_mainMessageControl.Document == null)
                        return;

                    Color colorCtrl = Colors.MessagesBackColor;

                    string colorControl = Utils.GetHexColor(colorCtrl);
                    // Braces are doubled because the text becomes part of the string.Format
                    // pattern below, where a single "{" would throw a FormatException; "<!" is
                    // replaced with a look-alike character so message text cannot start a markup
                    // declaration or comment.
                    string messages = GetMessages().Replace("{", "{{").Replace("}", "}}").Replace("<!", "˂!");

                    // {0} is the only placeholder left, and it receives the hex background colour.
                    string messageResult = _template + string.Format(
                                               "<body bgcolor=\"{0}\"><div class=\"messages\">" + messages +
                                               "</div></body></html>",
                                               colorControl);

                    // OpenNew is given the full document each time, so every redraw rebuilds all
                    // messages rather than appending one.
                    _mainMessageControl.OpenNew(messageResult);
                }
                else
                {
                    var messages = GetMessagesList();
                    
                    _mainMessageControl.OpenNew(messages);
                }                
            }

            if(InvokeRequired)
                Invoke((EmptyDel)Message);
            else
                Message();
        }
        #endregion
        #region GetMessages
        /// <summary>
        /// Получение сообщений для их отрисовки
        /// </summary>
        /// <returns>Строка, которая должна быть в <body>, чтобы можно было отобразить сообщения</returns>
        private string GetMessages()
        {
            if(_messages.Count == 0)
                return string.Empty;

            string result = "";
            // Newest entry first, matching the order of GetMessagesList.
            for(int i = _messages.Count - 1; i >= 0; i--)
            {
                NotificationMessage msg = _messages[i];
                // The div class is the enum member name, so an Error message gets class=Error; the
                // message text is inserted as-is, so any markup in it is rendered.
                result += "<div class=" + Enum.GetName(typeof(NotificationMessage.MessageTypes), msg.Type) + ">" + msg.Message + "</div>";
            }
            return result;
        }

        private List<TextBoxMessage> GetMessagesList()
        {
            List<TextBoxMessage> result = new List<TextBoxMessage>();

            if(_messages.Count == 0)
                return result;

            for (int i = _messages.Count - 1; i >= 0; i--)
            {
                // Types not listed below keep the default WindowText colour.
                var colorControl = SystemColors.WindowText;
                NotificationMessage msg = _messages[i];

                if (msg.Type == NotificationMessage.MessageTypes.Ok)
                    colorControl = Color.Green;
                else if (msg.Type == NotificationMessage.MessageTypes.Error)
                    colorControl = Color.Red;
                else if (msg.Type == NotificationMessage.MessageTypes.Warning)
                    colorControl = Color.Coral;
                else if (msg.Type == NotificationMessage.MessageTypes.Disabled)
                    colorControl = Color.DimGray;

                result.Add(new TextBoxMessage()
                {
                    Color = colorControl,
                    Message = msg.Message,
                    Type = msg.Type,
                });
            }
            return result;
        }
        #endregion        

        #region wbBrowser_Navigating
        /// <summary>
        /// wbBrowser_Navigating
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void wbBrowser_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            try
            {
                // about:blank, used by the constructor, is allowed to load and is not treated as a
                // command.
                if(e.Url.Scheme == "about" && e.Url.LocalPath == "blank")
                {
                    Log(LogType.FileOnly, "Navigating " + e.Url.AbsolutePath + " " + e.Url.Scheme + " " + e.Url.LocalPath);
                    return;
                }

                Log(LogType.FileOnly, "Navigating " + e.Url.AbsolutePath);
                // Quotes are removed from the path before it is matched as a command.
                string link = e.Url.AbsolutePath.Replace("\"", "");

                Log(LogType.FileOnly, "wbBrowser_Navigating " + link);
                ExecuteCommand(link);
                // Set only after ExecuteCommand returns; if that throws, the catch logs it and the
                // navigation is not cancelled.
                e.Cancel = true;
            }
            catch (Exception ex)
            {
                Log(LogType.FileAndConsole, "wbBrowser_Navigating Error: " + ex.Message + " " + ex.StackTrace);
            }
        }
        #endregion
        
        #region rtbBrowser_Navigating
        /// <summary>
        /// rtbBrowser_Navigating
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="cmd"></param>
        private void rtbBrowser_Navigating(object sender, NavigatingEventArgs cmd)
        {
            try
            {
                // The rich text view passes the link text directly, with no scheme check or
                // cancellation.
                ExecuteCommand(cmd.Link);
            }
            catch (Exception ex)
            {
                Log(LogType.FileAndConsole, "rtbBrowser_Navigating Error: " + ex.Message + " " + ex.StackTrace);
            }
        }
        #endregion

        #region ExecuteCommand
        /// <summary>
        /// ExecuteCommand
        /// </summary>
        /// <param name="cmd"></param>
        private void ExecuteCommand(string cmd)
        {
            // Matching uses case-sensitive Contains and the first branch that matches wins, so the
            // order of these checks matters; text that matches none is ignored.
            if(cmd.Contains("reloadfile"))
            {
                // Reloads the publisher's current file; the false and empty arguments are passed
                // as they stand.
                mPublisher.Notify(UGCommand.ReloadFile, new ReloadFileArgs(mPublisher.FileName, false, ""));
            }
            else if(cmd.Contains("support"))
            {
                string productSupportUrl = ProductManager.SupportUrl;
                // Process.Start opens the support URL with the system's default handler.
                System.Diagnostics.Process.Start(productSupportUrl);
            }
            else if(cmd.Contains("InjectionManual"))
            {
                string url = ProductManager.ReadResource("App/Help/InjectionStartPage");
                mPublisher.Notify(UGCommand.ShowHelp, url);
            }
            else if(cmd.Contains("InjectionMatchesHelpPage"))
            {
                string url = ProductManager.ReadResource("App/Help/InjectionMatchesHelpPage");
                mPublisher.Notify(UGCommand.ShowHelp, url);
            }
            else if(cmd.Contains("exportfailedinjectionitems"))
            {
                mPublisher.Notify(UGCommand.SaveItems, mPublisher.FailedIdList);
            }
            else if (cmd.Contains("cancelSearch"))
            {
                // The text after "cancelSearch" is parsed as the search number: "cancelSearch12"
                // gives 12.
                var endIndex = cmd.Substring(cmd.IndexOf("cancelSearch") + "cancelSearch".Length);
                int.TryParse(endIndex, out var val);
                // TryParse leaves 0 on failure, so non-numeric, zero and negative numbers do
                // nothing.
                if (val > 0)
                {
                    mPublisher.Notify(UGCommand.CancelRealTimeSearch, val);
                    // The matching message id is int.MinValue + val and goes out through the
                    // publisher rather than straight to DisableMessage.
                    mPublisher.Notify(UGCommand.DisableMessage, int.MinValue + val);
                }
            }
            else if (cmd.Contains("reopenDBWithLogs"))
            {
                mPublisher.Notify(UGCommand.ReopenDatabaseWithLogs, null);
            }
        }
        #endregion

        #region DisableMessage
        /// <summary>
        /// Every entry with the id is greyed out, and the list is redrawn even when none match.
        /// </summary>
        private void DisableMessage(NotificationMessage.MessageId messageId)
        {
            foreach(NotificationMessage msg in _messages)
            {
                if(msg.ID == messageId)
                {
                    msg.Type = NotificationMessage.MessageTypes.Disabled;
                }
            }
            DrawMessages();
        }
        #endregion

        #region mCopy_Click
        /// <summary>
        /// mCopy_Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mCopy_Click(object sender, EventArgs e)
        {
            try
            {
                Log(LogType.FileOnly, "CopyText");
                CopyText();
            }
            catch (Exception ex)
            {
                Log(LogType.FileAndConsole, "mCopy_Click Error: " + ex.Message + " " + ex.StackTrace);
            }
        }
        #endregion

        #region CopyText
        /// <summary>
        /// CopyText
        /// </summary>
        private void CopyText()
        {
            // Takes the selection from the inner control; empty selections copy nothing, and
            // clipboard errors are swallowed.
            string copiedText = _mainMessageControl.GetSelectedText();
            if(!string.IsNullOrEmpty(copiedText))
            {
                try
                {
                    Clipboard.SetText(copiedText);
                }
                catch
                {
                    //Не делает ничего фактически
                }
            }
        }
        #endregion

        #region bCloseControl_Click
        /// <summary>
        /// bCloseControl_Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bCloseControl_Click(object sender, EventArgs e)
        {
            try
            {
                Log(LogType.FileOnly, "Close");
                // The close button does not hide the control itself; the publisher is asked to
                // disable the notification panel.
                mPublisher.Notify(UGCommand.EnableNotificationPanel, false);
            }
            catch (Exception ex)
            {
                Log(LogType.FileAndConsole, "bCloseControl_Click Error: " + ex.Message + " " + ex.StackTrace);
            }
        }
        #endregion
        #region bCloseControl_MouseEnter
        /// <summary>
        /// bCloseControl_MouseEnter
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bCloseControl_MouseEnter(object sender, EventArgs e)
        {
            try
            {
                bCloseControl.Image = Images.CrossBlack.ToBitmap();
            }
            catch (Exception ex)
            {
                Log(LogType.FileAndConsole, "bCloseControl_MouseEnter Error: " + ex.Message + " " + ex.StackTrace);
            }
        }
        #endregion
        #region bCloseControl_MouseLeave
        /// <summary>
        /// bCloseControl_MouseLeave
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bCloseControl_MouseLeave(object sender, EventArgs e)
        {
            try
            {
                bCloseControl.Image = Images.CrossGrey.ToBitmap();
            }
            catch (Exception ex)
            {
                Log(LogType.FileAndConsole, "bCloseControl_MouseLeave Error: " + ex.Message + " " + ex.StackTrace);
            }
        }
        #endregion
        /// <summary>
        /// Goes through Notification so the text gets the usual AddMessage handling: duplicate
        /// check, time stamp and redraw.
        /// </summary>
        public void ShowExportTipMsg()
        {
            string text = ProductManager.ReadResource("App/Strings/ESStrings/ExportTip");
            Notification(UGCommand.AddMessage, new NotificationMessage(NotificationMessage.MessageTypes.Ok, text));
        }

        #region checkUpdateMessage

        private NotificationMessage CheckUpdateMessage()
        {
            try
            {
                // Returns the first Update message no older than UpdateMessageShowTime seconds;
                // any exception during the scan gives null, which makes the clear path clear
                // everything.
                foreach(NotificationMessage mess in _messages)
                {
                    if(mess.ID == NotificationMessage.MessageId.Update)
                    {
                        var sec = (DateTime.Now - mess.AddTime).TotalSeconds;
                        if(sec <= UpdateMessageShowTime)
                            return mess;
                    }
                }
                return null;
            }
            catch
            {
                return null;
            }
        }
        #endregion
        #region mSelect_Click
        /// <summary>
        /// mSelect_Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mSelect_Click(object sender, EventArgs e)
        {
            // Select all goes to the inner control, which handles both render modes.
            _mainMessageControl.SelectAllText();
        }
        #endregion
        #region mClear_Click
        /// <summary>
        /// mClear_Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mClear_Click(object sender, EventArgs e)
        {
            // Clears the list as well as the display, so later redraws do not bring the old
            // messages back.
            ClearCtrl();
        }
        #endregion

        #region Dispose
        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container that owns the context menu and tooltip before the
            // base dispose.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Component Designer generated code
        /// <summary>
        /// Also wires every event handler used above, including the two navigating events of the
        /// inner control.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(UGMessageControl));
            ctxMenuBrowser = new ContextMenuStrip(components);
            mSelect = new ToolStripMenuItem();
            mCopy = new ToolStripMenuItem();
            mClear = new ToolStripMenuItem();
            bCloseControl = new PictureBox();
            closeToolTip = new ToolTip(components);
            _mainMessageControl = new MainMessageControl();
            ctxMenuBrowser.SuspendLayout();
            ((ISupportInitialize)bCloseControl).BeginInit();
            SuspendLayout();
            // 
            // ctxMenuBrowser
            // 
            ctxMenuBrowser.Items.AddRange(new ToolStripItem[] { mSelect, mCopy, mClear });
            ctxMenuBrowser.Name = "contextMenuStrip1";
            ctxMenuBrowser.Size = new Size(121, 70);
            // 
            // mSelect
            // 
            mSelect.Name = "mSelect";
            mSelect.Size = new Size(120, 22);
            mSelect.Text = "Select all";
            mSelect.Click += mSelect_Click;
            // 
            // mCopy
            // 
            mCopy.Name = "mCopy";
            mCopy.Size = new Size(120, 22);
            mCopy.Text = "Copy";
            mCopy.Click += mCopy_Click;
            // 
            // mClear
            // 
            mClear.Name = "mClear";
            mClear.Size = new Size(120, 22);
            mClear.Text = "Clear";
            mClear.Click += mClear_Click;
            // 
            // bCloseControl
            // 
            bCloseControl.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            bCloseControl.Image = (Image)resources.GetObject("bCloseControl.Image");
            bCloseControl.Location = new Point(840, 1);
            bCloseControl.Name = "bCloseControl";
            bCloseControl.Size = new Size(10, 10);
            bCloseControl.TabIndex = 1;
            bCloseControl.TabStop = false;
            bCloseControl.Click += bCloseControl_Click;
            bCloseControl.MouseEnter += bCloseControl_MouseEnter;
            bCloseControl.MouseLeave += bCloseControl_MouseLeave;
            // 
            // _mainMessageControl
            // 
            _mainMessageControl.BackColor = SystemColors.Control;
            _mainMessageControl.Dock = DockStyle.Fill;
            _mainMessageControl.DocumentText = "";
            _mainMessageControl.IsWebBrowserContextMenuEnabled = false;
            _mainMessageControl.Location = new Point(1, 1);
            _mainMessageControl.MinimumSize = new Size(20, 20);
            _mainMessageControl.Name = "_mainMessageControl";
            _mainMessageControl.Size = new Size(867, 65);
            _mainMessageControl.TabIndex = 0;
            _mainMessageControl.NavigatingRtb += new NavigatingEventHandler(rtbBrowser_Navigating);
            _mainMessageControl.NavigatingWb += new WebBrowserNavigatingEventHandler(wbBrowser_Navigating);
            // 
            // UGMessageControl
            // 
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            BackColor = SystemColors.Control;
            Controls.Add(bCloseControl);
            Controls.Add(_mainMessageControl);
            DoubleBuffered = true;
            Name = "UGMessageControl";
            Padding = new Padding(1);
            Size = new Size(869, 67);
            ctxMenuBrowser.ResumeLayout(false);
            ((ISupportInitialize)bCloseControl).EndInit();
            ResumeLayout(false);
        }
        #endregion
    }
    #endregion
}
