using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using AsyncClient;
using AsyncClient.DataTypes.Enums;
using AsyncClient.DataTypes.Full;
using LordaRio.ServiceClasses;
using LordaRio.Resources;
using LordaRio.UI.Common;
using System.Collections.Generic;
using LordaRio.UI.UserControls;
using LordaRio.UI.UserForms;
using System.Drawing;
using Control = System.Windows.Forms.Control;
using UGStatusBar = LordaRio.Resources.UGStatusBar;
using UGPreviewTab = LordaRio.UI.UserControls.UGPreviewTab;

namespace LordaRio.UI
{
    public partial class UGController
    {
        #region Public methods

        public DataInfo ParseDataInfo(DataInfo data, bool replaceSpecialCharacters = false)
        {
            foreach (Data view in data.Views)
            {
                if (view != null)
                {
                    view.Caption = Utils.ParseString(view.Caption, false, false);
                    if (view.ByteValue != null)
                    {
                        view.StringValue = Utils.ParseString(view.StringValue, false, replaceSpecialCharacters);
                    }

                    if (view.Table != null)
                    {
                        if (view.Table.Columns != null && view.Table.Columns.Count > 0)
                        {
                            for (int i = 0; i < view.Table.Columns.Count; i++)
                            {
                                view.Table.Columns[i] = Utils.ParseString(view.Table.Columns[i], true, false);
                            }
                        }

                        if (view.Table.Data != null && view.Table.Data.Count > 0)
                        {
                            for (int i = 0; i < view.Table.Data.Count; i++)
                            {
                                if (view.Table.Data[i].Count > 0)
                                {
                                    view.Table.Data[i][0] = Utils.ParseString(view.Table.Data[i][0], true, false);
                                }
                                if (view.Table.Data[i].Count > 1)
                                {
                                    view.Table.Data[i][1] = Utils.ParseString(view.Table.Data[i][1], true, false);
                                }
                            }
                        }
                    }
                }
            }

            return data;
        }

        protected void Connect(Init init)
        {
            StopActions = true;
            StopSaving = true;
            ParseCanceled = false;
            _mInit = init;
            Thread t = new Thread(ClientConnect) { Name = "ClientConnect", IsBackground = true };
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            Notify(UGCommand.ClearCtrl, null, ControlOwned.Main.ToString());
        }

        public void ConnectConsoleRecoverer(string filename)
        {
            filename = ZetaLongPaths.ZlpIOHelper.CheckAddLongPathPrefix(filename, 250);
            FileName = filename;
            StopActions = true;
            StopSaving = true;
            ParseCanceled = false;

            _mInit = GetInitialize(filename);

            try
            {
                Logger.Log(LogType.FileAndConsole, "[UGController]ConnectConsoleRecoverer start...");

                StopActions = true;
                StopSaving = true;

                List<string> olrExtensions = new List<string>(ProductManager.ReadResourceDefault("Options/OlrExtensionsList", "pst;ost").ToLower().Split(';'));
                string extension = ZetaLongPaths.ZlpPathHelper.GetExtension(filename).TrimStart('.').ToLower();

                if (olrExtensions.Contains(extension))
                {
                    ReInitClient("olr");
                }
                else
                {
                    ReInitClient("pelnerix");                    
                }

                if (_mIsConnected)
                {
                    Logger.Log(LogType.FileAndConsole, "[UGController]ConnectConsoleRecoverer Closing engines...");
                    Client.Close();
                }

                Client.Open(_dllName);

                Logger.Log(LogType.FileAndConsole, "[UGController]ConnectConsoleRecoverer Connecting...");
                _mIsConnected = Client.Connect();
                if (_mIsConnected)
                {
                    Logger.Log(LogType.FileAndConsole, "[UGController]ConnectConsoleRecoverer Connected");
                    StopActions = false;
                    StopSaving = false;
                    _isClosing = false;

                    Client.GetTreeRoot(GetFilenameFromInit(_mInit));
                }

                if (InitDisp != null)
                {
                    InitDisp(_mInit);
                }

                Logger.Log(LogType.FileAndConsole, "[UGController]ConnectConsoleRecoverer end");
            }
            catch (Exception e)
            {
                Logger.Log(LogType.FileAndConsoleWithTrace, "[UGController]ConnectConsoleRecoverer Error: " + e.Message + " " + e.StackTrace);
            }
        }

        List<InitParam> GetInitParams(string sourceDisplayName, ShowDeletedItemsMode showDeletedItems = ShowDeletedItemsMode.NonDeletedOnly, TimeZones timeZone = TimeZones.Local)
        {
            List<InitParam> initParams = new List<InitParam>();
            if (!string.IsNullOrEmpty(UGStartup.StmPath))
            {
                initParams.Add(new InitParam() { Key = "stmfile", Value = UGStartup.StmPath });
            }

            string deleted = "none";
            switch (showDeletedItems)
            {
                case ShowDeletedItemsMode.NonDeletedOnly:
                    deleted = "none";
                    break;
                case ShowDeletedItemsMode.DeletedOnly:
                    deleted = "only";
                    break;
                case ShowDeletedItemsMode.Both:
                    deleted = "both";
                    break;
            }
            string tz = "local";
            switch (timeZone)
            {
                case TimeZones.Local:
                    tz = "local";
                    break;
                case TimeZones.Gmt:
                    tz = "gmt";
                    break;
            }

            string searchInAttachments = UsePelnerixDlls && ProductManager.CheckBooleanResource("Options/EnabledSearchByAttachments")
                                                && SearchByAttachmentsEnabled ? "true" : "false";
            string extendedSearch = UsePelnerixDlls && ProductManager.CheckBooleanResource("Options/EnabledExtendedSearch") && ExtendedSearchEnabled ? "true" : "false";

            initParams.Add(new InitParam() { Key = "show_deleted", Value = deleted });
            initParams.Add(new InitParam() { Key = "timezone", Value = tz });
            initParams.Add(new InitParam() { Key = "sourcedisplayname", Value = sourceDisplayName });
            initParams.Add(new InitParam() {Key = "search_in_attachments", Value = searchInAttachments});
            initParams.Add(new InitParam() { Key = "extended_search", Value = extendedSearch });

            if (UseRestorePrefix && RestorePrefixSelectedMenuItem != RestorePrefixMod.None)
            {
                initParams.Add(new InitParam() {Key = "restoreprefix", Value = RestorePrefixOptions.RestorePrefix});
                if (RestorePrefixSelectedMenuItem == RestorePrefixMod.Injection)
                {
                    initParams.Add(new InitParam() {Key = "restoreprefixmode", Value = RestorePrefixInjection});
                }
                else if (RestorePrefixSelectedMenuItem == RestorePrefixMod.Pst)
                {
                    initParams.Add(new InitParam() {Key = "restoreprefixmode", Value = RestorePrefixPst});
                }
                else if (RestorePrefixSelectedMenuItem == RestorePrefixMod.Both)
                {
                    initParams.Add(new InitParam() {Key = "restoreprefixmode", Value = RestorePrefixBoth});
                }
            }

            initParams.Add(new InitParam { Key = "Version", Value = ProductManager.ReadBuildVersion() }); // pass product version
            initParams.Add(new InitParam { Key = "showincompletemessages", Value = ShowIncompleteMessages.ToString() }); // pass checkbox value
            initParams.Add(new InitParam { Key = "supports_edb_logs", Value = LogsTypesList.Contains(LogsType.Pelnerix).ToString() }); // pass support logs
            initParams.Add(new InitParam { Key = "supports_sql_logs", Value = LogsTypesList.Contains(LogsType.Sql).ToString() }); // pass support logs

            if (UGStartup.FullDebug)
            {
                initParams.Add(new InitParam {Key = "fulldebug", Value = "true"});
            }
            initParams.AddRange(UGStartup.InitParams);

            return initParams;
        }

        private bool AddLogsPathParam(string logFilesPath, List<InitParam> initParams)
        {
            try
            {
                if (!string.IsNullOrEmpty(logFilesPath))
                {
                    bool logsPathIsCorrect = logFilesPath.IndexOfAny(Path.GetInvalidPathChars()) < 0;
                    
                    if (ZetaLongPaths.ZlpIOHelper.DirectoryExists(logFilesPath))
                    {
                        initParams.Add(new InitParam () {Key="edb_log_dir", Value = logFilesPath});
                        return true;
                    }
                    _showCantFindLogsMsg = logsPathIsCorrect; // show "can't find logs" nottification only when entered logs path is correct
                }
            }
            catch (Exception ex)
            {
                Logger.Log(LogType.FileAndConsoleWithTrace, "[UGController]AddPelnerixLogsPathParam Error: " + ex.Message + " " + ex.StackTrace);
            }
            return false;
        }
   
        protected Init GetInitialize(string fileName, bool fullscan = false, ShowDeletedItemsMode showDeletedItems = ShowDeletedItemsMode.NonDeletedOnly, TimeZones timeZone = TimeZones.Local, string logFilesPath = "")
        {
            string sourceDisplayName = fileName;
            if (UseMhdStream)
            {
                Client.InputStream = MhdStream;
                fileName = ":stream:";
            }
            else if (UGStartup.UseStream)
            {
                try
                {
                    Client.InputStream = StreamUtils.GetInputStream(fileName, ref sourceDisplayName);
                    fileName = ":stream:";
                }
                catch (Exception ex)
                {
                    Notify(UGCommand.AddMessage, new NotificationMessage (NotificationMessage.MessageTypes.Error, ex.Message), "");
                    if (ex.InnerException != null)
                    {
                        Notify(UGCommand.AddMessage, new NotificationMessage(NotificationMessage.MessageTypes.Error, ex.InnerException.Message), "");
                    }
                    CurrentState = State.ST_NONE;
                    return null;
                }

            }

            var initParams = GetInitParams(sourceDisplayName, showDeletedItems, timeZone);
            FileOpenedWithLogs = AddLogsPathParam(logFilesPath, initParams);
            GetPasswordParam(initParams);

            Init theInit = new Init
            {
                Fname = fileName,
                InContainer = false,
                LicenseVersion = Convert.ToByte(ProductManager.ProductNumber),
                OpenExisting = false,
                SilentMode = false,
                FullScan = fullscan,
                WorkDir = ProductManager.WorkDir,
                InitParams = initParams
            };
            return theInit;
        }

        private void GetPasswordParam(List<InitParam> initParams)
        {
            if (ProductManager.RequestPstFilesPassword)
            {
                if (!string.IsNullOrEmpty(PstPassword))
                {
                    initParams.Add(new InitParam() { Key = "pstpassword", Value = PstPassword });
                }
            }
            else
            {
                if (!IsEdbDllInited)
                {
                    string password = Encoding.Default.GetString(_masterPassword);
                    initParams.Add(new InitParam() { Key = "pstpassword", Value = password });
                }
            }
        }

        /// <summary>
        /// Init controller before launch
        /// </summary>
        public virtual void Init(string filename)
        {
            Init(filename, false, ShowDeletedItems, TimeZone, "");
        }

        public virtual void Init(string filename, bool fullscan)
        {
            Init(filename, fullscan, ShowDeletedItems, TimeZone, "");
        }

        public virtual void Init(string filename, bool fullscan, ShowDeletedItemsMode showDeletedItems, TimeZones timeZone, string logFilesPath)
        {
            if (Controls.Count > InitialControlsCount && InitialControlsCount > 0)
            {
                Controls.RemoveRange(InitialControlsCount, Controls.Count - InitialControlsCount);
            }

            filename = ZetaLongPaths.ZlpIOHelper.CheckAddLongPathPrefix(filename, 250);
            FileName = filename;
            _rootGuids = String.Empty;
            DatabaseOpened = false;
            LastLogsFolderName = logFilesPath;
            ReceivedLogsNotFoundNotify = false;
            
            Init init = GetInitialize(filename, fullscan, showDeletedItems, timeZone, logFilesPath);

            if (init != null)
            {
                Connect(init);
            }

            if (_showCantFindLogsMsg)
            {
                string notMsg = ProductManager.ReadResource("App/Strings/NotificationPanelOperationMessages/CantFindLogsDirectory");

                if (notMsg.Contains("{0}"))
                {
                    notMsg = String.Format(notMsg, LastLogsFolderName);
                }

                Notify(UGCommand.AddMessage, new NotificationMessage(NotificationMessage.MessageId.AddCantFindLogsMsgToMessageTreeAction, NotificationMessage.MessageTypes.Error, notMsg, "", true, true), "");
                _showCantFindLogsMsg = false;
            }
            OnInitFinished();
        }
        #endregion

        #region Methods private
        /// <summary>
        /// Start Dispetcher with passed command & params
        /// </summary>
        protected void InitDispetcher(Init init)
        {
            Client.Init(init);
        }

        protected virtual void InternalClose()
        {
            StopActions = true;
            Thread t = new Thread(InternalCloseThread) { Name = "InternalCloseThread" };
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
        }

        public void InternalCloseThread()
        {
            try
            {
                _isClosing = true;
                StopActions = true;
                StopSaving = true;

                Logger.Log(LogType.FileAndConsole, "[UGController]Internal close start...");

                Cancel(true, true);
                StopActions = true;
                StopSaving = true;

                object mainFormDisposedFlag = Request(UGCommand.GetMainFormDisposedFlag, null, "");
                try
                {
                    if (mainFormDisposedFlag != null && !(bool) mainFormDisposedFlag && !FormClosing)
                    {
                        Notify(UGCommand.ClearCtrl, null, "");
                        SetStatus(StatusMessagePriority.MP_PARSE, UGStatusBar.StCloseEngText, -1, 100, false, ControlOwned.Main);
                    }
                }
                catch (Exception exception)
                {
                    Logger.Log(LogType.FileAndConsole, "[UGController]InternalCloseThread request mainFormDisposedFlag error: " +exception.Message + " "+ exception.StackTrace);
                }
                    

                
                Thread.Sleep(500);
                mainFormDisposedFlag = Request(UGCommand.GetMainFormDisposedFlag, null, "");
                if (mainFormDisposedFlag != null)
                {
                    while (CurrentState != State.ST_NONE && !(bool) mainFormDisposedFlag && !FormClosing) 
                    {
                        Thread.Sleep(50);
                    }
                }

                Logger.Log(LogType.FileAndConsole, "[UGController]Disconnecting...");
                _mIsConnected = false;
                StopActions = true;
                StopSaving = true;
                if (Client != null)
                {

                    Thread.Sleep(300);

                    Client.Close();
                }

                Logger.Log(LogType.FileAndConsole, "[UGController]Internal close end");
            }
            catch (Exception e)
            {
                Logger.Log(LogType.FileAndConsoleWithTrace, "[UGController]InternalCloseThread Error: " + e.Message + " " + e.StackTrace);
            }
        }

        public bool Close()
        {
            if (CurrentState != State.ST_NONE && ShowCloseDialog)
            {
                UserForm form = ConstructYesNoForm(Dialogs.ExitFormText, default(GuiCommand), default(GuiCommand));
                int userReturnValue = ShowForm(form, null, Dialogs.ExitFormCaption, SystemIcons.Question, false, true, null);
                if (userReturnValue == 2)
                {
                    FormClosing = true;
                    if (IsApplicationClosing)
                    {
                        Notify(UGCommand.SaveAndFlushSettings, null, "");
                        CommonUtils.ReleaseCloseMutex();
                    }
                    Notify(UGCommand.HideForm, null, "");
                    InternalClose();
                    return true;
                }

                FormClosing = false;
                return false;
            }

            FormClosing = true;
            if (IsApplicationClosing)
            {
                Notify(UGCommand.SaveAndFlushSettings, null, "");
                CommonUtils.ReleaseCloseMutex();
            }
            InternalClose();
            return true;
        }

        public bool ForseClose()
        {
            InternalClose();
            return true;
        }

        /// <summary>
        /// Stops all operations & commands
        /// </summary>
        public virtual void Cancel(bool stopParse, bool stopRecover)
        {
            if (stopParse)
            {
                StopActions = true;
                StopSaving = true;
            }
            if (stopRecover)
            {
                StopSaving = true;
            }
            if (_mIsConnected)
            {
                Client.Cancel(stopParse, stopRecover);
            }
        }
        #endregion

        // File name length validation
        public bool CheckFileNameLenght(string fileName)
        {
            if (fileName.Length >= 260)
            {
                return false;
            }
            return true;
        }

        public string NormalizeString(string input)
        {
            int tabPos = input.IndexOf('\t');
            if (tabPos >= 0)
            {
                input = input.Substring(0, tabPos);
            }
            input = input.Replace("...", "");
            input = input.Replace("&", "");
            return input;
        }

        private void RunLowLevel()
        {
            Notify(UGCommand.HideCtrl, "UGListControl", ControlOwned.Main.ToString());
            Notify(UGCommand.HideCtrl, "UGPreviewTab", ControlOwned.Main.ToString());
            Notify(UGCommand.HideCtrl, "PageNavigation", ControlOwned.Main.ToString());
            Notify(UGCommand.EnableTreeCheckBoxes, true, "");
            Notify(UGCommand.ClearSearchPanel, null, "");
            Notify(UGCommand.ReOpenFile, null, "");
            Init(FileName, true);
        }

        protected void PrepareToOpenFile()
        {
            Notify(UGCommand.HideCtrl, "UGListControl", ControlOwned.Main.ToString());
            Notify(UGCommand.HideCtrl, "UGPreviewTab", ControlOwned.Main.ToString());
            Notify(UGCommand.HideCtrl, "PageNavigation", ControlOwned.Main.ToString());
            Notify(UGCommand.EnableTreeCheckBoxes, true, "");
        }

        #region Common functions controller & datacontainer

        public Icon GetApplicationIcon()
        {
            if (MainForm == null)
            {
                return null;
            }
            return MainForm.Icon;
        }

        public static void SetEncoding(ref Recover rec, UGController controller)
        {
            if (rec.Additional == null)
            {
                rec.Additional = new byte[] { controller.PstEncoding };
            }
            else
            {
                byte[] newValue = rec.Additional;
                Array.Resize(ref newValue, newValue.Length + 1);
                newValue[newValue.Length - 1] = controller.PstEncoding;
                rec.Additional = newValue;
            }
        }

        public static void SaveAttachFile(AsyncClient.DataTypes.Full.FileInfo attach, string outputFilePath, UGController mPublisher)
        {            
            if (attach == null || String.IsNullOrEmpty(outputFilePath))
            {
                return;
            }
            try
            {
                using (FileStream fs = new FileStream(outputFilePath, FileMode.Create, FileAccess.Write, FileShare.Read))
                {
                    if (attach.Body == null)
                    {
                        attach.Body = new byte[] { };
                    }
                    fs.Write(attach.Body, 0, attach.Size);
                    fs.Flush();
                    fs.Close();
                }
            }
            catch (Exception ex)
            {
                Logger.Log(LogType.FileAndConsoleWithTrace, "[UGController]SaveAttachFile Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        #endregion

        // RECOVERER GUI FUNCTIONS
        //----------------------------

        public void SetImageList(int searchIndex)
        {
            Notify(UGCommand.SetImageList, _imageList, searchIndex.ToString(CultureInfo.InvariantCulture));
        }

        public bool CheckDemoLimitations()
        {
            if (DemoMode == DemoModes.None)
            {
                return false;
            }

            const string Exchange2013requirements = "Exchange Server 2013";
            if (((DemoMode == DemoModes.Green || DemoMode == DemoModes.Yellow) && ExchangeVersion != Exchange2013requirements) || DemoMode == DemoModes.Red)
            {
                string message = Dialogs.DemoLimitMessageText;
                message = string.Format(message, ProductManager.OrderUrl);

                if (UGStartup.RunMode == MainMode.Console)
                {                    
                    Console.WriteLine(message);
                    return true;
                }

                UserForm form = new UserForm
                {
                    Controls = new List<AsyncClient.DataTypes.Full.Control>
                        {
                            new AsyncClient.DataTypes.Full.Control 
                            {
                                Type = ControlType.Label,
                                Text = message
                            },
                            new AsyncClient.DataTypes.Full.Control 
                            { 
                                Type = ControlType.Label, 
                                Text = ProductManager.OrderUrl 
                            }, 
                            new AsyncClient.DataTypes.Full.Control 
                            {
                                Type = ControlType.Button,
                                Text = Dialogs.Ok,
                                DefaultButton = true
                            }
                        }
                };

                Icon image = Images.GetProductIcon(ProductManager.InternalProductHandle, new Size(64, 64));
                UGHyperLinkForm hyperLinkForm = new UGHyperLinkForm(form, MainForm.Icon, Dialogs.DemoLimitMessageCaption, true, image);
                hyperLinkForm.CancelButton = hyperLinkForm.okButton;
                hyperLinkForm.ShowDialog(MainForm);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Show standard Yes/No dialog
        /// </summary>
        /// <param name="text">dialog text</param>
        /// <param name="caption">dialog caption</param>
        /// <param name="formIcon">dialog icon</param>
        /// <param name="bodyIcon">icon near text</param>
        /// <param name="owner"></param>
        /// <returns></returns>
        public DialogResult ShowYesNoDialog(string text, string caption, Icon formIcon, Icon bodyIcon, IWin32Window owner)
        {
            UserForm form = new UserForm
                                {
                                    Controls = new List<AsyncClient.DataTypes.Full.Control>
                                                   {
                                                       new AsyncClient.DataTypes.Full.Control
                                                           {
                                                               Type = ControlType.Label,
                                                               Text = text
                                                           },
                                                       new AsyncClient.DataTypes.Full.Control
                                                           {
                                                               Type = ControlType.Button,
                                                               Text = Buttons.No,
                                                               DefaultButton = false
                                                           },
                                                       new AsyncClient.DataTypes.Full.Control
                                                           {
                                                               Type = ControlType.Button,
                                                               Text = Buttons.Yes,
                                                               DefaultButton = true
                                                           }
                                                   }
                                };
            UGYesNoForm yesno = new UGYesNoForm(form, formIcon, caption, bodyIcon);
            yesno.ShowDialog(owner);
            if (yesno.ReturnValue == 1)
            {
                return DialogResult.No;
            }
            return DialogResult.Yes;
        }

        public static ItemId ConstructItemIdFromObjId(ObjId itemId)
        {
            return new ItemId
                       {
                           Id = itemId.Id,
                           SubId = itemId.SubId,
                           RootId = itemId.RootId,
                           ParentId = itemId.Parent.Id,
                           ParentRootId = itemId.Parent.RootId
                       };
        }

        public bool IsFileOpenEnabled()
        {                        
            object objToReturn = Request(UGCommand.GetBtOpenFileState);
            if (objToReturn == null)
            {
                return false;
            }
            bool enabled = (bool) objToReturn;
            return enabled;
        }

        #region Util functions

        public static Control FocusedControl(Control control)
        {
            try
            {
                if (control == null)
                {
                    return null;
                }
                if (control.Focused)
                {
                    return control;
                }
                foreach (Control ctr in control.Controls)
                {
                    Control res = FocusedControl(ctr);
                    if (res != null)
                    {
                        return res;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(LogType.FileAndConsoleWithTrace, "[UGController]FocusedControl Error: " + ex.Message + " " + ex.StackTrace);
            }
            
            return null;            
        }
                
        public static bool ControlIsFocused(Control control)
        {
            try
            {
                Control ctrl = FocusedControl(control);
                if (ctrl != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(LogType.FileAndConsoleWithTrace, "[UGController]ControlIsFocused Error: " + ex.Message + " " + ex.StackTrace);
            }
            return false;
        }

        /// <summary>
        /// Select tree control on active preview tab after Tab key pressed
        /// </summary>
        public void SelectTreeAfterTab(ControlOwned currentControlOwned)
        {            
            try
            {
                if (IsDestinationOpened)
                {
                    ControlOwned focusedControlOwned = (ControlOwned)Request(UGCommand.GetActivePageControlOwned);
                    if (currentControlOwned == ControlOwned.Destination)
                    {
                        Notify(UGCommand.FocusTree, null, focusedControlOwned.ToString());
                    }
                    else
                    {
                        Notify(UGCommand.FocusTree, null, StandardExportMode ? focusedControlOwned.ToString() : ControlOwned.Destination.ToString());
                    }
                }
                else
                {
                    Notify(UGCommand.FocusTree, null, currentControlOwned.ToString());
                }
            }
            catch (Exception ex)
            {
                Log(LogType.FileAndConsoleWithTrace, "[UGController]SelectTreeAfterTab Error: " + ex.Message + " " + ex.StackTrace);                
            }            
        }

        public bool GetPreventCloseSearchFlag()
        {
            object preventCloseSearch = Request(UGCommand.GetPreventCloseSearchFlag);
            if (preventCloseSearch == null)
            {
                return false;
            }
            bool isPush = (bool)preventCloseSearch;
            return isPush;
        }

        public static bool ShowItemPreview(ObjectSourcesTypes objectSourceType, int workspaceId)
        {
            if (!ShowPreview)
            {
                return false;
            }
            if (UGPreviewTab.ShowListPreviewBySearchId.ContainsKey(workspaceId) && UGPreviewTab.ShowListPreviewBySearchId[workspaceId])
            {
                return true;
            }
            if (objectSourceType == ObjectSourcesTypes.Mailbox)
            {
                return !IsSqlDllInited;
            }
            return objectSourceType != ObjectSourcesTypes.Recyclebin;
        }

        public bool CheckForCopyToClipboard(ObjId id, DataInfo data)
        {
            bool showPreview = false;
            try
            {
                if (CopyItemPreviewToClipboard != null && id == CopyItemPreviewToClipboard)
                {
                    showPreview = true;
                    CopyItemPreviewToClipboard = null;
                    Clipboard.SetText(data.Views[0].StringValue);
                }
            }
            catch (Exception ex)
            {
                Log(LogType.FileAndConsoleWithTrace, "[UGController]CheckForCopyToClipboard Error: " + ex.Message + " " + ex.StackTrace);
            }
            return showPreview;
        }

        public bool IsRelatedSqlTabSelected()
        {
            object isSearchWindowInFocus = Request(UGCommand.IsRelatedSqlTabSelected);
            if (isSearchWindowInFocus == null)
            {
                return false;
            }
            bool isPush = (bool)isSearchWindowInFocus;
            return isPush;
        }

        public bool IsSqlQueryTabSelected()
        {
            object isSqlQueryTabSelected = Request(UGCommand.IsSqlQueryTabSelected);
            if (isSqlQueryTabSelected == null)
            {
                return false;
            }
            bool isPush = (bool)isSqlQueryTabSelected;
            return isPush;
        }

        /// <summary>
        ///  Select search control
        /// </summary>
        public void SelectSearchControl()
        {
            Notify(UGCommand.SelectSearchControl, null, "");
        }

        #endregion
        #region Live Server Mode

        public void SetLiveServerMode(LiveServerMode mode)
        {
            LiveServerMode = mode;
            Notify(UGCommand.SetLiveServerMode, mode);
        }
        #endregion	
        public void DisconnectServers(List<ConnectInfo> serverList)
        {
            if (serverList == null || serverList.Count == 0)
            {
                return;
            }
            Notify(UGCommand.DisconnectServers, serverList);
        }

        public void DisconnectServer(ConnectInfo serverInfo)
        {
            List<ConnectInfo> serverList = new List<ConnectInfo> { serverInfo };
            DisconnectServers(serverList);
        }
    }
}
