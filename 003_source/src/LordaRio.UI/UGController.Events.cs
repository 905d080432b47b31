/*
 * Bridges the asynchronous client and the desktop UI. Client callbacks for item pages, hierarchy,
 * search, progress, corruption and notifications are turned into controller events, status-bar
 * updates or UGCommand notifications, and each returns QueryState.Success. The StopActions and
 * StopSaving flags, once set by a close or a terminal notification, make later callbacks return
 * early. Progress and dispatch work that touches shared status runs under _syncObj. Dialogs are
 * built as UserForm control lists and passed through ShowForm. ShowForm either answers a form
 * without showing it or runs it modally on the main form's thread and sends the chosen command
 * back to the client. Closing a file sets the stop flags, resets the panels and then closes the
 * client on a separate thread, which may reopen the same file.
 */
using System;
using System.Collections.Generic;
using LordaRio.ServiceClasses;
using System.Threading;
using System.Diagnostics;
using AsyncClient;
using AsyncClient.DataTypes;
using AsyncClient.DataTypes.Enums;
using AsyncClient.DataTypes.Full;
using AsyncClient.SearchSystem;
using LordaRio.UI;
using LordaRio.UI.UserControls;
using LordaRio.UI.UserForms;
using LordaRio.Resources;
using System.Drawing;
using LordaRio.UI.Common;
using UGStatusBar = LordaRio.Resources.UGStatusBar;

namespace LordaRio.UI
{
    public partial class UGController
    {
        #region Public function
        /// <summary>
        /// Forwards a page of items to ItemPageRead, tagged with the owner of the page's id in
        /// string form; it does nothing once StopActions is set.
        /// </summary>
        public QueryState OnReadedItemsPage(AsyncClient.DataTypes.Full.ItemPage page)
        {
            // StopActions is set by CloseFile and by terminal notifications, so pages that arrive
            // after a close are dropped instead of filling a cleared view.
            if (StopActions)
                return QueryState.Success;

            if (ItemPageRead != null)
                ItemPageRead(page, GetControlOwned(page.Id).ToString());
            return QueryState.Success;
        }

        /// <summary>
        /// Passes a node, its full path and its child nodes to AfterGetHierarchy, unless actions
        /// have been stopped.
        /// </summary>
        public QueryState OnGotHierarchy(AsyncClient.DataTypes.Full.ObjId obj, string fullPath, List<AsyncClient.DataTypes.Full.NodeInfo> nodes)
        {
            if (StopActions)
                return QueryState.Success;

            if (AfterGetHierarchy != null)
                AfterGetHierarchy(obj, fullPath, nodes);

            return QueryState.Success;
        }

        /// <summary>
        /// Hands the new Searcher to ni only when one is assigned and actions are not stopped.
        /// </summary>
        public QueryState OnStartedSearch(Searcher searcher)
        {
            if (StopActions)
                return QueryState.Success;

            if (ni != null)
                ni(searcher);

            return QueryState.Success;
        }

        /// <summary>
        /// Needs no work, and unlike its siblings it does not check StopActions.
        /// </summary>
        public QueryState OnEndedSearch()
        {
            return QueryState.Success;
        }

        /// <summary>
        /// Runs under _syncObj, so it cannot interleave with a progress update that is writing the
        /// same recovery status.
        /// </summary>
        public QueryState OnRecoverFinished()
        {
            lock (_syncObj)
            {
                // With a console recoverer, the RecoverFinished handler's own result is returned,
                // and the status bar is never touched.
                if (RecoverFinished != null && ConsoleRecoverer)
                    return RecoverFinished();

                // After a close has set StopSaving, a late completion must not write "ready" over
                // the cleared status bar.
                if (StopSaving)
                    return QueryState.Success;

                // Resets the recovery-priority slot first; the normal-priority slot is also reset
                // only while saving, so both status lines end up showing the ready text.
                SetStatus(StatusMessagePriority.MP_RECOVER, UGStatusBar.ReadyText, -1, -1, false, RecoveryControlOwned);
                
                if (CurrentState == State.ST_SAVING)
                {
                    SetStatus(StatusMessagePriority.MP_NORMAL, UGStatusBar.ReadyText, -1, -1, false, RecoveryControlOwned);
                }
                // This second call to RecoverFinished happens only on the non-console path, so the
                // handler runs once per completion either way.
                if (RecoverFinished != null)
                    RecoverFinished();

            }
            return QueryState.Success;
        }

        /// <summary>
        /// Maps a simple progress report onto the status bar, choosing the slot by the current
        /// state: parsing uses the parse priority on the main owner, and saving uses the recovery
        /// priority on the recovery owner.
        /// </summary>
        public QueryState OnProgressChanged(AsyncClient.DataTypes.Full.Progress data)
        {
            lock (_syncObj)
            {
                if (StopActions)
                    return QueryState.Success;

                // The client's action text is passed through Utils.ParseString before display, and
                // the object is changed in place.
                data.Action = Utils.ParseString(data.Action, false, false);

                // Percent is truncated to int against a fixed maximum of 100, so 57.9 shows as 57
                // of 100.
                if (CurrentState == State.ST_PARSING)
                    SetStatus(StatusMessagePriority.MP_PARSE, data.Action, (int)data.Percent, 100, false, ControlOwned.Main);

                if (CurrentState == State.ST_SAVING || CurrentState == State.ST_PARSINGSAVING)
                    SetStatus(StatusMessagePriority.MP_RECOVER, data.Action, (int)data.Percent, 100, false, RecoveryControlOwned);
            }
            return QueryState.Success;
        }
        
        /// <summary>
        /// Same state-based routing as OnProgressChanged, but it also carries the read average and
        /// the per-item report list to SetStatusEx. Here the percent stays unconverted and both
        /// branches target the recovery owner.
        /// </summary>
        public QueryState OnProgressExChanged(AsyncClient.DataTypes.Full.ProgressEx data)
        {
            lock (_syncObj)
            {
            
                if (StopActions)
                    return QueryState.Success;

                data.Action = Utils.ParseString(data.Action, false, false);
                if (data.Report != null)
                {
                    foreach (var report in data.Report)
                    {
                        if (report != null)
                        {
                            // Keeps the raw description in XmlPath before it is replaced by its
                            // parsed form, so consumers still have the unparsed text.
                            report.XmlPath = report.Description;
                            report.Description = Utils.ParseString(report.Description, false, false);
                        }
                    }
                }
                
                // A state outside parsing and saving leaves the status unchanged, but the action
                // and report texts have already been parsed in place.
                if (CurrentState == State.ST_PARSING)
                    SetStatusEx(StatusMessagePriority.MP_PARSE, data.Action, data.Percent, 100, data.ReadAverage, data.Report, false, (int)RecoveryControlOwned);

                if (CurrentState == State.ST_SAVING || CurrentState == State.ST_PARSINGSAVING)
                    SetStatusEx(StatusMessagePriority.MP_RECOVER, data.Action, data.Percent, 100, data.ReadAverage, data.Report, false, (int)RecoveryControlOwned);
            }
            return QueryState.Success;

        }

        /// <summary>
        /// Forwards corruption data to CorruptionChanged unless actions are stopped.
        /// </summary>
        public QueryState OnCorruptionChanged(AsyncClient.DataTypes.Full.Corruption data)
        {
            if (StopActions)
                return QueryState.Success;

            if (CorruptionChanged != null)
                CorruptionChanged(data);

            return QueryState.Success;
        }
   
        /// <summary>
        /// Builds a three-control form: a text, a second static control and an OK button. The count
        /// of three keeps ShowForm from taking its two-control shortcut, so the form is shown as a
        /// real dialog.
        /// </summary>
        public AsyncClient.DataTypes.Full.UserForm ConstructNdrUserForm(NotifyCode code)
        {
            AsyncClient.DataTypes.Full.UserForm form = new UserForm();
            Control ctrl = new Control();
            switch (code)
            {
                case NotifyCode.LordaRioTrial:
                    // The trial text depends on which engine was initialised. Replace turns the
                    // two-character sequence backslash-n in the resource into real line breaks.
                    ctrl.Text = (IsEdbDllInited || IsSqlDllInited
                             ? Resources.Dialogs.NdrFormText
                             : Resources.Dialogs.NdrFormPst).Replace("\\n", Environment.NewLine);
                    break;
                case NotifyCode.OutOfMemory:
                    ctrl.Text = Environment.NewLine + Resources.Messages.NoMoreMemoryText.Replace("\\n", Environment.NewLine);
                    break;
                case NotifyCode.ConnectionFailed:
                    ctrl.Text = Environment.NewLine + Resources.Messages.ConnectionBreakText.Replace("\\n",Environment.NewLine);
                    break;
            }

            ctrl.Type = ControlType.Static;
            ctrl.DefaultButton = false;

            form.Controls.Add(ctrl);
            // The second control is added for every code but only filled for the trial code;
            // otherwise it stays empty and is still counted in the form's controls.
            Control ctrl2 = new Control();
            if (code == NotifyCode.LordaRioTrial)
            {
                ctrl2.Text = ProductManager.NdrUrl;
                ctrl2.Type = ControlType.Static;
                ctrl2.DefaultButton = false;
            }
            form.Controls.Add(ctrl2);
            form.Controls.Add(ConstructButton("&OK", true, GuiCommand.Null));
            form.IdDialog = UInt32.MaxValue;

            return form;
        }

        /// <summary>
        /// Returns a text plus one OK button. Because it has exactly two controls, ShowForm answers
        /// it without a dialog and may route its text to the notification panel instead.
        /// </summary>
        public UserForm ConstructOkForm(string text)
        {
            var form = new UserForm();

            var ctrl = new Control {Text = text, Type = ControlType.Static, DefaultButton = false};
            form.Controls.Add(ctrl);
            
            form.Controls.Add(ConstructButton("&OK", true, GuiCommand.Null));
            form.IdDialog = 0;

            return form;
        }

        /// <summary>
        /// Controls are ordered text, No, Yes, so the index ShowForm returns is 1 for No and 2 for
        /// Yes; CloseFile relies on this order.
        /// </summary>
        public UserForm ConstructYesNoForm(string text, GuiCommand yes, GuiCommand no)
        {
            var form = new UserForm();

            var ctrl = new Control { Text = text, Type = ControlType.Static, DefaultButton = false };
            form.Controls.Add(ctrl);
            
            form.Controls.Add(ConstructButton(Buttons.No, false, no));
            form.Controls.Add(ConstructButton(Buttons.Yes, true, yes));
            form.IdDialog = 1;

            return form;
        }

        /// <summary>
        /// Buttons carry a GUI command that ShowForm later passes to ExecuteGuiCommand; Null means
        /// the GUI runs nothing for that button.
        /// </summary>
        private AsyncClient.DataTypes.Full.Control ConstructButton(string name, bool isDefault, GuiCommand command)
        {
            var btn = new Control {Text = name, Type = ControlType.Button, DefaultButton = isDefault, CmdGui = command};
            
            return btn;
        }

        /// <summary>
        /// With showDialog, asks Yes/No and proceeds only on Yes (index 2). Without it, the close
        /// happens immediately and no closed-by-user message is added. Any exception is logged and
        /// swallowed.
        /// </summary>
        public void CloseFile(bool showDialog = true)
        {
            try
            {
                int ret = 0;
                if (showDialog)
                {
                    string body = ProductManager.ReadResource("App/Strings/DialogForms/CloseFileConfirmBody");
                    string caption = ProductManager.ReadResource("App/Strings/DialogForms/CloseFileConfirmCaption");
                    var ufor = ConstructYesNoForm(body, GuiCommand.Null, GuiCommand.Null);
                    ret = ShowForm(ufor, null, caption, SystemIcons.Question, false, true);
                }

                // ret starts at 0, so the question must be answered with the button at index 2 for
                // the close to run when a dialog is shown.
                if (ret == 2 || !showDialog)
                {
                    LastOpenedFile = string.Empty;
                    Notify(UGCommand.DisableSaveButton, null, "");
                    // Both stop flags are set before the panels are cleared, so client callbacks
                    // that arrive during the reset do not repopulate the views.
                    StopActions = true;
                    StopSaving = true;
                    Notify(UGCommand.ClearStatusBar, null, "");
                    Notify(UGCommand.DspchNotifyGot, new Notify { Code = NotifyCode.ClosTree }, ControlOwned.Main.ToString());
                    Notify(UGCommand.DisableAllMessages, null, "");
                    Notify(UGCommand.ClearSearchPanel, null, ControlOwned.Main.ToString());
                    Notify(UGCommand.ClearSearchStructs, null, ControlOwned.Main.ToString());
                    Notify(UGCommand.ResetSearchControl, null, ControlOwned.Main.ToString());
                    if (showDialog)
                    {
                        var msg = IsEdbDllInited
                                      ? String.Format(Messages.DatabaseClosedByUserMsgMask, FileName)
                                      : String.Format(Messages.FileClosedByUserMsgMask, FileName);
                        NotificationMessage message = new NotificationMessage(NotificationMessage.MessageTypes.MessageWarning, msg, "");
                        Notify(UGCommand.AddMessage, message, "");
                    }
                    Notify(UGCommand.ReloadRecentFiles, null, "");
                    // Client.Close runs off the calling thread, so the UI can return while the
                    // client shuts down; the thread is created as STA.
                    var clThread = new Thread(CloseClientThread) {Name = "CloseFileThread"};
                    clThread.SetApartmentState(ApartmentState.STA);
                    clThread.Start();
                    UpdateLiveServerMode();
                }
            }
            catch (Exception e)
            {
                Logger.Log(LogType.FileAndConsole, "[UGController]CloseFile error " + e.Message + " " + e.StackTrace);
            }
        }

        /// <summary>
        /// Picks the mode from the engine flags: Pelnerix or Olr together with DrSql gives All;
        /// Pelnerix or Olr alone gives Exchange; anything else, including no flags at all, gives
        /// Sql.
        /// </summary>
        public void UpdateLiveServerMode()
        {
            if ((UsePelnerixDlls || UseOlrDlls) && UseDrSqlDlls) SetLiveServerMode(LiveServerMode.All);
            else if ((UsePelnerixDlls || UseOlrDlls)) SetLiveServerMode(LiveServerMode.Exchange);
            else SetLiveServerMode(LiveServerMode.Sql);
        }

        /// <summary>
        /// Closes the client and then, if a reopen was requested, sends OpenFileByName for the same
        /// FileName. The password-protection reopen is checked first, so it wins over a cleanup
        /// request. If neither applies, the file simply stays closed.
        /// </summary>
        private void CloseClientThread()
        {
            try
            {
                Logger.Log(LogType.FileOnly, "[UGController]CloseClientThread Start");
                Client.Close();
               
                // The flag is cleared before the reopen is sent, so the following close does not
                // trigger another automatic reopen.
                if (ReopenPasswordProtectionPstAfterClose)
                {
                    LastRequestedPasswordFileName = FileName;
                    ReopenPasswordProtectionPstAfterClose = false;
                    var parameters = new ServiceButtons.OpenFileParams
                                         {
                                             FileName = FileName,
                                             UseCache = true,
                                             ShowDeletedItemsMode = ShowDeletedItems,
                                             TimeZone = TimeZone,
                                             CheckNetwork = true,
                                             LogsPath = ""
                                         };
                    Notify(UGCommand.OpenFileByName, parameters, "");
                }
                else if (RemoveLogsAndTempDatabaseMode != RemoveLogsAndTempDatabaseOptions.None)
                {
                    switch (RemoveLogsAndTempDatabaseMode)
                    {
                        case RemoveLogsAndTempDatabaseOptions.RemoveLogsAfterCloseDB:
                            Logger.RemoveLogs();
                            break;
                        case RemoveLogsAndTempDatabaseOptions.RemoveTempDatabaseAfterCloseDB:
                            ProductManager.RemoveTempDatabase();
                            break;
                        case RemoveLogsAndTempDatabaseOptions.RemoveLogsAndTempDatabaseAfterCloseDB:
                            ProductManager.RemoveLogAndTempDatabase();
                            break;
                    }

                    // The mode is reset before reopening, so the cleanup runs once per request
                    // even though the file comes back open.
                    RemoveLogsAndTempDatabaseMode = RemoveLogsAndTempDatabaseOptions.None;

                    var parameters = new ServiceButtons.OpenFileParams
                                         {
                                             FileName = FileName,
                                             UseCache = true,
                                             ShowDeletedItemsMode = ShowDeletedItems,
                                             TimeZone = TimeZone,
                                             CheckNetwork = true,
                                             LogsPath = ""
                                         };
                    // Passes the last logs folder only if the file was originally opened with
                    // logs; otherwise LogsPath stays empty as above.
                    if (FileOpenedWithLogs)
                    {
                        parameters.LogsPath = LastLogsFolderName;
                    }
                    Notify(UGCommand.OpenFileByName, parameters, "");
                }

                Logger.Log(LogType.FileOnly, "[UGController]CloseClientThread End");
            }
            catch (Exception e)
            {
                Logger.Log(LogType.FileAndConsole, "[UGController]CloseClientThread error " + e.Message + " " + e.StackTrace);
            }
        }

        /// <summary>
        /// gets notify from c++
        /// show form with info about success mail storage open
        /// or error message in case of error
        ///  </summary>
        public QueryState OnGotNotify(AsyncClient.DataTypes.Full.Notify data)
        {
            // Order matters below: the console shortcut, the stop check, cancellation and the
            // per-code handling all run before the general dispatch to the main view.
            Logger.Log(LogType.FileOnly, "[UGController]OnGotNotify " + data.Code);
            // In console-recoverer mode the notification is handed entirely to nh and its result
            // returned, so none of the UI handling below runs.
            if (nh != null && ConsoleRecoverer)
                return nh(data);

            if (StopActions)
                return QueryState.Success;

            data.Description = Utils.ParseString(data.Description, false, false);
            // DatabaseOpened is set even when the open is then swallowed by CancelOpening just
            // below.
            if (data.Code == NotifyCode.EdbOpen || data.Code == NotifyCode.LordaRioTrial || data.Code == NotifyCode.SqlOpen)
            {
                DatabaseOpened = true;
            }

            // A RecoverEnd that arrives while parsing is ignored, so a recovery end cannot close
            // out a parse that is still running.
            if (data.Code == NotifyCode.RecoverEnd)
            {
                if (CurrentState == State.ST_PARSING || CurrentState == State.ST_PARSINGSAVING)
                {
                    return QueryState.Success;
                }
            }

            // A pending cancel consumes exactly one trial or SQL-open notification and then clears
            // itself; later notifications are handled normally.
            if (CancelOpening)
            {
                if (data.Code == NotifyCode.LordaRioTrial
                    || data.Code == NotifyCode.SqlOpen)
                {
                    CancelOpening = false;
                    return QueryState.Success;
                }
            }

            if (data.Code == NotifyCode.LordaRioTrial)
            {
                Notify(UGCommand.SetStatus,
                        new UGStatusInfo(StatusMessagePriority.MP_PARSE, -1, -1, "", false, (int)ControlOwned.Main), "");

                // The form is shown before StopActions is set, so OnShowFormGot's stop check does
                // not suppress this dialog.
                var ufor = ConstructNdrUserForm(data.Code);
                OnShowFormGot(ufor, false, SystemIcons.Information);
                StopActions = true;
                StopSaving = true;

                // The status bar is kept only when both saving and injection are true, because
                // then the exit progress removes the status.
                if (CurrentState != State.ST_SAVING || !IsInjection) // if saving, status is deleted by exit progress else
                {
                    Notify(UGCommand.ClearStatusBar, null, "");
                }
            }

            // SqlOpen is dispatched to the main view here, before the password request, and is
            // excluded from the general dispatch below, so it is delivered once.
            if (data.Code == NotifyCode.SqlOpen)
            {
                StopActions = true;
                StopSaving = true;
                Notify(UGCommand.DspchNotifyGot, data, ControlOwned.Main.ToString());
                Notify(UGCommand.RequestPassword, null, "");
            }

            // Memory and connection failures stop all work and close the client on a background
            // STA thread, the same way CloseFile does.
            if (data.Code == NotifyCode.OutOfMemory || data.Code == NotifyCode.ConnectionFailed)
            {
                if (Client.IsConnected)
                {
                   Notify(UGCommand.DisableSaveButton, null, "");
                }
                
                StopActions = true;
                StopSaving = true;
                Notify(UGCommand.ClearStatusBar, null, "");
                var clThread = new Thread(CloseClientThread) {Name = "CloseClientThread"};
                clThread.SetApartmentState(ApartmentState.STA);
                clThread.Start();
            }

            // The general dispatch runs under _syncObj so it does not interleave with progress
            // updates.
            if (data.Code != NotifyCode.SqlOpen)
            {
                lock (_syncObj)
                {
                    Notify(UGCommand.DspchNotifyGot, data, ControlOwned.Main.ToString());
                }
            }
            
            // Clears the stored PST password only after the open notification has been dispatched.
            if (data.Code == NotifyCode.PstOpen)
            {
                PstPassword = string.Empty;
            }

            // Outside console mode, nh is still told about every notification that got this far.
            if (nh != null)
                nh(data);

            // Add error message about connection reset by server.
            if (data.Code == NotifyCode.LostConnection)
            {
                string body;
                if (IsEdbDllInited)
                    body = ProductManager.ReadResource("App/Strings/CommandLine/Testing/ConnectionIsLost");
                else
                    body = ProductManager.ReadResource("App/Strings/CommandLine/Testing/ConnectionIsLostFile");

                if (!string.IsNullOrEmpty(data.Description))
                {
                    // The description must split into exactly two parts, for example "A;B", giving
                    // {0}=A and {1}=B. Any other shape adds no message.
                    var parts = data .Description.Split(';');
                    if (parts.Length == 2)
                    {
                        var db = parts[0];
                        var server = parts[1];
                        body = string.Format(body, db, server);
                        Notify(UGCommand.AddMessage,
                               new NotificationMessage(NotificationMessage.MessageId.Additional,
                                                       NotificationMessage.MessageTypes.MessageError, body, "", true, true),
                               "");
                    }

                }
            }

            if (data.Code == NotifyCode.ConnectionRestored)
            {
                // A file export that was running when the connection came back gets the restart
                // warning; every other case gets the plain restored message.
                if (!IsEdbDllInited && CurrentState == State.ST_SAVING)
                {
                    string r = ProductManager.ReadResource("App/Strings/CommandLine/Testing/ConnectionRestoredExportRestart");
                    Notify(UGCommand.AddMessage,
                           new NotificationMessage(NotificationMessage.MessageTypes.MessageWarning, r, ""),
                           "");

                }
                else
                {
                    string r = ProductManager.ReadResource("App/Strings/CommandLine/Testing/ConnectionRestored");
                    Notify(UGCommand.AddMessage,
                           new NotificationMessage(NotificationMessage.MessageTypes.MessageWarning, r, ""),
                           "");
                }
            }

            if (data.Code == NotifyCode.QuitOk)
            {
                if (Client.IsConnected)
                {
                    Notify(UGCommand.DisableSaveButton, null, "");
                }
                
                StopActions = true;
                StopSaving = true;
                Notify(UGCommand.ClearStatusBar, null, "");
                // Unlike the failure path, this close thread is started without setting STA or a
                // name.
                var thrd = new Thread(CloseClientThread);
                thrd.Start();
            }

            if (data.Code == NotifyCode.LogsWanted)
            {
                ReceivedLogsNotFoundNotify = true;
                var msg = ProductManager.ReadResource("App/Strings/NotificationPanelOperationMessages/CantFindLogs");
                if (msg.Contains("{0}"))
                {
                    // Trailing backslashes are removed and exactly one is appended, so "X\\\\" and
                    // "X" both become "X\".
                    msg = string.Format(msg, LastLogsFolderName.TrimEnd('\\') + @"\");
                }
                Notify(UGCommand.AddMessage,
                       new NotificationMessage(NotificationMessage.MessageId.First,
                                               NotificationMessage.MessageTypes.MessageError, msg, "", true, true), "");
            }

            // Sets the same ReceivedLogsNotFoundNotify flag as LogsWanted, so both cases are
            // recorded under one flag.
            if (data.Code == NotifyCode.FirstLogWrong)
            {
                ReceivedLogsNotFoundNotify = true;
                var msg = ProductManager.ReadResource("App/Strings/NotificationPanelOperationMessages/LogsDoNotMatchDatabase");
                Notify(UGCommand.AddMessage,
                       new NotificationMessage(NotificationMessage.MessageId.First,
                                               NotificationMessage.MessageTypes.MessageError, msg, "", true, true), "");
            }
            
            return QueryState.Success;
        }

        /// <summary>
        /// gets command about showing form
        /// </summary>
        /// <param name="form">form, that must be showed</param>
        /// <param name="needShow">force show form</param>
        /// <param name="icon">icon for componition</param>
        public QueryState OnShowFormGot(AsyncClient.DataTypes.Full.UserForm form, bool needShow = false, System.Drawing.Icon icon = null)
        {
            // needShow lets internal callers force a form through after actions have been stopped.
            if (StopActions && !needShow)
                return QueryState.Success;

            form.StringParam = Utils.ParseString(form.StringParam, false, false);
            if (form.Controls != null) // controls porcessing
            {
                foreach (var control in form.Controls)
                {
                    if (control != null)
                    {
                        // Each control's text is parsed in place. The third argument is true only
                        // for a two-control form whose second control has no command, outside
                        // Server Core.
                        control.Text = Utils.ParseString(control.Text, false, form.Controls.Count == 2 && form.Controls[1].Cmd == GlobalConstants.CMD_NONE && !CommonUtils.CheckServerCoreOs());
                    }
                }
            }

            Logger.Log(LogType.FileOnly, "[UGController]OnShowFormGot");
            // In testing mode no dialog is shown; only the first control's text is written to the
            // console.
            if (UGStartup.RunMode == MainMode.Testing)
            {
                if (form.Controls.Count >= 1)
                {
                    Console.WriteLine(form.Controls[0].Text);
                }
            }
            else
            {
                ShowForm(form, MainForm.Icon, LordaRio.UI.Common.ProductManager.ProductName, null, true, false, icon);
            }

            return QueryState.Success;
        }

        /// <summary>
        /// shows form and passes the selected command to the client
        /// </summary>
        /// <param name="form">form to show</param>
        /// <param name="caption">form caption</param>
        public int ShowForm(AsyncClient.DataTypes.Full.UserForm form, System.Drawing.Icon icon, string caption, System.Drawing.Icon bodyIcon, 
            bool pauseUi, bool internalCall, System.Drawing.Icon pictureIcon = null)
        {
            if (icon == null)
                icon = MainForm.Icon;
            FormRet ret;
            IAsyncResult res;

            // Runs synchronously on the UI thread: any user form still active is closed and
            // cleared before another one is considered.
            ret = new FormRet(
                () =>
                    {
                        if (UserFormManager.MActiveForm != null)
                        {
                            Thread.Sleep(20);
                            UserFormManager.MActiveForm.AllowClosing = true;
                            UserFormManager.MActiveForm.Close();
                            UserFormManager.MActiveForm = null;
                            Thread.Sleep(20);
                        }
                    return 0;
                });
            MainForm.Invoke(ret);


            // Two-control forms (text plus one button) never open a dialog. Their text goes to the
            // notification panel by role, the button's GUI and client commands run directly, and
            // the result is 0.
            if (form.Controls.Count == 2)
            {
                if (form.FormRole == GlobalConstants.ROLE_ERROR)
                {
                    Notify(UGCommand.AddMessage,
                           new NotificationMessage(NotificationMessage.MessageTypes.MessageError, form.Controls[0].Text, ""),
                           "");
                }
                else if (form.FormRole == GlobalConstants.ROLE_INFORMATION)
                {
                    Notify(UGCommand.AddMessage,
                           new NotificationMessage(NotificationMessage.MessageTypes.MessageWarning,
                                                   form.Controls[0].Text, ""), "");
                }
                else if (form.FormRole == GlobalConstants.ROLE_NOTIFICATION)
                {
                    Notify(UGCommand.AddMessage,
                           new NotificationMessage(NotificationMessage.MessageTypes.MessageNotification,
                                                   form.Controls[0].Text, ""), "");
                }

                if (form.Controls[1].CmdGui != GuiCommand.Null)
                {
                    ExecuteGuiCommand(form.Controls[1], form);
                }

                if (form.Controls[1].Cmd != GlobalConstants.CMD_NONE)
                {
                    Client.SendFormCommand(form.Controls[1].Cmd, form);
                }

                return 0;
            }            
            // When a reload is allowed and the third control carries the reopen-yes command, the
            // form is answered automatically and reported as index 2.
            if (ProductManager.CanReloadFile && form.Controls.Count == 3 && form.Controls[2].Cmd == GlobalConstants.CMD_REOPAYSA_YES) 
            {
                if (!internalCall)
                {
                    // With the cache flag on, the third control's command is sent; otherwise the
                    // second one is sent once and the flag is turned on, so the next such form
                    // sends the third.
                    if (UseOpenCache)
                    {
                        Client.SendFormCommand(form.Controls[2].Cmd, form);
                    }
                    else
                    {
                        Client.SendFormCommand(form.Controls[1].Cmd, form);
                        UseOpenCache = true;
                    }
                }

                return 2;
            }

            ret = new FormRet(
                () =>
                    {
                        // retRes is the index of the chosen control in form.Controls, so it is
                        // used directly to look up the button.
                        int retRes = UserFormManager.ShowForm(form, icon, caption, bodyIcon, pauseUi, pictureIcon);

                        var ctrl = form.Controls[retRes];
                        try
                        {
                            // A control with Cmd 102 and a Script GUI command runs RunLowLevel
                            // instead of sending its command to the client.
                            if (ctrl.Cmd == 102 && ctrl.CmdGui == GuiCommand.Script)
                            {
                                RunLowLevel();
                            }
                            else if (!internalCall)
                            {
                                Client.SendFormCommand(ctrl.Cmd, form);
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.Log(LogType.FileAndConsole, "[UGController]ShowForm error " + e.Message + " " + e.StackTrace);
                        }

                        // The GUI command runs even when sending the command failed, because the
                        // exception is caught and logged above.
                        ExecuteGuiCommand(ctrl, form);
                        return retRes;
                    });
            int result;

            // From a worker thread, BeginInvoke and EndInvoke block until the dialog closes. On
            // the UI thread the delegate is called directly, because waiting there on EndInvoke
            // would block the thread that has to run it.
            if (MainForm.InvokeRequired)
            {
                res = MainForm.BeginInvoke(ret);
                result = (int)MainForm.EndInvoke(res);
            }
            else
            {
                result = ret.Invoke();
            }

            return result;
        }
        #endregion
    } // Controller
}
