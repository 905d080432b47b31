using System;
using System.Collections.Generic;
using System.Windows.Forms;
using AsyncClient.DataTypes.Enums;
using AsyncClient.DataTypes.Full;
using LordaRio.ServiceClasses;
using LordaRio.UI.Controls;
using UGTreeControl = LordaRio.UI.UserControls.UGTreeControl;

namespace LordaRio.UI
{
    public partial class UGController
    {
        /// <summary>
        /// Export into the original mailboxes: each checked mailbox goes to the live mailbox the export form matched,
        /// every item into its original folder there.
        /// </summary>
        public void CollectNodesForStandardInjection(TreeNodeCollection mailboxes, ControlOwned co)
        {
            try
            {
                ClearInjectionStatus(co);
                SelectedInjectionMode = true;
                foreach (UGTreeNode mailbox in mailboxes)
                {
                    if (mailbox.StateImageIndex == 0)
                        continue;
                    PerformedNodesInjectionCount++;
                    if (AllNodesGot(mailbox, true))
                    {
                        StartStandardInjectionThread(mailbox, co);
                    }
                    else
                    {
                        lock (WaitInjectionNodes)
                        {
                            WaitInjectionNodes.Add(new InjectionNodeStruct { SourceNode = mailbox, UseChecks = true, ControlOwned = co });
                        }
                    }
                }
                CheckInjectionEnd();
            }
            catch (Exception e)
            {
                Logger.Log(LogType.Error, "CollectNodesForStandardInjection error: " + e.Message + "  " + e.StackTrace);
            }
        }

        /// <summary>
        /// Asks the item data of the checked part of a mailbox for its matched live mailbox.
        /// </summary>
        public void StartStandardInjectionThread(UGTreeNode node, ControlOwned co)
        {
            try
            {
                var mailbox = GetMailboxFromNode(node);
                var found = FoundMailboxes.Find(s => s.Found && s.Mailbox != null && s.Mailbox.EqualsId(mailbox));
                if (found != null && !CancelInjectionFlag)
                {
                    var info = new NodeInfo { Name = found.ConnectParameters.sourceName, ObjectSource = ObjectSourcesTypes.OST_EXMAPI };
                    info.Description.obj_id = found.DestinationId;
                    var destination = new UGTreeNode(info.Name ?? string.Empty, info);
                    CollectStandardInjectionNode(node, destination, co);
                }
            }
            catch (Exception e)
            {
                CheckWebException(e);
                Logger.Log(LogType.Error, "StartStandardInjectionThread error: " + e.Message + "  " + e.StackTrace);
            }
            PerformedNodesInjectionCount--;
        }

        private void CollectStandardInjectionNode(UGTreeNode node, UGTreeNode destination, ControlOwned co)
        {
            if (node.StateImageIndex == 0 || node.NodeInfo.NoFolderNode || CancelInjectionFlag)
                return;
            var injectionNode = new InjectionNodeStruct
            {
                SourceNode = node,
                CreatedNode = destination,
                DestinationNode = destination,
                DontCreateFolder = true,
                UseChecks = true,
                ControlOwned = co
            };
            var items = node.StateImageIndex == 1 ? null : UGTreeControl.GetCheckedItemsList(node, co, this);
            AddInjectionItems(injectionNode, items, node.StateImageIndex == 1 ? (int)node.TotalItemsCount : 0);
            if (node.StateImageIndex == 1 && node.TotalItemsCount > 0)
                GetItemXmlData(node.NodeInfo.Description.obj_id);
            foreach (UGTreeNode subnode in node.Nodes)
                CollectStandardInjectionNode(subnode, destination, co);
        }

        /// <summary>
        /// Export of a search page's results into a destination folder: a folder for each node of the result tree.
        /// </summary>
        public void CollectNodesForSearchInjection(UGTreeNode node, UGTreeNode destinationNode, bool useChecks, bool root,
            bool dontCreateFolder, bool dragAndDrop, ControlOwned co)
        {
            try
            {
                if (CancelInjectionFlag || node.NodeInfo.NoFolderNode || (useChecks && node.StateImageIndex == 0))
                    return;
                var items = useChecks && node.StateImageIndex == 2
                    ? UGTreeControl.GetCheckedItemsList(node, co, this)
                    : (List<ObjId>)Request(UGCommand.GetSearchItemsIdsList, node, co.ToString());
                var parentNode = destinationNode;
                InjectionNodeStruct injectionNode;
                if (dontCreateFolder)
                {
                    injectionNode = new InjectionNodeStruct { SourceNode = node, CreatedNode = destinationNode, DontCreateFolder = true };
                }
                else
                {
                    injectionNode = CreateFolderEs(node, destinationNode, co);
                    if (injectionNode == null)
                        return;
                    parentNode = injectionNode.CreatedNode;
                }
                injectionNode.RootNode = root;
                injectionNode.DestinationNode = destinationNode;
                injectionNode.DragAndDrop = dragAndDrop;
                injectionNode.ControlOwned = co;
                AddInjectionItems(injectionNode, items, 0);
                foreach (UGTreeNode subnode in node.Nodes)
                    CollectNodesForSearchInjection(subnode, parentNode, useChecks, false, false, dragAndDrop, co);
            }
            catch (Exception e)
            {
                CheckWebException(e);
                CreateFolderErrors++;
                Logger.Log(LogType.Error, "CollectNodesForSearchInjection error: " + e.Message + "  " + e.StackTrace);
            }
        }

        private void AddInjectionItems(InjectionNodeStruct injectionNode, List<ObjId> items, int nodeItemsCount)
        {
            injectionNode.TotalInjectItemsCount = items == null ? nodeItemsCount : items.Count;
            injectionNode.InjectionEnd = injectionNode.TotalInjectItemsCount == 0;
            if (CancelInjectionFlag)
                return;
            InjectionNodes.Add(injectionNode);
            TotalMsgCount += injectionNode.TotalInjectItemsCount;
            if (items != null)
                foreach (ObjId item in items)
                    GetItemXmlData(item);
        }

        /// <summary>
        /// The GUIDs of the mailboxes (read from the root) reach the mailbox nodes that wait for them.
        /// </summary>
        public void CheckWaitGuidMailboxes(ulong mailboxId, string mailboxGuid)
        {
            lock (WaitGuidMailboxesList)
            {
                for (int i = WaitGuidMailboxesList.Count - 1; i >= 0; i--)
                {
                    var node = WaitGuidMailboxesList[i];
                    if (node.NodeInfo.Description.Id != mailboxId)
                        continue;
                    node.GuidXml = mailboxGuid;
                    WaitGuidMailboxesList.RemoveAt(i);
                }
            }
        }
    }
}
