/*
 * Exports source tree nodes into a destination tree. PerformNodeInjection walks the source subtree
 * recursively. For each folder it creates a destination folder through CreateFolderEs, records an
 * InjectionNodeStruct in InjectionNodes and requests item XML. AllNodesGot checks whether a
 * subtree is fully loaded and requests missing sublayers. CheckNodeInWaitInjectionList restarts
 * parked injections on a new STA thread once their subtree is complete. CheckInjectionEnd watches
 * the shared counters and lists, and once nothing is pending it starts EndInjection. EndInjection
 * posts the result messages and then resets every counter, flag and list for the next run.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using LordaRio.ServiceClasses;
using LordaRio.UI.Controls;
using System.Threading;
using System.Diagnostics;
using System.Resources;
using LordaRio;
using AsyncClient.DataTypes.Full;
using LordaRio.UI.Common;
using AsyncClient.DataTypes.Enums;
using LordaRio.Resources;
using LordaRio.UI.UserControls;
using System.Xml;
using UGTreeControl = LordaRio.UI.UserControls.UGTreeControl;


namespace LordaRio.UI
{
    public partial class UGController
    {
        /// <summary>
        /// Values compared with UGTreeNode.StateImageIndex. When useChecks is set, a node whose
        /// state is IndeterminateStateImage is not recursed into by PerformNodeInjection, and
        /// AllNodesGot treats it as complete.
        /// </summary>
        private const int IndeterminateStateImage = 0;
        private const int UncheckedStateImage = 1;
        private const int CheckedStateImage = 2;

        /// <summary>
        /// Recursive. Only the call with root set decrements PerformedNodesInjectionCount, and it
        /// does so once per root on each normal or error path that gets past the first early
        /// return. dontCreateFolder is honoured only for the node it is passed with, because
        /// recursive calls always pass false.
        /// </summary>
        public void PerformNodeInjection(UGTreeNode node, UGTreeNode destinationNode, bool useChecks, bool root = false, bool dontCreateFolder = false, bool dragAndDrop = false, ControlOwned co = ControlOwned.Unknown)
        {
            try
            {
                // Runs before the cancel check, so the total message count is refreshed even when
                // this node ends up skipped.
                UpdateTotalMsgCountForCurrentInjetionProccess();
                // A cancelled run or a NoFolderNode placeholder returns here, before any folder
                // creation, recursion or counter change.
                if (CancelInjectionFlag || node.NodeInfo.NoFolderNode)
                    return;
                // With dontCreateFolder, children are injected straight into destinationNode
                // instead of into a newly created folder.
                UGTreeNode parentNode = destinationNode;
                if (!dontCreateFolder)
                {
                    InjectionNodeStruct injectionNode = CreateFolderEs(node, destinationNode, co, root);
                    // A null result from CreateFolderEs drops this node and its whole subtree
                    // without recursing.
                    if (injectionNode == null)
                        return;
                    injectionNode.DragAndDrop = dragAndDrop;
                    parentNode = injectionNode.CreatedNode;
                    if (root)
                    {
                        injectionNode.DestinationNode = destinationNode;
                        injectionNode.RootNode = true;
                    }
                    // A node with no items and no subnodes is queued for unselecting. So is a
                    // mailbox whose only child is a NoFolderNode placeholder.
                    if (!dragAndDrop && UnselectSuccessfullyExportedItems)
                    {
                        if (((node.TotalItemsCount <= 0) && (node.TotalNodesCount <= 0)) || (UGTree.NodeIsMailbox(node) && (node.Nodes.Count == 1) && ((UGTreeNode)node.Nodes[0]).NodeInfo.NoFolderNode))              
                            UnselectNodesList.Add(node);                        
                    }
                    // Checked branch: only the explicitly checked items are exported. For example,
                    // three checked items give TotalInjectItemsCount 3 and three GetItemXmlData
                    // calls, one per item.
                    if (useChecks && (node.StateImageIndex == CheckedStateImage) && !UGTree.AllNotRequestedItemsCheckInUnknownNodeState(node))
                    {
                        List<ObjId> checkedItemsList = UGTreeControl.GetCheckedItemsList(node, co, this);
                        if (checkedItemsList.Count > 0)
                        {
                            injectionNode.TotalInjectItemsCount = checkedItemsList.Count;
                            if (!CancelInjectionFlag)
                                InjectionNodes.Add(injectionNode);
                            foreach (ObjId item in checkedItemsList)
                                GetItemXmlData(item);
                        }
                        else
                        {
                            // When no checked item is found, the entry is added already marked
                            // finished, so CheckInjectionEnd does not wait on it.
                            injectionNode.InjectionEnd = true;
                            if (!CancelInjectionFlag)
                                InjectionNodes.Add(injectionNode);
                        }
                    }
                    else if (!useChecks && (node.ItemsCountGot || (node.Parent == null)) || useChecks && ((node.StateImageIndex == UncheckedStateImage) || UGTree.AllNotRequestedItemsCheckInUnknownNodeState(node)))
                    {
                        // Whole-folder branch: the item total comes from the node's count, and one
                        // GetItemXmlData call is made for the folder id itself. For example,
                        // TotalItemsCount 120 gives TotalInjectItemsCount 120.
                        if (node.TotalItemsCount > 0)
                        {
                            injectionNode.TotalInjectItemsCount = (int)node.TotalItemsCount;
                            if (!CancelInjectionFlag)
                                InjectionNodes.Add(injectionNode);
                            GetItemXmlData(node.NodeInfo.Description.obj_id);
                        }
                        else
                        {
                            // An empty folder is recorded as already finished.
                            injectionNode.InjectionEnd = true;
                            if (!CancelInjectionFlag)
                                InjectionNodes.Add(injectionNode);
                        }
                    }
                }
                else
                {
                    // No folder is created here, so the destination itself acts as CreatedNode.
                    // InjectionEnd starts false.
                    InjectionNodeStruct injectionNode = new InjectionNodeStruct { RootNode = root, SourceNode = node, CreatedNode = destinationNode, DestinationNode = destinationNode, DontCreateFolder = true, InjectionEnd = false, DragAndDrop = dragAndDrop };
                    if (!CancelInjectionFlag)
                        InjectionNodes.Add(injectionNode);
                }
                // Recurses only when the children are known to be loaded. That means they were
                // asked for, the node is top-level, or its subnode count is known to be zero.
                if (node.NodesAsked || (node.Parent == null) || (node.SubnodesCountGot && (node.TotalNodesCount <= 0)))
                {
                    foreach (UGTreeNode subnode in node.Nodes)
                        if (!useChecks || (subnode.StateImageIndex != IndeterminateStateImage))
                            PerformNodeInjection(subnode, parentNode, useChecks, false, false, dragAndDrop, co);
                    if (root)
                    {
                        // The decrement comes after the whole subtree has been queued. This lets
                        // CheckInjectionEnd see a zero count only after every descendant has been
                        // recorded.
                        PerformedNodesInjectionCount--;
                        CheckInjectionEnd();
                    }
                }
                else if (!useChecks || (node.StateImageIndex == UncheckedStateImage) || (node.StateBeforeUnknown == 1) )
                {
                    // The subtree was not loaded, so it is logged and not recursed. For a root the
                    // counter is still decremented, but CheckInjectionEnd is not called on this
                    // path.
                    Logger.Log(LogType.Error, "Inject not full node: " + node.NodeInfo.Name + "  " + node.NodesAsked + "  " + node.SubnodesCountGot + "  " + node.TotalNodesCount);
                    if (root)
                        PerformedNodesInjectionCount--;
                }
            }
            catch (Exception e)
            {
                // Errors from folder creation or recursion are counted in CreateFolderErrors. A
                // root call then refreshes the status panel and re-checks for completion, so the
                // run can still finish.
                CheckWebException(e);
                CreateFolderErrors++;
                if (root)
                    PerformedNodesInjectionCount--;
                if (root)
                {
                    ConstructStatus(co);
                    CheckInjectionEnd();
                }
                Logger.Log(LogType.Error, "PerformNodeInjection error: " + e.Message + "  " + e.StackTrace);
            }
        }
        /// <summary>
        /// Returns true only when this node and, recursively, its children have their subnode and
        /// item counts and subnode lists loaded. As a side effect it requests a missing sublayer.
        /// </summary>
        public bool AllNodesGot(UGTreeNode node, bool useChecks = false)
        {
            bool allNodesGot = true;
            // Captured before the sublayer request below sets NodesAsked. A node first asked in
            // this call therefore does not have its still-empty children inspected.
            bool sourceNodesAsked = node.NodesAsked;
            // With useChecks, any state other than checked or unchecked counts as complete.
            if (useChecks && (node.StateImageIndex != UncheckedStateImage) && (node.StateImageIndex != CheckedStateImage))
                return true;

            // Incomplete when fewer children are present than counted, when children exist without
            // an ask, or when either count is still unknown.
            if ((node.Nodes.Count < node.TotalNodesCount) || (!node.NodesAsked && (node.Nodes.Count >= 1)) || !node.SubnodesCountGot || !node.ItemsCountGot)
            {
                // Requests the sublayer only once. It needs a known positive subnode count, and
                // setting NodesAsked stops repeat calls from asking again.
                if (!node.NodesAsked && node.SubnodesCountGot && (node.TotalNodesCount > 0))
                {
                    var subNodesList = (List<BaseId>)Request(UGCommand.GetRequestSubLayersList, null, ControlOwned.Main.ToString());
                    // The node's id is copied field by field into a BaseId. It is added to the
                    // list returned by GetRequestSubLayersList unless Contains already finds it.
                    var extMailboxId = new BaseId { Id = node.NodeInfo.Description.obj_id.Id, RootId = node.NodeInfo.Description.obj_id.RootId, SubId = node.NodeInfo.Description.obj_id.SubId, Type = node.NodeInfo.Description.obj_id.Type };
                    if (!subNodesList.Contains(extMailboxId))
                        subNodesList.Add(extMailboxId);
                    node.NodesAsked = true;
                    GetSubLayer(node.NodeInfo.Description.obj_id);
                }
                allNodesGot = false;
            }
            // The recursive call omits useChecks, so children are checked without the check-state
            // shortcut.
            if (sourceNodesAsked)
            {                
                // A lone NoFolderNode placeholder child means nothing further to load.
                if ((node.Nodes.Count == 1) && ((UGTreeNode)node.Nodes[0]).NodeInfo.NoFolderNode)
                    return true;
                foreach (UGTreeNode subnode in node.Nodes)
                    if (!AllNodesGot(subnode))
                        allNodesGot = false;
            }
            return allNodesGot;
        }
        /// <summary>
        /// Called with the id of a node whose data has arrived. Each parked injection whose source
        /// subtree contains that id and is now fully loaded is removed from WaitInjectionNodes and
        /// started.
        /// </summary>
        private void CheckNodeInWaitInjectionList(ObjId id)
        {
            try
            {
                // AllNodesGot may issue sublayer requests while this lock is held.
                lock (WaitInjectionNodes)
                {
                    for (int i = 0; i < WaitInjectionNodes.Count; i++)
                    {
                        InjectionNodeStruct injectionNode = WaitInjectionNodes[i];
                        if (NodeInUGTreeNode(injectionNode.SourceNode, id) && AllNodesGot(injectionNode.SourceNode))
                        {
                            WaitInjectionNodes.Remove(injectionNode);
                            // Steps back after Remove so the element shifted into slot i is not
                            // skipped.
                            i--;
                            // Each ready injection runs StartDelayedInjection on its own STA
                            // thread, with the InjectionNodeStruct as the thread argument.
                            Thread thread = new Thread(StartDelayedInjection) { Name = "StartDelayedInjection" };
                            thread.SetApartmentState(ApartmentState.STA);
                            thread.Start(injectionNode);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log(LogType.Error, "CheckNodeInWaitInjectionList error: " + e.Message + "  " + e.StackTrace);
            }
        }
        /// <summary>
        /// Depth-first search for an id anywhere in the subtree. The root is compared with
        /// EqualsId, while children are matched on Id, SubId and RootId only. Null arguments give
        /// false.
        /// </summary>
        private bool NodeInUGTreeNode(UGTreeNode parentNode, ObjId node)
        {
            if ((parentNode == null) || (node == null))
                return false;
            if (parentNode.EqualsId(node))
                return true;
            foreach (UGTreeNode childNode in parentNode.Nodes)
            {
                ObjId childNodeId = childNode.NodeInfo.Description.obj_id;
                if ((childNodeId.Id == node.Id) && (childNodeId.SubId == node.SubId) && (childNodeId.RootId == node.RootId))
                    return true;
                else if (NodeInUGTreeNode(childNode, node))
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Depth-first search for the folder whose id matches the item's Parent on Id, SubId and
        /// RootId. Returns the first match, or null when none is found.
        /// </summary>
        private UGTreeNode ItemInUGTreeNode(UGTreeNode node, ObjId item)
        {
            if (node.NodeInfo.Description.obj_id.Id == item.Parent.Id && node.NodeInfo.Description.obj_id.SubId == item.Parent.SubId && node.NodeInfo.Description.obj_id.RootId == item.Parent.RootId)
                return node;
            foreach (UGTreeNode childNode in node.Nodes)
            {
                ObjId childNodeId = childNode.NodeInfo.Description.obj_id;
                if ((childNodeId.Id == item.Parent.Id) && (childNodeId.SubId == item.Parent.SubId) && (childNodeId.RootId == item.Parent.RootId))
                    return childNode;
                UGTreeNode tempNode = ItemInUGTreeNode(childNode, item);
                if (tempNode != null)
                    return tempNode;
            }
            return null;
        }
        /// <summary>
        /// Searches only direct children. It compares the Description's own Id fields, not obj_id.
        /// </summary>
        private UGTreeNode ItemIsNode(UGTreeNode node, ObjId id)
        {
            foreach (UGTreeNode childNode in node.Nodes)
                if (childNode.NodeInfo.Description.Id == id.Id && childNode.NodeInfo.Description.SubId == id.SubId && childNode.NodeInfo.Description.RootId == id.RootId)
                    return childNode;
            return null;
        }
        /// <summary>
        /// objCancel must be a boxed bool. When it is true and item or folder creation is still
        /// running, nothing happens. Nothing happens either when no injection is active. The whole
        /// report and reset run under the InjectionNodes lock.
        /// </summary>
        public void EndInjection(object objCancel)
        {
            try
            {
                lock (InjectionNodes)
                {
                    if (((bool)objCancel) && (CreateItemIsProcessing || CreateFolderIsProcessing) || !IsInjection)
                        return;
                    UnselectExportedItems();
                    foreach (InjectionNodeStruct injectionNode in InjectionNodes)
                    {
                        // For root entries and those flagged for it, the destination's subnode
                        // count is reset and requested again so the tree shows the new folders. A
                        // top-level created node falls back to its DestinationNode.
                        if (injectionNode.RootNode || injectionNode.RequestSubLayerCountAfterInjection)
                        {
    
                            if (injectionNode.CreatedNode.Parent != null)
                            {                        
                                Notify(UGCommand.ResetSubnodesCountGotFlag, injectionNode.CreatedNode.NodeInfo.Description.base_id, ControlOwned.Destination.ToString());
                                GetSubCnt(injectionNode.CreatedNode.NodeInfo.Description.obj_id, injectionNode.CreatedNode.NodeInfo.ObjectSource);
                            }
                            else
                            {
                                Notify(UGCommand.ResetSubnodesCountGotFlag, injectionNode.DestinationNode.NodeInfo.Description.base_id, ControlOwned.Destination.ToString());
                                GetSubCnt(injectionNode.DestinationNode.NodeInfo.Description.obj_id, injectionNode.DestinationNode.NodeInfo.ObjectSource);
                            }
                        }
                        
                    }
                    // When no items were created, mailbox-root and bad-destination failures each
                    // raise a message box and a notification. If both occur, only the mailbox-root
                    // text is shown in a box.
                    if (CreatedItemsCount == 0)
                    {
                        if (ExportToMailboxRootException)
                        {
                            string strText = ProductManager.ReadResource("App/Strings/ESStrings/ImpossibleToSaveSelectedItemsToMailboxRoot");
                            ShowMessageBox(strText);
                            Notify(UGCommand.AddMessage, new NotificationMessage((NotificationMessage.MessageTypes.Error), strText));
                        }
                        if (BadDestinationException)
                        {
                            if (!ExportToMailboxRootException)
                            {
                                string strText = ProductManager.ReadResource("App/Strings/ESStrings/ImpossibleToSaveSelectedItems");
                                ShowMessageBox(strText);
                            }
                            string strText1 = ProductManager.ReadResource("App/Strings/ESStrings/ImpossibleToSaveSelectedItemsHtml");
                            Notify(UGCommand.AddMessage, new NotificationMessage((NotificationMessage.MessageTypes.Error), strText1));                                
                        }
                    }
                    else
                    {
                        // When some items were created, the same failures produce only
                        // notifications, with "some items" wording.
                        if (BadDestinationException)
                        {
                            string strText = ProductManager.ReadResource("App/Strings/ESStrings/ImpossibleToSaveSomeItems");                            
                            Notify(UGCommand.AddMessage, new NotificationMessage((NotificationMessage.MessageTypes.Error), strText));
                        }
                        if (ExportToMailboxRootException)
                        {
                            string strText = ProductManager.ReadResource("App/Strings/ESStrings/ImpossibleToSaveSomeItemsToMailboxRoot");
                            Notify(UGCommand.AddMessage, new NotificationMessage((NotificationMessage.MessageTypes.Error), strText));
                        }
                    }

                    if (CreateFolderErrors > 0)
                    {
                    
                        string strText = ProductManager.ReadResource("App/Strings/ESStrings/ExportFolderError");
                        Notify(UGCommand.AddMessage, new NotificationMessage(NotificationMessage.MessageId.ExportError, NotificationMessage.MessageTypes.Error, strText));
                    }
                    // The generic export error appears for bad items, or for unknown errors when
                    // no destination-type failure was flagged. It gets a message box only when
                    // nothing was created either.
                    if (BadItemException || (!BadDestinationException && !ExportToMailboxRootException && (UnknownErrorCount > 0)))
                    {
                        string strText = ProductManager.ReadResource("App/Strings/ESStrings/ExportErrorHtml");
                        Notify(UGCommand.AddMessage, new NotificationMessage(NotificationMessage.MessageId.ExportError, NotificationMessage.MessageTypes.Error, strText));
                        if (!BadDestinationException && !ExportToMailboxRootException && (CreatedItemsCount == 0))
                        {
                            strText = ProductManager.ReadResource("App/Strings/ESStrings/ExportError");
                            ShowMessageBox(strText);
                        }
                    }
                    if (FailedIdList.Count > 0)
                    {
                        Notify(UGCommand.AddMessage, new NotificationMessage(NotificationMessage.MessageId.ExportError, NotificationMessage.MessageTypes.Error, Messages.InjectionFailedListMessage));
                    }
                    string message = ProductManager.ReadResource("App/Strings/ESStrings/InjectionResultsMessageMask");
                    // The mask's placeholder 0 receives the folder count and placeholder 1 the
                    // item count.
                    message = String.Format(message, CreatedFoldersCount, CreatedItemsCount);
                    Notify(UGCommand.AddMessage, new NotificationMessage(NotificationMessage.MessageTypes.Info, message));
                    // Resetting every list, counter and flag prepares the shared state for the
                    // next injection run.
                    UnselectItemsList.Clear();
                    UnselectNodesList.Clear();
                    WaitInjectionNodes.Clear();
                    InjectionNodes.Clear();
                    DaDItems.Clear();
                    CreateItemErrors = 0;
                    CreateFolderErrors = 0;
                    CreatedItemsCount = 0;
                    CreatedFoldersCount = 0;
                    UnknownErrorCount = 0;
                    StandartInjectionFlag = false;
                    BadItemException = false;
                    BadDestinationException = false;
                    ExportToMailboxRootException = false;
                    MailboxMismatchAnswer = false;
                    ExceptionMessagesList.Clear();
                    // Detaches the OnItemsCntGot handler, so later item-count events no longer
                    // reach the injection logic.
                    ItemsCntGot -= OnItemsCntGot;
                    SetStatus(StatusMessagePriority.MP_RECOVER, LordaRio.Resources.UGStatusBar.ReadyText, -1, -1, true, InjectionControlOwned);
                    CurrentState = State.ST_NONE;
                    Notify(UGCommand.CheckStateInform);
                    // Cleared near the end, so a second EndInjection call that passes the earlier
                    // check still repeats the report and reset.
                    IsInjection = false;
                    Notify(UGCommand.EnableExportMode, false);
                }
            }
            catch (Exception e)
            {
                Logger.Log(LogType.Error, "CancelInjection error: " + e.Message + "  " + e.StackTrace);
            }
        }
        /// <summary>
        /// Maps the node's tree image back to an icon id by subtracting UGTree.ImageOffset. For
        /// example, ImageIndex = ImageOffset + 5 yields IconID 5 if IconListEs contains it, and
        /// CommonFolder otherwise.
        /// </summary>
        public static IconID GetInjectionIcon(UGTreeNode node)
        {
            IconID iconID = (IconID)(node.ImageIndex - UGTree.ImageOffset);
            if (UGTreeControl.IconListEs.Contains(iconID))
                return iconID;
            return IconID.CommonFolder;
        }
        /// <summary>
        /// Starts EndInjection on a new STA thread, passing false, when the run is complete or when
        /// it is cancelled and no creation is in progress.
        /// </summary>
        public void CheckInjectionEnd()
        {
            try
            {
                bool worksOccur = CreateItemIsProcessing || CreateFolderIsProcessing;
                // By && binding tighter than ||, this reads as: all three pending counts are zero,
                // or the run is cancelled.
                if ((PerformedNodesInjectionCount == 0) && (WaitInjectionNodes.Count == 0) && (DaDItems.Count == 0) || CancelInjectionFlag)
                {
                    bool injectionsEnd = true;
                    // Any entry not yet marked InjectionEnd means items are still being injected.
                    foreach (InjectionNodeStruct injectionNode in InjectionNodes)
                        if (!injectionNode.InjectionEnd)
                        {
                            injectionsEnd = false;
                            break;
                        }
                    if (injectionsEnd || (CancelInjectionFlag && !worksOccur))
                    {
                        Thread thread = new Thread(EndInjection) { Name = "EndInjection" };
                        thread.SetApartmentState(ApartmentState.STA);
                        thread.Start(false);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log(LogType.Error, "CheckInjectionEnd error: " + e.Message + "  " + e.StackTrace);
            }
        }
        /// <summary>
        /// Builds the progress report with four rows: folders created, items created, folder plus
        /// item errors, and total messages. Progress is shown as processed items (created plus
        /// failed) against DaDItemCount.
        /// </summary>
        private void ConstructStatus(ControlOwned controlOwned)
        {
            List<ReportRow> reportRowsList = new List<ReportRow>();
            ReportRow reportRow = new ReportRow { Description = ProductManager.ReadResource("App/Strings/ProgressDialogItems/Folders"), Number = (uint)CreatedFoldersCount };
            reportRowsList.Add(reportRow);
            reportRow = new ReportRow { Description = ProductManager.ReadResource("App/Strings/ProgressDialogItems/Messages"), Number = (uint)CreatedItemsCount };
            reportRowsList.Add(reportRow);
            reportRow = new ReportRow { Description = ProductManager.ReadResource("App/Strings/ESStrings/Errors"), Number = (uint)(CreateFolderErrors + CreateItemErrors) };
            reportRowsList.Add(reportRow);
            reportRow = new ReportRow { Description = ProductManager.ReadResource("App/Strings/ProgressDialogItems/TotalMessages"), Number = (uint)TotalMsgCount };
            reportRowsList.Add(reportRow);
            // StandartInjectionFlag selects between the two title strings.
            string title = StandartInjectionFlag ? ProductManager.ReadResource("App/Strings/ESStrings/ExportingIntoOriginalExchange") : ProductManager.ReadResource("App/Strings/ESStrings/ExportingIntoLiveExchange");
            SetStatusEx(StatusMessagePriority.MP_RECOVER, title, CreatedItemsCount + CreateItemErrors, DaDItemCount, 0, reportRowsList, true, (int)controlOwned);
        }
        /// <summary>
        /// Stores the raw fragment in _rootGuids and passes each record's mailbox id and GUID
        /// fragment to CheckWaitGuidMailboxes. Null or empty input returns before _rootGuids is
        /// touched.
        /// </summary>
        private void ParseMailboxesGuids(string xmlString)
        {
            if (String.IsNullOrEmpty(xmlString))
                return;
            _rootGuids = xmlString;
            XmlDocument guidsDoc = new XmlDocument();
            // The fragment is wrapped in a single root element because it can hold several
            // top-level records, which LoadXml would otherwise reject.
            guidsDoc.LoadXml(String.Format("<root>{0}</root>", xmlString));
            XmlNode root = guidsDoc.ChildNodes[0];
            // Declared outside the loop, so a record lacking MailboxID or MailboxGUID reuses the
            // value from the previous record.
            ulong mailboxId = 0;
            string mailboxGuid = "";
            foreach (XmlNode node in root.ChildNodes)
            {
                foreach (XmlNode childNode in node.ChildNodes)
                    switch (childNode.Name)
                    {
                        case "MailboxID":
                            // MailboxID is parsed as hexadecimal, so "1A" becomes 26. Non-hex text
                            // throws out of this method.
                            mailboxId = Convert.ToUInt64(childNode.InnerText, 16);
                            break;
                        case "MailboxGUID":
                            // The GUID is rewrapped as an Item XML fragment rather than kept as
                            // plain text.
                            mailboxGuid = String.Format("<Item><MailboxGUID>{0}</MailboxGUID></Item>", childNode.InnerText);
                            break;
                    }
                CheckWaitGuidMailboxes(mailboxId, mailboxGuid);
            }
        }
    }
}
