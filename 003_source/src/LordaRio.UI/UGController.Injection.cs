/*
 * Maps an opened file's extension to one of three backend product DLLs (Pelnerix, Olr, DrSql) and
 * drives the injection of folders and items into a destination tree. Static flags read from
 * resource options, plus the DLL names that CheckAdditionalProducts fills in, decide which
 * products are available. GetTargetProduct and InitNecessaryDlls then use those flags to pick a
 * product and, on a change, reinitialise the client and notify the UI. The injection entry points
 * start with ClearInjectionStatus and then do their work on separate threads, where CreateFolderEs
 * and CreateItemInFolder update shared counters and error flags and notify controls. The status
 * reset happens only while no injection or save is running, so callers that start several
 * operations keep the running TotalMsgCount by saving and restoring it around that call.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using AsyncClient;
using AsyncClient.DataTypes;
using AsyncClient.DataTypes.Enums;
using AsyncClient.DataTypes.Full;
using LordaRio.ServiceClasses;
using LordaRio.UI.Common;
using LordaRio.UI.Controls;
using LordaRio.UI.UserForms;
using injector.eswrapper;
using LordaRio.UI.UserControls;
using ZetaLongPaths;
using Logger = LordaRio.ServiceClasses.Logger;

#endregion

namespace LordaRio.UI
{
    public partial class UGController
    {
        /// <summary>
        /// Copies the servers whose InjectionType matches into a separate list and hands it to the
        /// list overload. Because the loop has finished before that call, the overload can change
        /// _connectedServers without breaking the enumeration.
        /// </summary>
        public void DisconnectServers(InjectionTypes type)
        {
            List<ConnectInfo> temp = new List<ConnectInfo>();
            foreach (ConnectInfo ci in _connectedServers)
            {
                if (ci.InjectionType == type)
                {
                   temp.Add(ci);
           
                }
            }
            DisconnectServers(temp);
        }


        /// <summary>
        /// Wraps the HTML in a DataInfo holding a single Html view. It then hides the list control
        /// and page navigation and shows the preview tab, all addressed to co's name. The preview
        /// data is sent last, after the tab that displays it is visible.
        /// </summary>
        public void SetPreview(string previewData, string tabCaption, ControlOwned co)
        {
            DataInfo di = new DataInfo
            {
                Views = new List<Data>
                    {
                        new Data 
                        {
                            Type = ViewMode.Html, StringValue = previewData, Caption = tabCaption
                        }
                    }
            };

            Notify(UGCommand.HideCtrl, "UGListControl", co.ToString());
            Notify(UGCommand.HidePageNavigation, null, co.ToString());
            Notify(UGCommand.ShowCtrl, "UGPreviewTab", co.ToString());
            Notify(UGCommand.ShowPreview, di, co.ToString());
        }
        /// <summary>
        /// Stored in lowercase, so "PST" is read back as "pst". Setting null stores an empty
        /// string, so after any assignment the getter never returns null.
        /// </summary>
        public static string OpenedFileExtension
        {
            get
            {
                return _openedFileExt;
            }
            set
            {
                if (value != null)
                    _openedFileExt = value.ToLower();
                else
                    _openedFileExt = string.Empty;
            }
        }


        /// <summary>
        /// Each flag compares InitedDll with a single product, so at most one of the three is true.
        /// IsDllInited is false whenever InitedDll holds any other value.
        /// </summary>
        public static bool IsEdbDllInited { get { return InitedDll == ProductsNames.Pelnerix; } }
        public static bool IsOlrDllInited { get { return InitedDll == ProductsNames.Olr; } }
        public static bool IsSqlDllInited { get { return InitedDll == ProductsNames.DrSql; } }
        public static bool IsDllInited { get { return IsEdbDllInited || IsOlrDllInited || IsSqlDllInited; } }


        /// <summary>
        /// The Use*Dlls flags are true only when a Check* method left a non-empty DLL name. The
        /// *XmlFlag variants read the resource option directly and ignore licensing and loading.
        /// </summary>
        public static bool UsePelnerixDlls { get { return !string.IsNullOrEmpty(PelnerixDllName); } }
        public static bool UseOlrDlls { get { return !string.IsNullOrEmpty(OlrDllName); } }
        public static bool UseOlrDllsXmlFlag { get { return ProductManager.CheckBooleanResource("Options/UseOlrDlls"); } }
        /// <summary>
        /// Rebuilt from resources on every read. It is lowercased so it matches the lowercased
        /// extensions it is compared with; the default "pst;ost" gives ["pst", "ost"]. A trailing
        /// ';' would add an empty entry.
        /// </summary>
        public static List<string> OlrSupportedExtensions
        {
            get
            {
                return new List<string>(ProductManager.ReadResourceDefault("Options/OlrExtensionsList", "pst;ost").ToLower().Split(';'));
            }
        }
        public static bool UseDrSqlDlls { get { return !string.IsNullOrEmpty(DrSqlDllName); } }
        public static bool UseDrSqlDllsXmlFlag { get { return ProductManager.CheckBooleanResource("Options/UseDrsqlDlls");} }
        /// <summary>
        /// Built the same way as OlrSupportedExtensions, with "mdf" as the default list.
        /// </summary>
        public static List<string> DrSqlSupportedExtensions
        {
            get
            {
                return new List<string>(ProductManager.ReadResourceDefault("Options/DrsqlExtensionsList", "mdf").ToLower().Split(';'));
            }
        }

        /// <summary>
        /// An instance property, though it depends only on static DLL names that CheckOlrProduct
        /// and CheckDrsqlProduct set.
        /// </summary>
        public bool UseAdditionalProducts
        {
            get { return UseOlrDlls || UseDrSqlDlls; }
        }

        /// <summary>
        /// Returns a new list on every read. Depending on the two options it holds nothing, one
        /// entry, or Pelnerix followed by Sql.
        /// </summary>
        public static List<LogsType> LogsTypesList
        {
            get
            {

                var logsTypes = new List<LogsType>();
                if (ProductManager.CheckBooleanResource("Options/SupportPelnerixLogsFiles"))
                    logsTypes.Add(LogsType.Pelnerix);
                if (ProductManager.CheckBooleanResource("Options/SupportSqlLogsFiles"))
                    logsTypes.Add(LogsType.Sql);

                return logsTypes;
            }
        }
        /// <summary>
        /// Pelnerix sources use portion mode regardless of which DLL is loaded. Sql sources use it
        /// only while the DrSql DLL is the inited one, so Sql with Olr inited returns false, and
        /// any other source type returns false.
        /// </summary>
        public static bool DynamicallyLoadItemsInPortionMode(ObjectSourcesTypes type)
        {
            if ((IsSqlDllInited && type == ObjectSourcesTypes.Sql) || type == ObjectSourcesTypes.Pelnerix)
                return true;
            return false;
        }

        /// <summary>
        /// Each check clears its own DLL name on failure, so one failing product does not stop the
        /// others. This must run before GetTargetProduct or InitNecessaryDlls can choose Olr or
        /// DrSql, because both read these names.
        /// </summary>
        public void CheckAdditionalProducts()
        {
            CheckPelnerixProduct();
            CheckOlrProduct();
            CheckDrsqlProduct();
        }
        /// <summary>
        /// Pelnerix depends only on the license, with no XML option. The DLL name is resolved
        /// relative to the folder of the executing assembly, and any exception empties it, which
        /// makes UsePelnerixDlls false.
        /// </summary>
        private void CheckPelnerixProduct()
        {
            if (!ProductManager.IsLicensedProduct("pelnerix"))
            {
                PelnerixDllName = string.Empty;
                return;
            }
            try
            {
                PelnerixDllName = ProductManager.GetDllName(ProductsNames.Pelnerix.ToString().ToLower(),
                    Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
            }
            catch (Exception e)
            {
                Log(LogType.LogERROR,
                    string.Format("[UGController]Creating pelnerix client Error: {0} {1}", e.Message, e.StackTrace));
                PelnerixDllName = string.Empty;
            }
        }
        /// <summary>
        /// Needs both the UseOlrDlls option and the "olr" license. Beyond resolving the name, it
        /// builds a UGClient to read its file extensions. If construction or that call throws, the
        /// name is emptied, so a DLL that resolves but cannot be loaded counts as unavailable.
        /// </summary>
        private void CheckOlrProduct()
        {
            if (!UseOlrDllsXmlFlag || !ProductManager.IsLicensedProduct("olr"))
            {
                OlrDllName = string.Empty;
                return;
            }
            try
            {
                OlrDllName = ProductManager.GetDllName(ProductsNames.Olr.ToString().ToLower(),
                    Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
                Log(LogType.LogDEBUG, string.Format("[UGController]Creating olr client...dllName={0}", OlrDllName));
                var cl = new UGClient(this, OlrDllName);
                // Extension matching in GetTargetProduct and InitNecessaryDlls uses
                // OlrSupportedExtensions from resources, not this list. If this call throws,
                // OlrExtensionsList keeps its earlier value even though OlrDllName is cleared.
                OlrExtensionsList = cl.GetFileExtensions();
                Log(LogType.LogDEBUG, "[UGController]Olr client created.");
            }
            catch (Exception e)
            {
                Log(LogType.LogERROR,
                    string.Format("[UGController]Creating olr client Error: {0} {1}", e.Message, e.StackTrace));
                OlrDllName = string.Empty;
            }
        }

        /// <summary>
        /// Same pattern as CheckOlrProduct, but gated by the UseDrsqlDlls option and the "msr"
        /// license key.
        /// </summary>
        private void CheckDrsqlProduct()
        {
            if (!UseDrSqlDllsXmlFlag || !ProductManager.IsLicensedProduct("msr"))
            {
                DrSqlDllName = string.Empty;
                return;
            }
            try
            {
                DrSqlDllName = ProductManager.GetDllName(ProductsNames.DrSql.ToString().ToLower(),
                    Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
                Log(LogType.LogDEBUG, string.Format("[UGController]Creating drsql client...dllName={0}", DrSqlDllName));
                var cl = new UGClient(this, DrSqlDllName);
                DrSqlExtensionsList = cl.GetFileExtensions();
                Log(LogType.LogDEBUG, "[UGController]Drsql client created.");
            }
            catch (Exception e)
            {
                Log(LogType.LogERROR,
                    string.Format("[UGController]Creating drsql client Error: {0} {1}", e.Message, e.StackTrace));
                DrSqlDllName = string.Empty;
            }
        }

        /// <summary>
        /// Null or empty names fall back to Pelnerix. Olr is tested before DrSql, so an extension
        /// listed for both goes to Olr when its DLL is available. For example, "Box.PST" becomes
        /// "pst" and yields Olr if UseOlrDlls is true; otherwise it falls through to the DrSql test
        /// and then to Pelnerix. Pelnerix is returned even when UsePelnerixDlls is false.
        /// </summary>
        public ProductsNames GetTargetProduct(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return ProductsNames.Pelnerix;
            var ext = ZlpPathHelper.GetExtension(fileName).TrimStart('.').ToLower();
            if (OlrSupportedExtensions.Contains(ext) && UseOlrDlls)
                return ProductsNames.Olr;
            if (DrSqlSupportedExtensions.Contains(ext) && UseDrSqlDlls)
                return ProductsNames.DrSql;

            return ProductsNames.Pelnerix;
        }

        /// <summary>
        /// Uses the same precedence as GetTargetProduct, but actually switches the loaded client.
        /// Returns false only when neither a matching Olr/DrSql DLL nor the Pelnerix DLL is
        /// available.
        /// </summary>
        public bool InitNecessaryDlls(string fileName)
        {
            var ext = ZlpPathHelper.GetExtension(fileName).TrimStart('.').ToLower();
            // The extension-change notification fires before any DLL is chosen, so listeners
            // receive it even when this method then returns false.
            if (!OpenedFileExtension.ToLower().Equals(ext))
            {
                OpenedFileExtension = ext;
                Notify(UGCommand.FileExtensionChanged, ext);
            }
            if (OlrSupportedExtensions.Contains(ext) && UseOlrDlls)
            {
                // ReInitClient runs only when the product differs from InitedDll, so reopening a
                // file of the same type skips the reload. SetLiveServerMode is still applied on
                // every call. InitedDll is assigned before CurrentDllChanged, so listeners see the
                // new product.
                if (InitedDll != ProductsNames.Olr)
                {
                    // The Olr branch takes search visibility from EnablePstSearch, while the DrSql
                    // and Pelnerix branches always show search.
                    Notify(UGCommand.ChangeSearchVisibility, EnablePstSearch);
                    ReInitClient(UGController.ProductsNames.Olr.ToString().ToLower());
                    InitedDll = UGController.ProductsNames.Olr;
                    Notify(UGCommand.CurrentDllChanged);
                }
                SetLiveServerMode(LiveServerMode.Exchange);
                return true;
            }
     
            if (DrSqlSupportedExtensions.Contains(ext) && UseDrSqlDlls)
            {
                if (InitedDll != ProductsNames.DrSql)
                {
                    Notify(UGCommand.ChangeSearchVisibility, true);
                    ReInitClient(UGController.ProductsNames.DrSql.ToString().ToLower());
                    InitedDll = UGController.ProductsNames.DrSql;
                    Notify(UGCommand.CurrentDllChanged);
                }
                SetLiveServerMode(LiveServerMode.Sql);
                return true;

            }
            if (UsePelnerixDlls)
            {
                if (InitedDll != ProductsNames.Pelnerix)
                {
                    Notify(UGCommand.ChangeSearchVisibility, true);
                    ReInitClient(UGController.ProductsNames.Pelnerix.ToString().ToLower());
                    InitedDll = UGController.ProductsNames.Pelnerix;
                    Notify(UGCommand.CurrentDllChanged);
                }
                SetLiveServerMode(LiveServerMode.Exchange);
                return true;
            }
            return false;

        }

        /// <summary>
        /// Unlike GetTargetProduct, this does not lowercase the extension, so "*.MDF" does not
        /// match a list entry "*.mdf".
        /// </summary>
        public static bool CanHaveLogsFiles(string fileName)
        {
            string ext =  ZlpPathHelper.GetExtension(fileName);
            // The '*' prefix turns ".mdf" into "*.mdf", the form in which the open-file-dialog
            // extension lists are compared.
            ext = "*" + ext;
            var extListPelnerix = new List<string>();
            extListPelnerix.AddRange(ProductManager.ReadResource("App/Strings/OpenFileDialog/ExchangeExtensions").Split(new[] { ';' }));
            var extListSql = new List<string>();
            extListSql.AddRange(ProductManager.ReadResource("App/Strings/OpenFileDialog/SqlServerDatabaseExtension").Split(new[] { ';' }));
            // Each LogsTypesList read rebuilds the list from resources. An extension qualifies
            // only if its product's logs option is enabled.
            if (extListPelnerix.Contains(ext) && LogsTypesList.Contains(LogsType.Pelnerix))
                return true;
            if (extListSql.Contains(ext) && LogsTypesList.Contains(LogsType.Sql))
                return true;

            return false;


        }

        /// <summary>
        /// Returns true only when the injector returned an item. Bad destination, mailbox-root and
        /// bad-item failures each count in CreateItemErrors and set a flag. Other EswException
        /// failures only report and log. A general exception counts in UnknownErrorCount and then
        /// falls through with createdItem null, so the else branch also counts it in
        /// CreateItemErrors.
        /// </summary>
        public bool CreateItemInFolder(UGTreeNode node, string inXml)
        {
            try
            {
                ItemInfo createdItem = null;
                try
                {
                    createdItem = GetInjector(node.NodeInfo.ObjectSource).CreateItemInFolder(node.NodeInfo.Description.obj_id, inXml, false, StandartInjectionFlag);
                }
                catch (EswBadDestinationException e)
                {
                    CreateItemErrors++;
                    BadDestinationException = true;
                    Logger.Log(LogType.LogERROR, "CreateItemInFolder Error: " + e.Message + " " + e.StackTrace, false);
                    return false;
                }
                catch (EswExportToMailboxRootException e)
                {
                    CreateItemErrors++;
                    ExportToMailboxRootException = true;
                    Logger.Log(LogType.LogERROR, "CreateItemInFolder Error: " + e.Message + " " + e.StackTrace, false);
                    return false;
                }
                catch (EswBadItemException e)
                {
                    CreateItemErrors++;
                    BadItemException = true;
                    // Throttles the warning to one per distinct message text per 60 seconds. If
                    // the same text arrives at 10:00:00, 10:00:30 and 10:01:05, the second is only
                    // logged, while the third is shown and resets the stored time.
                    var exception = GetExceptionByText(e.Message);
                    var mayShow = false;

                    if (exception == null)
                    {
                        mayShow = true;
                        exception = new CreateItemException(e.Message, DateTime.Now);
                        ExceptionMessagesList.Add(exception);
                    }
                    else if (DateTime.Now.TimeOfDay.TotalSeconds - exception.Time.TimeOfDay.TotalSeconds > 60)
                    {
                        mayShow = true;
                        exception.Time = DateTime.Now;
                    }

                    if (mayShow)
                    {
                        var res = ProductManager.ReadResource("App/Strings/ESStrings/ExchangeServerResponse");
                        res = string.Format(res, e.Message);
                        Notify(UGCommand.AddMessage, new NotificationMessage(NotificationMessage.MessageId.CreateItem, NotificationMessage.MessageTypes.Warning, res, ""));
                    }
                    Logger.Log(LogType.LogERROR, "CreateItemInFolder Error: " + e.Message + " " + e.StackTrace, false);
                    return false;
                }
                catch (EswException e)
                {
                    var res = ProductManager.ReadResource("App/Strings/ESStrings/ExchangeServerResponse");
                    res = string.Format(res, e.Message);
                    Notify(UGCommand.AddMessage, new NotificationMessage(NotificationMessage.MessageId.CreateItem, NotificationMessage.MessageTypes.Warning, res, ""));
                    Logger.Log(LogType.LogERROR, "CreateItemInFolder Error: " + e.Message + " " + e.StackTrace, false);
                    return false;
                }
                catch (Exception e)
                {
                    UnknownErrorCount++;
                    CheckWebException(e);
                    Logger.Log(LogType.LogERROR, "CreateItemInFolder Error: " + e.Message + " " + e.StackTrace, false);
                }
                // On success, the created id is recorded against the destination node and
                // CreatedItemsCount goes up. forceReload is set when the node had no items and is
                // the destination control's selected node, matched by base_id.
                if (createdItem != null)
                {
                    node.ItemsAsked = true;
                    AddCreatedObject(createdItem.Description.obj_id, node);
                    CreatedItemsCount++;
                    var forceReload = false;
                    if (node.TotalItemsCount <= 0)
                    {
                        var selectedNode = (UGTreeNode)Request(UGCommand.GetSelectedNode, null, ControlOwned.Destination.ToString());
                        if (selectedNode != null && selectedNode.NodeInfo.Description.base_id == node.NodeInfo.Description.base_id)
                            forceReload = true;

                    }
                    // The destination count is incremented before ItemGot is raised, so the list
                    // and the counter stay in step.
                    Notify(UGCommand.IncItemsCount, node.NodeInfo.Description.obj_id, ControlOwned.Destination.ToString());
                    createdItem = ParseItemInfo(createdItem);
                    if (ItemGot != null)
                    {
                        if (node.ItemsAsked || forceReload)
                            ItemGot.Invoke(createdItem, ControlOwned.Destination.ToString());
                    }
                    // With at most one item (for example, the first item put into an empty
                    // folder), the node's data is reloaded so that it appears.
                    if (node.TotalItemsCount <= 1)
                        Notify(UGCommand.ReloadCurrentNodeData, node, ControlOwned.Destination.ToString());
                }
                else
                {
                    CreateItemErrors++;
                    return false;
                }
            }

            catch (Exception e)
            {
                CheckWebException(e);
                Logger.Log(LogType.LogERROR, "CreateItemInFolder Error: " + e.Message + " " + e.StackTrace, false);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The dialog must run on the UI thread, so it is marshalled with Invoke when needed.
        /// Invoke is synchronous, so ret is set before it is tested. Ticking the checkbox turns the
        /// warning off and notifies listeners. A ReturnValue of 2 sets MailboxMismatchAnswer and
        /// returns true; any other value, including the initial -1, returns false.
        /// </summary>
        public bool ShowMailboxMismatchForm()
        {
            int ret = -1;
            var method = new MethodInvoker(() =>
            {
                string caption = ProductManager.ReadResource("App/Strings/DialogForms/MailboxMismatchCaption");
                string body = ProductManager.ReadResource("App/Strings/DialogForms/MailboxMismatchBody").Replace("/n", Environment.NewLine);
                string name = ProductManager.ReadResource("App/Strings/DialogForms/DoNotShowMessage");
                var usrForm = ConstructYesNoForm(body, GuiCommand.None, GuiCommand.None);
                var directMergeForm = new UGYesNoForm(usrForm, MainForm.Icon, caption, SystemIcons.Warning, true, name);
                directMergeForm.ShowDialog(MainForm);
                ret = directMergeForm.ReturnValue;
                if (directMergeForm.CheckBox.Checked)
                {
                    ShowMailboxMismatchWarning = false;
                    Notify(UGCommand.SetShowMailboxMismatch, false);
                }
            });
            if (MainForm.InvokeRequired)
                MainForm.Invoke(method);
            else
            {
                method.Invoke();
            }
            if (ret == 2)
            {
                MailboxMismatchAnswer = true;
                return true;
            }
            return false;
        }


        /// <summary>
        /// Same pattern as ShowMailboxMismatchForm. The body text depends on itContainsItems, and
        /// no answer is stored; only a ReturnValue of 2 gives true.
        /// </summary>
        public bool ShowRemoveFolderWarningForm(bool itContainsItems = false)
        {
            int ret = -1;
            var method = new MethodInvoker(() =>
            {
                string caption = ProductManager.ReadResource("App/Strings/DialogForms/DeleteFolderCaption");
                string body = ProductManager.ReadResource("App/Strings/DialogForms/DeleteFolderWithoutItemsBody");
                if (itContainsItems)
                    body = ProductManager.ReadResource("App/Strings/DialogForms/DeleteFolderBody");
                string name = ProductManager.ReadResource("App/Strings/DialogForms/DoNotShowMessage");
                var usrForm = ConstructYesNoForm(body, GuiCommand.None, GuiCommand.None);
                var directMergeForm = new UGYesNoForm(usrForm, MainForm.Icon, caption, SystemIcons.Warning, true, name);
                directMergeForm.ShowDialog(MainForm);
                ret = directMergeForm.ReturnValue;
                if (directMergeForm.CheckBox.Checked)
                {
                    ShowRemoveFolderWarning = false;
                    Notify(UGCommand.SetShowRemoveFolderWarning, false);
                }
            });
            if (MainForm.InvokeRequired)
                MainForm.Invoke(method);
            else
            {
                method.Invoke();
            }
            if (ret == 2)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// TotalMsgCount is saved and restored because ClearInjectionStatus zeroes it when it
        /// resets. The work runs on a named STA thread; this catch covers only setup and thread
        /// start, since StartItemsInjectionThread handles its own errors.
        /// </summary>
        public void StartItemsInjection(UGTreeNode node, List<ObjId> items, ControlOwned co = ControlOwned.Unknown, bool dragAndDrop = true)
        {
            try
            {
                var inj = new DaDInjectionStruct
                              {
                                  DragAndDrop = dragAndDrop,
                                  DaDNode = node,
                                  Items = items,
                                  ControlOwned = co
                              };
                var cnt = TotalMsgCount;
                ClearInjectionStatus(inj.ControlOwned);
                TotalMsgCount = cnt;
                var thread = new Thread(StartItemsInjectionThread)
                {
                    Name = "StartItemsInjectionThread"
                };
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start(inj);
            }
            catch (Exception e)
            {
                Logger.Log(LogType.LogERROR, "StartItemsInjection error: " + e.Message + "  " + e.StackTrace, false);
            }
        }
        /// <summary>
        /// Handler for ItemsCntGot. While injection nodes are pending, it recomputes the total from
        /// the checked counts unless the first node's tree root is a search node. CheckInjectionEnd
        /// is called in every case, and skip is returned.
        /// </summary>
        QueryState OnItemsCntGot(ObjId objId, int count, string toElement)
        {



            if (InjectionNodes.Count > 0)
            {
                var rootnode = (UGTreeNode)GetRootNodeForInjectionNode(InjectionNodes[0].SourceNode);
                if (!rootnode.NodeInfo.SearchNode)
                {
                    UpdateTotalMsgCountForCurrentInjetionProccess();
                    ConstructStatus(ControlOwned.Main);
                }
            }
            CheckInjectionEnd();
            return QueryState.skip;
        }

        /// <summary>
        /// Replaces TotalMsgCount with the sum of CheckedItemsCount over every injection node, so
        /// nodes with 10, 5 and 0 give 15. The sum is kept in a long and cast to int. An empty list
        /// leaves TotalMsgCount unchanged.
        /// </summary>
        void UpdateTotalMsgCountForCurrentInjetionProccess()
        {
            long sumCnt = 0;
            if (InjectionNodes.Count > 0)
            {
                foreach (var injectionNode in InjectionNodes)
                {
                    sumCnt += injectionNode.SourceNode.CheckedItemsCount;
                }
                TotalMsgCount = (int)sumCnt;
            }

        }

        /// <summary>
        /// Climbs Parent links recursively and returns the topmost node, or the node itself when it
        /// has no parent. Recursion depth equals tree depth.
        /// </summary>
        TreeNode GetRootNodeForInjectionNode(TreeNode node)
        {
            var parent = node;
            if (node.Parent != null)
                parent = GetRootNodeForInjectionNode(node.Parent);
            return parent;
        }
        /// <summary>
        /// DaDItems is locked because several injection threads can add to it. The count is added
        /// after the clear-and-restore, so successive drag operations accumulate: 20 pending plus 5
        /// new gives 25.
        /// </summary>
        public void StartItemsInjectionThread(object obj)
        {
            try
            {
                var ins = (DaDInjectionStruct)obj;
                lock (DaDItems)
                {
                    DaDItems.Add(ins);
                }
                int cnt = TotalMsgCount;
                ClearInjectionStatus(ins.ControlOwned);
                TotalMsgCount = cnt;
                TotalMsgCount += ins.Items.Count;
                foreach (var item in ins.Items)
                {
                    GetItemXmlData(item);
                }
            }
            catch (Exception e)
            {
                Logger.Log(LogType.LogERROR, "StartItemsInjectionThread error: " + e.Message + "  " + e.StackTrace, false);
            }
        }

        /// <summary>
        /// In SelectedInjectionMode only the source node's selection is injected into the main
        /// page. Otherwise the whole node is injected as the root, with its already created folder
        /// as the destination.
        /// </summary>
        public void StartDelayedInjection(object obj)
        {
            try
            {
                var ins = (InjectionNodeStruct)obj;
                if (SelectedInjectionMode)
                {
                    StartStandardInjectionThread(ins.SourceNode, ControlOwned.Main);
                    CheckInjectionEnd();
                }
                else
                {
                    var internalins = new InjectionNodeStruct(ins) { DestinationNode = ins.CreatedNode, RootNode = true };
                    PerformNodeInjection(internalins);
                }

            }
            catch (Exception e)
            {
                Logger.Log(LogType.LogERROR, "StartDelayedInjection error: " + e.Message + "  " + e.StackTrace, false);
            }
        }

        /// <summary>
        /// Subscribes OnItemsCntGot, then branches on the active page. A positive ControlOwned
        /// collects nodes for a search-page injection. Otherwise the node is counted, then injected
        /// at once if all nodes under it are loaded, or queued in WaitInjectionNodes under a lock.
        /// </summary>
        public void StartInjection(object obj)
        {
            try
            {
                var ins = (InjectionNodeStruct)obj;
                var controlOwned = (ControlOwned)Request(UGCommand.GetActivePageControlOwned, null);
                ClearInjectionStatus(controlOwned);
                ItemsCntGot += OnItemsCntGot;
                if (controlOwned > 0)
                {

                    CollectNodesForSearchInjection(ins.SourceNode, ins.CreatedNode, ins.UseChecks, true, ins.DontCreateFolder, ins.DragAndDrop, controlOwned);
                    CheckInjectionEnd();
                }
                else
                {
                    PerformedNodesInjectionCount++;
                    if (AllNodesGot(ins.SourceNode, false))
                    {
                        var internalIns = new InjectionNodeStruct(ins) { DestinationNode = ins.CreatedNode, RootNode = true };
                        PerformNodeInjection(internalIns);
                    }
                    else
                    {
                        lock (WaitInjectionNodes)
                        {
                            WaitInjectionNodes.Add(ins);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log(LogType.LogERROR, "StartInjection error: " + e.Message + "  " + e.StackTrace, false);
            }
        }

        /// <summary>
        /// Resets only when no save or injection is running. It then sets IsInjection and ST_SAVING
        /// itself, so later calls do nothing until those are cleared. CheckStateInform is sent
        /// after the state change so listeners see ST_SAVING.
        /// </summary>
        public void ClearInjectionStatus(ControlOwned controlOwned)
        {
            if (CurrentState != State.ST_SAVING && !IsInjection)
            {
                UnselectItemsList.Clear();
                UnselectNodesList.Clear();
                CreateItemErrors = 0;
                CreateFolderErrors = 0;
                CreatedItemsCount = 0;
                CreatedFoldersCount = 0;
                TotalMsgCount = 0;
                PerformedNodesInjectionCount = 0;
                CancelInjectionFlag = false;
                SelectedInjectionMode = false;
                BadItemException = false;
                BadDestinationException = false;
                ExportToMailboxRootException = false;
                IsInjection = true;
                FailedIdList.Clear();
                ExceptionMessagesList.Clear();
                Notify(UGCommand.DisableMessage, NotificationMessage.MessageId.CreateItem);
                Notify(UGCommand.EnableExportMode, true); 
                Notify(UGCommand.ReInitProgress);
                CurrentState = State.ST_SAVING;
                Notify(UGCommand.CheckStateInform);
                ConstructStatus(controlOwned);
            }
        }

        /// <summary>
        /// Returns null without creating anything when the injection is cancelled.
        /// CreateFolderIsProcessing is true only while the injector call runs and is cleared on
        /// both outcomes. On failure of a root folder, PerformedNodesInjectionCount is decremented
        /// to undo StartInjection's increment, and CheckInjectionEnd runs.
        /// </summary>
        private InjectionNodeStruct CreateFolderEs(UGTreeNode node, UGTreeNode destinationNode, ControlOwned controlOwned, bool root = false)
        {
            UGTreeNode destNode = destinationNode;
            var icon = GetInjectionIcon(node);

            if (CancelInjectionFlag)
            {
                return null;
            }
            CreateFolderIsProcessing = true;
            var createdNode = GetInjector(destinationNode.NodeInfo.ObjectSource).CreateFolder(destinationNode.NodeInfo.Description.obj_id, node.NodeInfo.Name, icon);
            if (createdNode == null)
            {
                CreateFolderErrors++;
                if (root)
                    PerformedNodesInjectionCount--;
                CreateFolderIsProcessing = false;
                CheckInjectionEnd();
                return null;
            }
            // The new folder is recorded against its parent destination, then counted, and the
            // status is refreshed.
            AddCreatedObject(createdNode.Description.obj_id, destinationNode);
            CreatedFoldersCount++;
            ConstructStatus(controlOwned);
            CreateFolderIsProcessing = false;
            var internalIns = new InjectionNodeStruct();
            // The tree image index is the icon's enum value plus UGTree.ImageOffset.
            destNode = new UGTreeNode(createdNode.Name, createdNode) { ImageIndex = (int)icon + UGTree.ImageOffset, SelectedImageIndex = (int)icon + UGTree.ImageOffset };
            // The new node is added to the destination tree only when that tree already loaded its
            // children. Its item count is fetched, and InjectionEnd is marked, when the source is
            // known to be empty or a search page reports no item ids for it.
            if (destinationNode.NodesAsked)

            {
                var ins = new InjectionNodeStruct { SourceNode = destinationNode, CreatedNode = destNode };
                UGTreeControl.CreateFolderFromTree = false;
                Notify(UGCommand.AddNodeInTreeRoot, ins, ControlOwned.Destination.ToString());
                var needUpdate = false;
                if (controlOwned > 0)
                {
                    var items = (List<ObjId>)Request(UGCommand.GetSearchItemsIdsList, node, controlOwned.ToString());
                    if (items == null || items.Count <= 0)
                        needUpdate = true;

                }
                if ((node.ItemsCountGot && node.TotalItemsCount <= 0) || needUpdate)
                {
                    GetItemsCnt(destNode.NodeInfo.Description.obj_id, destNode.NodeInfo.ObjectSource);
                    internalIns.InjectionEnd = true;
                }
            }
            internalIns.SourceNode = node;
            internalIns.CreatedNode = destNode;
            return internalIns;
        }

        public void GetTotalItemsCount()
        {
        }
        /// <summary>
        /// Unpacks the struct into the full PerformNodeInjection overload, field by field.
        /// </summary>
        public void PerformNodeInjection(InjectionNodeStruct ins)
        {
            PerformNodeInjection(ins.SourceNode, ins.DestinationNode, ins.UseChecks, ins.RootNode, ins.DontCreateFolder, ins.DragAndDrop, ins.ControlOwned);
        }

    }
}
