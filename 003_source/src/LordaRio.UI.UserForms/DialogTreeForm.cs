/*
 * Folder-selection dialog that borrows an existing UGTreeControl, trims it to a single connection
 * type while open, and puts the removed nodes back when it closes. The constructor links selection
 * changes to the OK button's enabled state, picks the type and calls InitializeTree.
 * InitializeTree records removals in _removedNodes before detaching them. OnFormClosing replays
 * that list to re-attach each node and then detaches the borrowed control from this form's
 * Controls. F2 and Delete are forwarded to the tree's rename or remove action.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using LordaRio.UI.Common;
using LordaRio.UI.UserControls;
using Logger = LordaRio.ServiceClasses.Logger;
using AsyncClient.DataTypes.Full;
using LordaRio.UI;
using AsyncClient.DataTypes.Enums;
using LordaRio.UI.Controls;

namespace LordaRio.UI.UserForms
{
    internal class DialogTreeForm : Form
    {
        /// <summary>
        /// Supplied by the caller. This form only hosts it while open and removes it from its
        /// Controls on close.
        /// </summary>
        private readonly UGTreeControl _treeDestination;
        private Button _bOk;
        private Button _bCancel;
        private readonly UGController _controller;

        private TreeNodeCollection Nodes => _treeDestination.NodeTree.Nodes;
        /// <summary>
        /// Public field. It starts from the controller's UnselectSuccessfullyExportedItems and is
        /// hidden when the SQL DLL is initialised.
        /// </summary>
        public CheckBox CbUnselectExported = new CheckBox();

        /// <summary>
        /// Each entry pairs a detached node with the collection it came from, in detach order, so
        /// RestoreTree can put it back.
        /// </summary>
        private readonly List<RemovedNode> _removedNodes = new List<RemovedNode>();

        public DialogTreeForm(UGTreeControl treeControl, UGController controller)
        {
            _controller = controller;
            _treeDestination = treeControl;
            InitializeComponent();
            InitializeStrings();
            _treeDestination.NodeTree.AfterSelect += NodeTree_AfterSelect;
            _bOk.Click += BOkOnClick;
            // Sets OK's state for a node that is already selected, because AfterSelect only fires
            // on later changes.
            SetButtonOkState(_treeDestination.NodeTree.SelectedNode as UGTreeNode);
            // Uses the source type of the first top-level node. With an empty tree it falls back
            // to SqlClient when the SQL DLL is initialised, otherwise to SqlServerClient.
            var type = Nodes.Count > 0 ? ((UGTreeNode)Nodes[0]).NodeInfo.ObjectSource
                : (UGController.IsSqlDllInited ? ObjectSourcesTypes.SqlClient : ObjectSourcesTypes.SqlServerClient);
            if (UGController.IsSqlDllInited)
                CbUnselectExported.Visible = false;
            InitializeTree(type);
        }

        private void BOkOnClick(object sender, EventArgs eventArgs)
        {
            DialogResult = DialogResult.OK;
            Close();
        }

        private void InitializeStrings()
        {
            CbUnselectExported.Text = ProductManager.ReadResource("App/Strings/StandardInjectionForm/UnselectSuccessfullyExportedItems");
            CbUnselectExported.Checked = _controller.UnselectSuccessfullyExportedItems;
            _bOk.Text = Resources.Dialogs.Ok;
            _bCancel.Text = Resources.Dialogs.Cancel;
        }

        protected override bool ProcessCmdKey(ref Message message, Keys keys)
        {
            // F2 renames and Delete removes through the tree control. The key still goes to the
            // base handler in both cases.
            if ((keys) == Keys.F2)
            {
                _treeDestination.RenameOrRemoveFolder(true);
            }
            else if ((keys) == Keys.Delete)
            {
                _treeDestination.RenameOrRemoveFolder(false);
            }
            return base.ProcessCmdKey(ref message, keys);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            try
            {
                // Errors while restoring or detaching are swallowed so the base closing logic
                // still runs.
                RestoreTree();
                Controls.Remove(_treeDestination);
            }
            catch { }
            base.OnFormClosing(e);
        }

        private void NodeTree_AfterSelect(object sender, TreeViewEventArgs e)
        {
            var node = (e.Node as UGTreeNode);
            SetButtonOkState(node);
        }

        private void SetButtonOkState(UGTreeNode node)
        {
            // OK is disabled with no selection and for server nodes, so only a node below a server
            // level can be confirmed.
            _bOk.Enabled = node != null && !_treeDestination.NodeTree.NodeIsServer(node);
        }

        /// <summary>
        /// The tree is 480 - 45 - 6 - 23 = 406 px tall and docked at the top. The check box sits 4
        /// px below it. The client width becomes the check box plus both buttons plus 40 px. Both
        /// buttons end up 10 px below the check box, with OK 6 px left of Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            AutoSize = true;
            Height = 480;
            Width = 550;
            MinimumSize = new Size(Width, Height);
            Text = Resources.FolderBrowser.SelectDestinationFolder;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            MaximizeBox = false;
            MinimizeBox = false;

            Controls.Add(_treeDestination);
            Icon = Icon;

            _treeDestination.Height = Height - 45 - 6 - 23;
            _treeDestination.Dock = DockStyle.Top;

            CbUnselectExported.AutoSize = true;
            _bOk = new Button { AutoSize = true, BackColor = Resources.Colors.ButtonBackColor, Text = Resources.Dialogs.Ok };
            _bCancel = new Button { AutoSize = true, BackColor = Resources.Colors.ButtonBackColor, Text = Resources.Dialogs.Cancel };

            Controls.Add(CbUnselectExported);
            Controls.Add(_bCancel);
            Controls.Add(_bOk);
            ClientSize = new Size(CbUnselectExported.Width + _bOk.Width + _bCancel.Width + 40, ClientSize.Height);

            _bCancel.Left = Width - 6 - _bCancel.Width - 15;
            _bCancel.Top = Height - 20 - _bCancel.Height - 20;
            if (LordaRio.UI.Program.DpiX == 120)
                _bCancel.Top = _treeDestination.Height + 5;
            else if (LordaRio.UI.Program.DpiX == 144)
                _bCancel.Top = _treeDestination.Height + 1;
            
            _bOk.Left = _bCancel.Left - 6 - _bOk.Width;
            
            CbUnselectExported.Left = 10;
            CbUnselectExported.Top = _treeDestination.Bottom + 4;
            _bOk.Top = _bCancel.Top = CbUnselectExported.Top + CbUnselectExported.Height + 10;

            Controls.Add(new Label { Top = _bCancel.Top + 10 });

            AcceptButton = _bOk;
            CancelButton = _bCancel;

            Font = new Font(Font.FontFamily, Resources.Common.FontSize);
        }

        /// <summary>
        /// Removals are only recorded inside the loops and applied afterwards by RemoveNodes, so no
        /// collection changes while it is being enumerated. A server with no child of the chosen
        /// type is dropped together with its subtree. Otherwise children of other types are
        /// dropped, and for SqlClient every grandchild of a kept child is dropped too.
        /// </summary>
        private void InitializeTree(ObjectSourcesTypes objectSourceType)
        {
            foreach (UGTreeNode node in Nodes)
            {
                if (!ServerContainsConnection(node, objectSourceType))
                {
                    AddNodeToRemove(node, Nodes);
                    continue;
                }
                foreach (UGTreeNode innerNode in node.Nodes)
                {
                    if (innerNode.NodeInfo.ObjectSource != objectSourceType)
                    {
                        AddNodeToRemove(innerNode, node.Nodes);
                        continue;
                    }

                    if (objectSourceType == ObjectSourcesTypes.SqlClient)
                    {
                        foreach (UGTreeNode nodeToAdd in innerNode.Nodes)
                        {
                            AddNodeToRemove(nodeToAdd, innerNode.Nodes);
                        }
                    }
                }
            }
            RemoveNodes();
        }

        private bool ServerContainsConnection(UGTreeNode server, ObjectSourcesTypes objectSourceType)
        {
            // Returns true at the first direct child with the given source type. A server without
            // children yields false.
            foreach (UGTreeNode node in server.Nodes)
            {
                if (node.NodeInfo.ObjectSource == objectSourceType)
                    return true;
            }
            return false;
        }

        private void AddNodeToRemove(UGTreeNode node, TreeNodeCollection parentNodesCollection)
        {
            _removedNodes.Add(new RemovedNode(node, parentNodesCollection));
        }

        private void RemoveNodes()
        {
            foreach (var removedNode in _removedNodes)
            {
                removedNode.Node.Remove();
            }
        }

        /// <summary>
        /// Add appends, so restored nodes come back after the siblings that stayed rather than at
        /// their old positions. A removed server brings its whole subtree back with it.
        /// </summary>
        private void RestoreTree()
        {
            foreach (var removedNode in _removedNodes)
            {
                removedNode.ParentNodesCollection.Add(removedNode.Node);
            }
        }

        private struct RemovedNode
        {
            public readonly UGTreeNode Node;
            public readonly TreeNodeCollection ParentNodesCollection;

            public RemovedNode(UGTreeNode node, TreeNodeCollection parentNode)
            {
                Node = node;
                ParentNodesCollection = parentNode;
            }
        }

    }
}
