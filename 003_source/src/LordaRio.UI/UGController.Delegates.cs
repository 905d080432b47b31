/*
 * Refreshes a mailbox node's children, checks whether a mailbox matches the destination before
 * injection, tracks created objects per mailbox, finishes cancellations, and relays back-end
 * callbacks to the controller's events. The callback handlers usually return early when
 * StopActions or ParseCanceled is set. They clean up names or item data, then raise the matching
 * event with a ControlOwned name. Most of them return QueryState.InterruptionRequested whatever
 * happened, but OnReadedNodes, OnGotItems, OnGotItem and OnGotItemConnection can pass back their
 * event's result. Tree changes are marshalled to MainForm's thread, and the refresh path uses two
 * shared flags so that only one refresh runs at a time.
 */
using System;
using System.Net.Sockets;
using System.Diagnostics;
using System.Threading;
using LordaRio.ServiceClasses;
using System.Collections.Generic;
using System.Windows.Forms;
using LordaRio.UI.Common;
using LordaRio.UI.Controls;
using LordaRio.Resources;
using AsyncClient;
using AsyncClient.DataTypes.Enums;
using AsyncClient.DataTypes.Full;

namespace LordaRio.UI
{
    public partial class UGController
    {
        #region Refresh mailbox

        /// <summary>
        /// Takes an object so it can run as a thread start routine, and casts it to UGTreeNode. The
        /// steps are: wait for any running refresh to end, clear the node's children on the UI
        /// thread, fetch the sublayer from the node's injector, clean up the child names, then
        /// raise NodesGot for the Destination control.
        /// </summary>
        private void RefreshMailbox(object obj)
        {
            try
            {
                UGTreeNode node = (UGTreeNode)obj;
                if (_refreshMailboxThreadRunning)
                {
                    // Resetting the flag first means the loop only exits when the running refresh
                    // sets it back to true at its end. That happens on both its success and its
                    // catch path; if it never happens, this thread spins forever in 150 ms sleeps.
                    _refreshMailboxThreadIsAborted = false;
                    while (!_refreshMailboxThreadIsAborted)
                    {
                        System.Threading.Thread.Sleep(150);
                    }
                }
                _refreshMailboxThreadRunning = true;
                // Clearing runs as a delegate because it changes WinForms tree nodes, which must
                // happen on the thread that owns MainForm.
                MethodInvoker deleteNodes = delegate
                {
                    while (node.Nodes.Count > 0)
                    {
                        // The cache is told before the child is detached, so it still gets the
                        // node while that node is part of the tree.
                        Notify(UGCommand.RemoveNodeFromNodeCache, node.Nodes[0], ControlOwned.Destination.ToString());
                        node.Nodes[0].Remove();                        
                    }                                                            
                    // A null collection skips the second pass, leaving only the refreshed node
                    // itself cleared.
                    TreeNodeCollection allBaseNodes = (TreeNodeCollection)Request(UGCommand.GetNodes, true, ControlOwned.Destination.ToString());
                    if (allBaseNodes != null)
                        for (int i = 0; i < allBaseNodes.Count; i++)
                        {
                            UGTreeNode baseNode = (UGTreeNode)allBaseNodes[i];
                            for (int j = 0; j < baseNode.Nodes.Count; j++)
                            {
                                UGTreeNode thisNode = (UGTreeNode)baseNode.Nodes[j];
                                // Only the direct children of each base node are compared with
                                // this mailbox's base_id; any that match also lose their children.
                                if (thisNode.EqualsId(node.NodeInfo.Description.base_id))
                                {
                                    while (thisNode.Nodes.Count > 0)
                                        thisNode.Nodes[0].Remove();
                                }
                            }
                        }                                            
                };
                if (MainForm.InvokeRequired)
                    MainForm.Invoke(deleteNodes);
                else
                    deleteNodes.Invoke();
                // The fetch runs on the calling thread after the UI clear has finished, because
                // Invoke blocks until the delegate returns.
                List<NodeInfo> children = GetInjector(node.NodeInfo.ObjectSource).GetSubLayer(node.NodeInfo.Description.obj_id);                
                if (children != null)
                    foreach (NodeInfo i in children)
                    {
                        i.Name = ServiceClasses.Utils.ParseString(i.Name, false, false);
                    }
                // An empty or null result raises nothing, so the node simply stays empty.
                if (children != null && children.Count > 0 && NodesGot != null)
                    NodesGot.Invoke(children, ControlOwned.Destination.ToString());
                _refreshMailboxThreadIsAborted = true;
                _refreshMailboxThreadRunning = false;
            }
            catch (Exception ex)
            {
                // Both flags are also reset here, so a refresh waiting in the spin loop is
                // released after a failure too.
                CheckWebException(ex);
                _refreshMailboxThreadIsAborted = true;
                _refreshMailboxThreadRunning = false;
                Logger.Log(LogType.LogError, "RefreshMailbox error: " + ex.Message + "  " + ex.StackTrace);
            }
        }

        #endregion

        #region GUID and node constants for mismatch warning
        
        /// <summary>
        /// Clears CancelInjectionFlag under the WaitGuidMailboxesList lock. A node whose
        /// description Id is 1 gets its XML data requested directly. Any other node is queued and
        /// resolved against the already held _rootGuids.
        /// </summary>
        public void RequestGuidsByRoot(UGTreeNode node)
        {
            lock(WaitGuidMailboxesList)
            {
                CancelInjectionFlag = false;
                if (node.NodeInfo.Description.Id == 1)
                    GetItemXmlData(node.NodeInfo.Description.obj_id);
                else
                {
                    WaitGuidMailboxesList.Add(node);
                    ParseMailboxesGuids(_rootGuids);
                }
            }
        }

        /// <summary>
        /// Queues the node and requests its item XML under the same lock, so concurrent requests
        /// cannot interleave their list updates.
        /// </summary>
        public void RequestMailboxGuid(UGTreeNode node)
        {
            lock (WaitGuidMailboxesList)
            {
                CancelInjectionFlag = false;
                WaitGuidMailboxesList.Add(node);
                GetItemXmlData(node.NodeInfo.Description.obj_id);
            }
        }
        
        /// <summary>
        /// Returns true when the warning is off, when that DLL is not inited, or during a save
        /// injection whose mismatch question was already answered. A parentless node with several
        /// children goes straight to the mismatch form. With exactly one child, that child is
        /// checked. Otherwise the mailbox is found by walking up the tree. Any exception is logged
        /// and counts as false.
        /// </summary>
        public bool CheckOriginalMailboxFromNode(UGTreeNode node, ObjId destination)
        {
            try
            {
                if (!ShowMailboxMismatchWarning || !IsEdbDllInited)
                    return true;
                if (CurrentState == State.ST_SAVING && IsInjection && MailboxMismatchAnswer)
                    return true;
                if (node.Parent == null)
                {
                    if (node.Nodes.Count > 1)
                        return ShowMailboxMismatchForm();
                    if (node.Nodes.Count == 1)
                    {
                        UGTreeNode mailbox = (UGTreeNode)node.Nodes[0];
                        return CheckOriginalMailbox(mailbox, destination);
                    }
                }
                UGTreeNode mailbox1 = GetMailboxFromNode(node);
                return CheckOriginalMailbox(mailbox1, destination);
            }
            catch (Exception ex)
            {
                Log(LogType.LogError, "CheckOriginalMailboxFromNode Error: " + ex.Message + " " + ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// A mailbox without GuidXml cannot be compared, so its GUID is requested and false is
        /// returned for now. A match reported by EsInjector.IsOriginal returns true. Any other
        /// result is decided by the mismatch form.
        /// </summary>
        public bool CheckOriginalMailbox(UGTreeNode mailbox, ObjId destination)
        {
            if (!IsEdbDllInited || !ShowMailboxMismatchWarning)
                return true;

            if (String.IsNullOrEmpty(mailbox.GuidXml))
            {
                Log(LogType.LogError, "CheckOriginalMailbox Error: null GuidXml - " + mailbox.NodeInfo.Name);
                RequestMailboxGuid(mailbox);
                return false;
            }
            if (EsInjector.IsOriginal(destination, mailbox.GuidXml))
                return true;

            return ShowMailboxMismatchForm();
        }

        /// <summary>
        /// Walks up Parent links until it reaches a node that UGTree reports as a mailbox or root.
        /// Returns null for a null node, or when the top is reached without a match.
        /// </summary>
        public UGTreeNode GetMailboxFromNode(UGTreeNode node)
        {
            if (node != null)
            {
                if (UGTree.NodeIsMailbox(node) || UGTree.NodeIsRoot(node))
                    return node;
                if (node.Parent != null)
                    return GetMailboxFromNode((UGTreeNode)node.Parent);
            }
            return null;
        }

        #endregion

        #region Control bars
        
        /// <summary>
        /// Groups created object ids by mailbox id in CreatedObjectsIdsList, creating the list on
        /// first use. Adding the same id twice stores it twice. When no mailbox id is found,
        /// nothing is recorded, and exceptions are only logged.
        /// </summary>
        public void AddCreatedObject(ObjId id, UGTreeNode parentNode)
        {
            try
            {
                ObjId mailboxId = GetMailboxIdFromNodeId(parentNode);
                if (mailboxId != null)
                {                    
                    if (!CreatedObjectsIdsList.ContainsKey(mailboxId))
                        CreatedObjectsIdsList.Add(mailboxId, new List<ObjId> { id });
                    else
                    {
                        List<ObjId> idList = CreatedObjectsIdsList[mailboxId];
                        idList.Add(id);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(LogType.LogError, "AddCreatedObject error: " + ex.Message + "  " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Asks the Destination control to map the node's obj_id to its mailbox id, and logs when
        /// nothing is found. A null result is still returned to the caller.
        /// </summary>
        public ObjId GetMailboxIdFromNodeId(UGTreeNode node)
        {
            ObjId mailboxId = (ObjId)Request(UGCommand.GetMailboxIdFromNodeId, node.NodeInfo.Description.obj_id, ControlOwned.Destination.ToString());
            if (mailboxId == null)
                Log(LogType.LogError, "Cannot find mailbox id: " + node.NodeInfo.Name);
            return mailboxId;
        }
        /// <summary>
        /// Recursive function to get id of mailbox. UGTreeNode node must be exists.
        /// </summary>
        public ObjId GetMailboxIdFromNode(UGTreeNode node)
        {
            // Stops at the top node even if it is not a mailbox, so a parentless node returns its
            // own obj_id.
            if (node.Parent == null || UGTree.NodeIsMailbox(node))
                return node.NodeInfo.Description.obj_id;
            return GetMailboxIdFromNode((UGTreeNode)node.Parent);
        }
        
        /// <summary>
        /// Starts the warning on a separate STA thread named ShowWarning, created from MainForm's
        /// thread. The caller does not wait for the dialog to close, and failures are only logged.
        /// </summary>
        private void ShowMessageBox(string text)
        {
            try
            {
                MethodInvoker showWarning = delegate
                {
                    Thread showWarning_thread = new Thread(Utils.ShowWarning)
                        {
                            Name = "ShowWarning"                          
                        };
                    showWarning_thread.SetApartmentState(ApartmentState.STA);
                    showWarning_thread.Start(new MessageBoxStruct(MainForm, text));                                  
                };
                if (MainForm.InvokeRequired)
                    MainForm.Invoke(showWarning);
                else
                    showWarning.Invoke();
            }
            catch (Exception ex)
            {
                Logger.Log(LogType.LogError, "ShowWarning error: " + ex.Message + "  " + ex.StackTrace);
            }
        }

        #endregion        

        #region Saving        

        /// <summary>
        /// Runs only when unselecting exported items is enabled and the injection was not
        /// cancelled. It notifies the injection's owning control once for each node in
        /// UnselectNodesList and each id in UnselectItemsList.
        /// </summary>
        private void UnselectExportedItems()
        {
            try
            {
                if (UnselectSuccessfullyExportedItems && !CancelInjectionFlag)
                {
                    foreach (UGTreeNode node in UnselectNodesList)
                        Notify(UGCommand.UnselectExportedNode, node, InjectionControlOwned.ToString());
                    foreach (ObjId id in UnselectItemsList)
                        Notify(UGCommand.UnselectExportedItem, id, InjectionControlOwned.ToString());                    
                }   
            }
            catch (Exception ex)
            {
                Logger.Log(LogType.LogError, "UnselectExportedItems error: " + ex.Message + "  " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Linear search by exact, case-sensitive message text. Returns the first match, or null
        /// when no entry matches.
        /// </summary>
        private CreateItemException GetExceptionByText(string msg)
        {
            foreach (CreateItemException ex in ExceptionMessagesList)
                if (ex.Message == msg)
                    return ex;
            return null;
        }

        #endregion
        
        #region Delegates

        public event MethodInvoker Initted;
        /// <summary>
        /// Raises Initted only if something is subscribed.
        /// </summary>
        public void OnInitFinished()
        {
            if (Initted != null)
                Initted.Invoke();
        }

        /// <summary>
        /// Each handler returns a QueryState, and controlOwned carries a ControlOwned value
        /// rendered with ToString, as the callers below pass it.
        /// </summary>
        public delegate QueryState OnPreviewGot(ObjId obj, DataInfo data, bool fromRootFolder, string controlOwned);
        public event OnPreviewGot DataPreviewGot;

        public delegate QueryState OnHighlightedWordsGot(FindQuery query, HighlightedWords hWords, string controlOwned);
        public event OnHighlightedWordsGot HighlightedWordsGot;

        public delegate QueryState OnFilteredWordsGot(FindQuery query, HighlightedWords hWords, string controlOwned);
        public event OnFilteredWordsGot FilteredWordsGot;

        public delegate QueryState OnNotifyGot(Notify notify);
        public event OnNotifyGot NotifyGot;

        public delegate QueryState OnSearchStartDelegate(AsyncClient.SearchSystem.Searcher searcher);
        public event OnSearchStartDelegate StartedSearch;

        public delegate QueryState OnRealtimeIndexEndedDelegate(IndexTask task);
        public event OnRealtimeIndexEndedDelegate RealtimeIndexEnded;

        public delegate QueryState OnGotParamsDelegate(ParamList paramList);
        public event OnGotParamsDelegate GotParams;

        public delegate QueryState OnGotInjectionDataDelegate(InjectionData injectionInfo);
        public event OnGotInjectionDataDelegate GotInjectionData;

        public delegate QueryState OnGotCreationScriptDelegate(ObjId id, string script);
        public event OnGotCreationScriptDelegate GotCreationScript;

        /// <summary>
        /// Clears StopActions and StopSaving unless the app is closing. It then pauses the calling
        /// thread for 500 ms, handles the parse and recover branches independently, marks
        /// DatabaseOpened, and finally raises CancelFinished with the same two flags.
        /// </summary>
        public void OnCancelFinished(bool stopParse, bool stopRecover)
        {            
            if (!_isClosing)
            {
                StopActions = false;
                StopSaving = false;
            }
            Thread.Sleep(500);
            if (stopParse)
            {
                // The parse branch removes the processing indicator, sets ParseCanceled, and sends
                // a ParseCanceled notify through OnGotNotify before resetting the status bar.
                Notify(UGCommand.DeleteProcessing, null, ControlOwned.Main.ToString());
                ParseCanceled = true;
                Notify notify = new Notify {Code = NotifyCode.ParseCanceled};
                OnGotNotify(notify);
                // The parse-priority status is cleared with empty text first. Then the
                // normal-priority text is set to the ready text.
                SetStatus(StatusMessagePriority.MP_PARSE, "", -1, -1, false, ControlOwned.Main);
                string normalStatusBarText = UGStatusBar.ReadyText;
                SetStatus(StatusMessagePriority.MP_NORMAL, normalStatusBarText, -1, -1, false, ControlOwned.Main);
                if (!_isClosing)
                {
                    // If either DLL is inited, the ParseCanceled text is shown; if neither is,
                    // ParseFileCancelled is shown.
                    string message = IsEdbDllInited || IsSqlDllInited ? Messages.ParseCanceled : Messages.ParseFileCancelled;
                    NotificationMessage msg = new NotificationMessage(NotificationMessage.MessageId.MessageBox, NotificationMessage.MessageTypes.Information, message, "", true);
                    Notify(UGCommand.AddMessage, msg, "");
                }
            }            
            if (stopRecover)
            {
                SetStatus(StatusMessagePriority.MP_RECOVER, "", -1, -1, false, ControlOwned.Main); 
                // If a parse is still in progress, the processing node is re-added instead of
                // restoring the ready text.
                if (CurrentState != State.ST_PARSING)
                    SetStatus(StatusMessagePriority.MP_NORMAL, UGStatusBar.ReadyText, -1, -1, false, ControlOwned.Main);
                else
                    Notify(UGCommand.AddProcessingNode, null, "");
                if (!_isClosing)
                {
                    string message = Messages.SavingCanceled;
                    NotificationMessage msg = new NotificationMessage(NotificationMessage.MessageId.MessageBox, NotificationMessage.MessageTypes.Information, message, "", true);
                    Notify(UGCommand.AddMessage, msg, "");
                } 
            }
            DatabaseOpened = true;
            if (CancelFinished != null)
                CancelFinished.Invoke(stopParse, stopRecover);
        }
        #endregion

        #region Delegates receipt

        /// <summary>
        /// Returns early when stopping, when cancelled, or when NodeGot has no subscriber. An Id of
        /// ulong.MaxValue flags the node as NoFolderNode. Such a node is checked against the
        /// wait-injection list only after NodeGot has run.
        /// </summary>
        public QueryState OnGotNode(NodeInfo node)
        {            
            if (StopActions || ParseCanceled || NodeGot == null)
                return QueryState.InterruptionRequested;
            node.Name = ServiceClasses.Utils.ParseString(node.Name, false, false);

            bool noFolderNode = false;
            if (node.Description.Id == ulong.MaxValue)
            {
                noFolderNode = true;
                node.NoFolderNode = true;
            }            
            
            NodeGot.Invoke(node, ControlOwned.Main.ToString());

            if (noFolderNode)
                CheckNodeInWaitInjectionList(node.Description.obj_id);

            return QueryState.InterruptionRequested;
        }

        /// <summary>
        /// Names are cleaned up before any check. Only a one-element list whose Id is
        /// ulong.MaxValue is flagged as NoFolderNode. If SqlController claims the list as a search
        /// node, the list is not forwarded to NodesGot.
        /// </summary>
        public QueryState OnGotNodes(List<NodeInfo> nodes)
        {            
            if (StopActions || ParseCanceled)
                return QueryState.InterruptionRequested;
            
            foreach (NodeInfo i in nodes)
                i.Name = ServiceClasses.Utils.ParseString(i.Name, false, false);

            bool noFolder = false;
            if (nodes.Count == 1 && nodes[0].Description.Id == ulong.MaxValue)
            {
                noFolder = true;
                nodes[0].NoFolderNode = true;
            }

            if (SqlController != null && SqlController.CheckSearchNode(nodes))
                return QueryState.InterruptionRequested;

            if (NodesGot != null)
                NodesGot.Invoke(nodes, ControlOwned.Main.ToString());

            if (noFolder)
                CheckNodeInWaitInjectionList(nodes[0].Description.obj_id);

            return QueryState.InterruptionRequested;
        }

        /// <summary>
        /// Checks only StopActions, so a tree root still reaches TreeRootGot after a parse cancel.
        /// </summary>
        public QueryState OnGotTreeRoot(NodeInfo root, string fname)
        {
            if (StopActions)
                return QueryState.InterruptionRequested;
            if (TreeRootGot != null)
                TreeRootGot.Invoke(root, ControlOwned.Main.ToString());
            return QueryState.InterruptionRequested;
        }

        /// <summary>
        /// Checks only ParseCanceled, unlike the other handlers here.
        /// </summary>
        public QueryState OnGotRootLayer()
        {
            if (ParseCanceled)
                return QueryState.InterruptionRequested;
            if (RootLayerGetted != null)
                RootLayerGetted.Invoke();
            return QueryState.InterruptionRequested;
        }

        public QueryState OnGotSubLayer(ObjId obj)
        {
            if (StopActions || ParseCanceled)
                return QueryState.InterruptionRequested;
            if (SubLayerGot != null)
                SubLayerGot.Invoke(obj);
            return QueryState.InterruptionRequested;
        }

        /// <summary>
        /// The wait-injection list is checked after SubCntGot has run, whether or not anyone
        /// subscribed.
        /// </summary>
        public QueryState OnGotSubCnt(ObjId obj, int count)
        {
            if (StopActions || ParseCanceled)
                return QueryState.InterruptionRequested;
            if (SubCntGot != null)
                SubCntGot.Invoke(obj, count, ControlOwned.Main.ToString());

            CheckNodeInWaitInjectionList(obj);

            return QueryState.InterruptionRequested;
        }

        /// <summary>
        /// Passes back whatever NodesReaded returns, so a subscriber can choose the QueryState.
        /// </summary>
        public QueryState OnReadedNodes(ObjId obj)
        {
            if (StopActions)
                return QueryState.InterruptionRequested;
            if (NodesReaded != null)
                return NodesReaded.Invoke(obj);
            return QueryState.InterruptionRequested;
        }

        public QueryState OnGotItems(ObjId obj)
        {
            if (StopActions || ParseCanceled)
                return QueryState.InterruptionRequested;
            if (ItemsGot != null)
                return ItemsGot.Invoke(obj);
            return QueryState.InterruptionRequested;
        }

        /// <summary>
        /// The owning control is looked up from the parent of the item's obj_id. The event's
        /// QueryState is returned.
        /// </summary>
        public QueryState OnGotItem(ItemInfo item)
        {
            if (StopActions || ParseCanceled)
                return QueryState.InterruptionRequested;
            item = ParseItemInfo(item);
            if (ItemGot != null)
                return ItemGot.Invoke(item, GetControlOwned(item.Description.obj_id.Parent).ToString());
            return QueryState.InterruptionRequested;
        }

        /// <summary>
        /// Has no stop or cancel check and always routes the item to the Destination control. A
        /// null item or an exception ends with InterruptionRequested, and the exception is logged.
        /// </summary>
        public QueryState OnGotItemConnection(ItemInfo item)
        {
            try
            {
                if (item == null)
                    return QueryState.InterruptionRequested;
                item = ParseItemInfo(item);
                if (ItemGot != null)
                    return ItemGot.Invoke(item, ControlOwned.Destination.ToString());
            }
            catch (Exception ex)
            {
                Logger.Log(LogType.LogError, "OnGotItemConnection Error: " + ex.Message + " " + ex.StackTrace);
            }
            return QueryState.InterruptionRequested;
        }

        public QueryState OnGotSearchItem(ItemInfo item)
        {
            if (StopActions || ParseCanceled)
                return QueryState.InterruptionRequested;
            item = ParseItemInfo(item);
            if (SearchItemGot != null)
                SearchItemGot.Invoke(item, ControlOwned.Main.ToString());
            return QueryState.InterruptionRequested;
        }

        /// <summary>
        /// This specific count value is turned into 0 before the stop check, so ItemsCntGot and the
        /// wait-list check never see it.
        /// </summary>
        public QueryState OnGotItemsCnt(ObjId obj, int count)
        {
            if (count == -1163005939)
                count = 0;

            if (StopActions)
                return QueryState.InterruptionRequested;

            if (ItemsCntGot != null)
                ItemsCntGot.Invoke(obj, count, ControlOwned.Main.ToString());

            CheckNodeInWaitInjectionList(obj);

            return QueryState.InterruptionRequested;
        }

        /// <summary>
        /// Has no stop check. ParseDataInfo gets true only when CommonUtils.CheckServerCoreOs
        /// returns false. Subscribers are told the data came from a root folder.
        /// </summary>
        public QueryState OnGotDataNode(ObjId obj, DataInfo data)
        {
            data = ParseDataInfo(data, !CommonUtils.CheckServerCoreOs());
            if (DataPreviewGot != null)
                DataPreviewGot.Invoke(obj, data, true, GetControlOwned(obj).ToString());

            return QueryState.InterruptionRequested;
        }

        /// <summary>
        /// If CheckForCopyToClipboard returns true, the data is used by the clipboard and no
        /// preview is raised.
        /// </summary>
        public QueryState OnGotDataItem(ObjId obj, DataInfo data)
        {
            if (StopActions)
                return QueryState.InterruptionRequested;

            data = ParseDataInfo(data, false);
            if (CheckForCopyToClipboard(obj, data))
                return QueryState.InterruptionRequested;
            if (DataPreviewGot != null)
                DataPreviewGot.Invoke(obj, data, false, GetControlOwned(obj).ToString());
            return QueryState.InterruptionRequested;
        }

        /// <summary>
        /// The owning control comes from the first FindIn entry, so an empty FindIn array would
        /// throw here.
        /// </summary>
        public QueryState OnGotHighlightedWords(FindQuery query, HighlightedWords data)
        {
            if (StopActions)
                return QueryState.InterruptionRequested;

            if (HighlightedWordsGot != null)
                HighlightedWordsGot.Invoke(query, data, GetControlOwned(query.FindIn[0]).ToString());

            return QueryState.InterruptionRequested;
        }
        /// <summary>
        /// Has no stop check. The caller's controlOwned string is forwarded unchanged.
        /// </summary>
        public QueryState OnGotFilteredWords(FindQuery query, HighlightedWords data, string controlOwned)
        {
            if (FilteredWordsGot != null)
                FilteredWordsGot.Invoke(query, data, controlOwned);
            
            return QueryState.InterruptionRequested;
        }
        /// <summary>
        /// Ignores whatever ReadedItems returns and always reports InterruptionRequested.
        /// </summary>
        public QueryState OnReadedItems(ObjId obj)
        {
            if (StopActions)
                return QueryState.InterruptionRequested;
            if (ReadedItems != null)
                ReadedItems.Invoke(obj);
            return QueryState.InterruptionRequested;
        }

        #endregion
    }
}
