/*
 * Hosts the mailbox and folder tree (NodeTree) and wires its mouse, selection, label-edit and
 * drag-and-drop events to this control's handlers. A right-click builds the node context menu from
 * the clicked node and the loaded product library, and remembers that node in _rtSearchNode; the
 * search items later act on it through mPublisher. Drag checks read mPublisher state, the special
 * ids on BaseId descriptions and the CanDrag and CanDrop flags. CanDropInNode is static, and it
 * decides both the drag-over highlight and whether a drop is accepted. Handlers catch and log
 * their own errors rather than let them reach WinForms.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using AsyncClient.DataTypes.Full;
using Microsoft.API;
using LordaRio.ServiceClasses;
using LordaRio.UI.Controls;
using Logger = LordaRio.ServiceClasses.Logger;

namespace LordaRio.UI.UserControls
{
    public partial class UGTreeControl : UGContainer
    {
        #region Fields

        /// <summary>
        /// Each of these five names is the key used to look up a node context menu item in
        /// _nodeContextMenu.Items. They must match the Name set in InitializeNodeContextMenu, or
        /// the indexer returns null and every visibility update throws.
        /// </summary>
        private const string SearchInMailboxMenuItemName = "mailboxMenuItem";
        private const string SearchInFolderMenuItemName = "folderMenuItem";
        private const string SeparatorMenuItemName = "separator";
        private const string CollapseMenuItemName = "collapseMenuItem";
        private const string ClearMenuItemName = "clearMenuItem";
        /// <summary>
        /// This is static, so one value is shared by every UGTreeControl instance.
        /// </summary>
        public static bool CreateFolderFromTree;
        private readonly List<BaseId> _requestedSubLayers = new List<BaseId>();
        /// <summary>
        /// This menu is built in code by InitializeNodeContextMenu rather than in the designer
        /// method, so it is not part of the components container.
        /// </summary>
        private readonly ContextMenuStrip _nodeContextMenu = new ContextMenuStrip();
        private readonly List<UGTreeNode> _originalSelectedNodes = new List<UGTreeNode>();
        private readonly List<MissCntStruct> _listMissCntNodes = new List<MissCntStruct>();
        private readonly List<NodeInfo> _listMissNodes = new List<NodeInfo>(); 
        private readonly Dictionary<UGTreeNode, bool> _originalNodesExpands = new Dictionary<UGTreeNode, bool>();
        /// <summary>
        /// This holds the nodes sent with SetSelectedNodes. NodeMenuItemClick clears and refills it
        /// before each search.
        /// </summary>
        private readonly SelectedNodesMap _selectedNodes = new SelectedNodesMap();
        private readonly List<UGTreeNode> _nodeList = new List<UGTreeNode>();

        private bool _canDrag;

        private bool _canDrop;
        private bool _acceptNotify = true;
        private bool _addNode = true;
        private System.ComponentModel.IContainer components;
        private ContextMenuStrip InjectionContextMenu;
        private ToolStripMenuItem createFolderToolStripMenuItem;
        private ToolStripMenuItem renameFolderToolStripMenuItem;
        private ToolStripMenuItem deleteFolderToolStripMenuItem;
        private ImageList ProcessImagelist;
        private bool _getSubLayerAfterEdit;
        private UGTreeNode _lastAddedNode;
        private UGTreeNode _lastContextMenuNode;
        private ObjId _lastDisplayedTreeView;
        private bool _needCancelOpening;
        private bool _needGetNode = true;
        private string _nodeTextBeforEditting;
        private bool _renameNode;
        private UGTreeNode _selectedNodeBeforeEdit;
        private ImageList CheckBoxStateList;
        private bool _isDialogTree;
        /// <summary>
        /// This is the node currently highlighted as a drop target. DragOver, DragLeave and
        /// DragDrop each restore its colours before doing anything else, so only one node is
        /// highlighted at a time.
        /// </summary>
        private TreeNode _previousNode;
        private readonly Dictionary<ObjId,bool> _dicCheckMailboxFolderThreads=new Dictionary<ObjId, bool>();
        /// <summary>
        /// This is the node that was right-clicked last. NodeMenuItemClick reads it, so it must be
        /// set by SetContextMenuItemsVisibility before a search item can be clicked.
        /// </summary>
        private UGTreeNode _rtSearchNode;
        private ToolStripMenuItem refreshToolStripMenuItem;
        private ContextMenuStrip drSqlContextMenu;
        private ToolStripMenuItem drSqlShowScriptToolStripMenuItem;
        private bool _suspendNodePreview;
        private bool _imageListGot;
        private ToolStripMenuItem disconnectToolStripMenuItem;
        private ToolStripMenuItem newMailboxToolStripMenuItem;
        private UGTreeNode _lastRequestedPreviewNode;
        private UGTreeNode _lastLoadedDataNode;
        public UGTree NodeTree;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// NodeTree only exists after InitializeComponent, so every handler is hooked after that
        /// call. SetColors, SetFontSetting and the node menu are also set up after it, because they
        /// touch the created controls.
        /// </summary>
        public UGTreeControl()
        {
            // The setter only stores a field, so it can run before the components are built.
            CanDrag = true;
            ContainerName = "UGTreeControl";
            InitializeComponent();
            InitializeStrings();
            NodeTree.AfterExpand += NodeTree_AfterExpand;
            NodeTree.AfterCollapse += NodeTree_AfterCollapse;
            NodeTree.BeforeSelect += NodeTree_BeforeSelect;
            NodeTree.AfterSelect += NodeTree_AfterSelect;           
            NodeTree.GotFocus += NodeTree_GotFocus;
            ControlFiller();
            NodeTree.AllowDrop = true;
            NodeTree.ItemDrag += NodeTree_ItemDrag;
            NodeTree.DragEnter += NodeTree_DragEnter;
            NodeTree.DragDrop += NodeTree_DragDrop;
            NodeTree.DragOver += NodeTree_DragOver;
            NodeTree.DragLeave += NodeTree_DragLeave;
            NodeTree.MouseUp += NodeTree_MouseUp;
            NodeTree.AfterLabelEdit += NodeTree_AfterLabelEdit;
            NodeTree.KeyDown += NodeTree_KeyDown;
            NodeTree.BeforeLabelEdit += NodeTree_BeforeLabelEdit;
            NodeTree.NodeMouseClick += NodeTree_NodeMouseClick;
            SetColors();
            SetFontSetting();
            InitializeNodeContextMenu();
            // Disposed is hooked last so that cleanup also covers the handlers added above.
            Disposed += UGTreeControl_Disposed;
        }

        #endregion Constructors

        private void SetColors()
        {
            // The control and the inner tree get the same back colour, which keeps the padding
            // strip around NodeTree from showing a different shade.
            BackColor = Resources.Colors.TreeBackColor;
            NodeTree.BackColor = Resources.Colors.TreeBackColor;
            NodeTree.ForeColor = Resources.Colors.FontColor;
        }

        private void SetFontSetting()
        {
            // The current font family is kept and only the size is replaced with the configured
            // one.
            Font = new Font(Font.FontFamily, Resources.Common.FontSize);
        }

        protected override void Dispose(bool disposing)
        {
            // The components container owns the image lists and the two designer context menus, so
            // disposing it releases them together.
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            NodeTree = new UGTree();
            CheckBoxStateList = new ImageList(components);
            ProcessImagelist = new ImageList(components);
            InjectionContextMenu = new ContextMenuStrip(components);
            createFolderToolStripMenuItem = new ToolStripMenuItem();
            renameFolderToolStripMenuItem = new ToolStripMenuItem();
            deleteFolderToolStripMenuItem = new ToolStripMenuItem();
            refreshToolStripMenuItem = new ToolStripMenuItem();
            newMailboxToolStripMenuItem = new ToolStripMenuItem();
            disconnectToolStripMenuItem = new ToolStripMenuItem();
            drSqlContextMenu = new ContextMenuStrip(components);
            drSqlShowScriptToolStripMenuItem = new ToolStripMenuItem();
            InjectionContextMenu.SuspendLayout();
            drSqlContextMenu.SuspendLayout();
            SuspendLayout();
            // 
            // NodeTree
            // 
            NodeTree.BorderStyle = BorderStyle.None;
            NodeTree.CheckedItemsCount = 0;
            NodeTree.ControlOwned = LordaRio.UI.ControlOwned.Main;
            NodeTree.DialogTree = false;
            NodeTree.Dock = DockStyle.Fill;
            NodeTree.DrawMode = TreeViewDrawMode.OwnerDrawText;
            NodeTree.EditedNode = null;
            NodeTree.EnableCheckBoxProcessing = true;
            NodeTree.FromES = false;
            NodeTree.HideSelection = false;
            NodeTree.LightMode = false;
            NodeTree.Location = new Point(2, 4);
            NodeTree.Name = "NodeTree";
            NodeTree.RootGuidRequested = false;
            NodeTree.Size = new Size(280, 280);
            NodeTree.Sorted = true;
            NodeTree.StopHookMouseWheel = false;
            NodeTree.TabIndex = 0;
            NodeTree.WaitHandle = false;
            // 
            // CheckBoxStateList
            // 
            CheckBoxStateList.ColorDepth = ColorDepth.Depth32Bit;
            CheckBoxStateList.ImageSize = new Size(16, 16);
            CheckBoxStateList.TransparentColor = Color.Transparent;
            // 
            // ProcessImagelist
            // 
            ProcessImagelist.ColorDepth = ColorDepth.Depth32Bit;
            ProcessImagelist.ImageSize = new Size(16, 16);
            ProcessImagelist.TransparentColor = Color.Transparent;
            // 
            // InjectionContextMenu
            // 
            InjectionContextMenu.Items.AddRange(new ToolStripItem[]
            {
                createFolderToolStripMenuItem,
                renameFolderToolStripMenuItem,
                deleteFolderToolStripMenuItem,
                refreshToolStripMenuItem,
                newMailboxToolStripMenuItem,
                disconnectToolStripMenuItem
            });
            InjectionContextMenu.Name = "InjectionContextMenu";
            InjectionContextMenu.Size = new Size(153, 158);
            // 
            // createFolderToolStripMenuItem
            // 
            createFolderToolStripMenuItem.Name = "createFolderToolStripMenuItem";
            createFolderToolStripMenuItem.Size = new Size(152, 22);
            createFolderToolStripMenuItem.Text = "New Folder";
            createFolderToolStripMenuItem.Click += createFolderToolStripMenuItem_Click;
            // 
            // renameFolderToolStripMenuItem
            // 
            renameFolderToolStripMenuItem.Name = "renameFolderToolStripMenuItem";
            renameFolderToolStripMenuItem.Size = new Size(152, 22);
            renameFolderToolStripMenuItem.Text = "Rename folder";
            renameFolderToolStripMenuItem.Visible = false;
            renameFolderToolStripMenuItem.Click += renameFolderToolStripMenuItem_Click;
            // 
            // deleteFolderToolStripMenuItem
            // 
            deleteFolderToolStripMenuItem.Name = "deleteFolderToolStripMenuItem";
            deleteFolderToolStripMenuItem.Size = new Size(152, 22);
            deleteFolderToolStripMenuItem.Text = "Delete folder";
            deleteFolderToolStripMenuItem.Visible = false;
            deleteFolderToolStripMenuItem.Click += deleteFolderToolStripMenuItem_Click;
            // 
            // refreshToolStripMenuItem
            // 
            refreshToolStripMenuItem.Name = "refreshToolStripMenuItem";
            refreshToolStripMenuItem.Size = new Size(152, 22);
            refreshToolStripMenuItem.Text = "Refresh";
            refreshToolStripMenuItem.Click += refreshToolStripMenuItem_Click;
            // 
            // newMailboxToolStripMenuItem
            // 
            newMailboxToolStripMenuItem.Name = "newMailboxToolStripMenuItem";
            newMailboxToolStripMenuItem.Size = new Size(152, 22);
            newMailboxToolStripMenuItem.Text = "New Mailbox";
            newMailboxToolStripMenuItem.Click += newMailboxToolStripMenuItem1_Click;
            // 
            // disconnectToolStripMenuItem
            // 
            disconnectToolStripMenuItem.Name = "disconnectToolStripMenuItem";
            disconnectToolStripMenuItem.Size = new Size(152, 22);
            disconnectToolStripMenuItem.Text = "Disconnect";
            disconnectToolStripMenuItem.Click += disconnectToolStripMenuItem_Click;
            // 
            // drSqlContextMenu
            // 
            drSqlContextMenu.Items.AddRange(new ToolStripItem[]
            {
                drSqlShowScriptToolStripMenuItem
            });
            drSqlContextMenu.Name = "DrSqlContextMenu";
            drSqlContextMenu.Size = new Size(108, 26);
            // 
            // drSqlShowScriptToolStripMenuItem
            // 
            drSqlShowScriptToolStripMenuItem.Name = "drSqlShowScriptToolStripMenuItem";
            drSqlShowScriptToolStripMenuItem.Size = new Size(107, 22);
            drSqlShowScriptToolStripMenuItem.Text = "Delete";
            drSqlShowScriptToolStripMenuItem.Click += drSqlShowScriptToolStripMenuItem_Click;
            // 
            // UGTreeControl
            // 
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            BackColor = SystemColors.Window;
            Controls.Add(NodeTree);
            DoubleBuffered = true;
            Name = "UGTreeControl";
            Padding = new Padding(2, 4, 0, 1);
            Size = new Size(282, 285);
            InjectionContextMenu.ResumeLayout(false);
            drSqlContextMenu.ResumeLayout(false);
            ResumeLayout(false);
        }

        #endregion

        /// <summary>
        /// The getter returns false whenever the publisher's injection flag is set, whatever value
        /// was assigned. The setter still stores the value, so it takes effect again once the flag
        /// clears.
        /// </summary>
        public bool CanDrag
        {
            get
            {
                if (mPublisher.StandartInjectionFlag)
                    return false;             
                return _canDrag;
            }
            set
            {
                _canDrag = value;
            }
        }

        /// <summary>
        /// The injection flag overrides this getter in the same way as CanDrag. All four drop
        /// handlers return at once when the getter yields false.
        /// </summary>
        public bool CanDrop
        {
            get
            {
                if (mPublisher.StandartInjectionFlag)
                    return false;
                return _canDrop;
            }
            set
            {
                _canDrop = value;
            }
        }

        /// <summary>
        /// The value is copied into NodeTree.DialogTree so that the inner tree and this control
        /// agree on dialog mode. SetContextMenuItemsVisibility also reads it to hide the search
        /// items.
        /// </summary>
        public bool IsDialogTree
        {
            get { return _isDialogTree; }
            set
            {
                _isDialogTree = value;
                NodeTree.DialogTree = value;
            }
        }

        public bool IsSearchInTree { get; set; }

        private void Log(LogType type, string text)
        {
            // Each entry is prefixed with the class name and ControlOwned, so entries from several
            // tree instances can be told apart in the log. The final argument passed to Logger.Log
            // is false.
            Logger.Log(type, String.Format("[UGTreeControl][{0}]{1}", ControlOwned, text), false);
        }

        /// <summary>
        /// Отображаем контекстное меню дерева в зависимости от текущего состояния
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NodeTree_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            try
            {
                // The menu is rebuilt for the clicked node only on a right-click, when
                // ControlOwned is non-negative, the publisher is not parsing, and either the EDB
                // library is loaded or the OLR library is loaded with PST search enabled.
                if (e.Button == MouseButtons.Right)
                {
                    if (ControlOwned >= 0 && mPublisher.CurrentState!= State.ST_PARSING 
                        && (UGController.IsEdbDllInited ||( UGController.IsOlrDllInited && mPublisher.EnablePstSearch)))
                    {
                        SetContextMenuItemsVisibility((UGTreeNode)e.Node);
                        // The return skips the reset below, which would otherwise hide the items
                        // just made visible.
                        return;
                    }
                }

                // In any other case, including left clicks, all five items are hidden, so a menu
                // left over from an earlier right-click shows nothing.
                _nodeContextMenu.Items[SearchInMailboxMenuItemName].Available = false;
                _nodeContextMenu.Items[SearchInFolderMenuItemName].Available = false;
                _nodeContextMenu.Items[SeparatorMenuItemName].Available = false;
                _nodeContextMenu.Items[CollapseMenuItemName].Available = false;
                _nodeContextMenu.Items[ClearMenuItemName].Available = false;
            }
            catch (Exception ex)
            {
                Log(LogType.logError, "NodeMouseClick Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Managing items visibililty of the tree's context menu
        /// </summary>
        /// <param name="node"> Selected node</param>
        private void SetContextMenuItemsVisibility(UGTreeNode node)
        {
            // If the clicked node is "Missing items" node
            if (node != null && node.IsFake)
            {
                // A fake node gets no menu items at all, not even collapse or clear.
                _nodeContextMenu.Items[SearchInMailboxMenuItemName].Available = false;
                _nodeContextMenu.Items[SearchInFolderMenuItemName].Available = false;
                _nodeContextMenu.Items[SeparatorMenuItemName].Available = false;
                _nodeContextMenu.Items[CollapseMenuItemName].Available = false;
                _nodeContextMenu.Items[ClearMenuItemName].Available = false;
                return;
            }

            //if clicked node is mailbox or folder        
            if (node != null && node.Parent!=null)
            {
                // Only non-root nodes reach this branch. The node is remembered here so that a
                // later search click acts on it.
                _nodeContextMenu.Items[SeparatorMenuItemName].Available = true;
                _rtSearchNode = node;
                if (UGController.IsEdbDllInited)
                {
                    //that is mailb
                    _nodeContextMenu.Items[SearchInMailboxMenuItemName].Available = (node.Parent.Parent == null);
                    // With the EDB library, a node whose parent is the root (node.Parent.Parent ==
                    // null) is a mailbox and gets the mailbox search item. Any deeper node gets
                    // the folder item instead. Either item is enabled only if the node or its
                    // subnodes hold items.
                    _nodeContextMenu.Items[SearchInMailboxMenuItemName].Enabled = node.HasItemsIncludeSubnodes();
                    _nodeContextMenu.Items[SearchInFolderMenuItemName].Available = !(node.Parent.Parent == null);
                    _nodeContextMenu.Items[SearchInFolderMenuItemName].Enabled = (node.HasItemsIncludeSubnodes() && !node.IsFake);
                }
                else // pst - only the folders search
                {
                    // Without the EDB library there is no mailbox level, so only the folder search
                    // item is shown, at every depth.
                    _nodeContextMenu.Items[SearchInMailboxMenuItemName].Available = false;
                    _nodeContextMenu.Items[SearchInMailboxMenuItemName].Enabled = false;
                    _nodeContextMenu.Items[SearchInFolderMenuItemName].Available = true;
                    _nodeContextMenu.Items[SearchInFolderMenuItemName].Enabled =( node.HasItemsIncludeSubnodes() && !node.IsFake);
                }
            }
            else
            {
                // The root node itself (no Parent) gets neither search item nor the separator.
                _nodeContextMenu.Items[SeparatorMenuItemName].Available = false;
                _nodeContextMenu.Items[SearchInMailboxMenuItemName].Available = false;
                _nodeContextMenu.Items[SearchInFolderMenuItemName].Available = false;
            }

            // Collapse and clear are offered for every non-fake node, root included.
            _nodeContextMenu.Items[CollapseMenuItemName].Available = true;
            if (!UGController.IsEdbDllInited)
            {
                // The text is swapped only when the EDB library is not loaded, and nothing here
                // switches it back to the mailbox wording.
                _nodeContextMenu.Items[CollapseMenuItemName].Text = Resources.UGTreeControl.CollapseAllFoldersText;
            }
            //If nodes collapsed - can be abailable to expand
            _nodeContextMenu.Items[CollapseMenuItemName].Enabled = NodeTree.ContainsCollapsedMailboxes();

            //Clear all menu item
            _nodeContextMenu.Items[ClearMenuItemName].Available = true;
            // This reads NodeTree.Nodes[0] without a count check, so with an empty tree it throws,
            // and NodeMouseClick's catch logs the error. The item is enabled when the root's state
            // image index is above zero.
            _nodeContextMenu.Items[ClearMenuItemName].Enabled = NodeTree.Nodes[0].StateImageIndex > 0;

            // This check runs last, so in a dialog tree it overrides whatever the search branches
            // set above.
            if (IsDialogTree)
            {
                _nodeContextMenu.Items[SeparatorMenuItemName].Available = false;
                _nodeContextMenu.Items[SearchInMailboxMenuItemName].Available = false;
                _nodeContextMenu.Items[SearchInFolderMenuItemName].Available = false;
            }
        }

        /// <summary>
        /// Initialize context menu for nodes
        /// </summary>
        public void InitializeNodeContextMenu()
        {
            //Search in mailboxes or folders
            var mailboxMenuItem = new ToolStripMenuItem(Resources.UGTreeControl.SearchInMailboxText)
            {
                Name = SearchInMailboxMenuItemName,
                Available = false
            };
            // Both search items share the NodeMenuItemClick handler, since the target node comes
            // from _rtSearchNode and not from which item was clicked.
            mailboxMenuItem.Click += NodeMenuItemClick;

            var folderMenuItem = new ToolStripMenuItem(Resources.UGTreeControl.SearchInFolderText)
            {
                Name = SearchInFolderMenuItemName,
                Available = false
            };
            folderMenuItem.Click += NodeMenuItemClick;

            var separator = new ToolStripSeparator() { Name = SeparatorMenuItemName, Available = false };

            var collapseMenuItem = new ToolStripMenuItem(Resources.UGTreeControl.CollapseAllMailboxesText)
            {
                Name = CollapseMenuItemName,
                Available = false
            };
            collapseMenuItem.Click += CollapseMenuItemClick;

            var clearMenuItem = new ToolStripMenuItem(Resources.UGTreeControl.ClearAllSelectionsText)
            {
                Name = ClearMenuItemName,
                Available = false
            };
            clearMenuItem.Click += ClearMenuItemClick;

            // Clearing first keeps the item names unique if this public method is called again,
            // because the name lookups assume one item per name.
            _nodeContextMenu.Items.Clear();
            _nodeContextMenu.Items.Add(mailboxMenuItem);
            _nodeContextMenu.Items.Add(folderMenuItem);
            _nodeContextMenu.Items.Add(separator);
            _nodeContextMenu.Items.Add(collapseMenuItem);
            _nodeContextMenu.Items.Add(clearMenuItem);
        }

        /// <summary>
        /// Publishes messages in accordance with pressed item of the node' context menu
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NodeMenuItemClick(object sender, System.EventArgs e)
        {
            try
            {
                // The order matters. The node is selected, _selectedNodes is rebuilt from it
                // alone, the subscribers get a copy of that set, and only then is advanced search
                // opened, so the search sees the new selection.
                NodeTree.SelectNode(_rtSearchNode, true);
                _selectedNodes.Clear();
                AddSelectedNodes(_rtSearchNode);
                mPublisher.Notify(UGCommand.SetSelectedNodes, new SetSelectedNodesParams(true, new List<UGTreeNode>(_selectedNodes)));
                mPublisher.Notify(UGCommand.ShowAdvancedSearchInDefaultLocation, true);
            } catch (Exception ex)
            {
                Log(LogType.logError, "NodeMenuItemClick Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void CollapseMenuItemClick(object sender, System.EventArgs e)
        {
            try
            {

                // Only direct children of the first root node are collapsed. Their own expanded
                // state is kept by TreeNode.Collapse, which collapses just the node it is called
                // on.
                if (NodeTree.Nodes.Count > 0)
                {
                    foreach (UGTreeNode node in NodeTree.Nodes[0].Nodes)
                    {
                        if (node.IsExpanded)
                        {
                           node.Collapse();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log(LogType.logError, "CollapseMenuItemClick Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void ClearMenuItemClick(object sender, System.EventArgs e)
        {
            try
            {
                if (NodeTree.Nodes.Count > 0)
                {
                    // Nothing happens when the root's state image index is 0. Otherwise
                    // NodeTree.SetNextState is called on the root, and the item's name and text
                    // call that action clearing all selections.
                    if(NodeTree.Nodes[0].StateImageIndex>0)
                        NodeTree.SetNextState(NodeTree.Nodes[0]);
                }
            }
            catch (Exception ex)
            {
                Log(LogType.logError, "ClearMenuItemClick Error: " + ex.Message + " " + ex.StackTrace);
            }
        }


        public void NodeTree_ItemDrag(object sender, ItemDragEventArgs e)
        {
            try
            {
                // Dragging is blocked while the publisher is in either parsing state.
                if (mPublisher.CurrentState == State.ST_PARSING || mPublisher.CurrentState == State.ST_PARSINGSAVING)
                {
                    return;
                }
                var draggedNode = ((UGTreeNode) e.Item);
                // A root node can be dragged only if it has children and its first child's id is
                // none of the three listed reserved values.
                if (draggedNode.Parent == null)
                {
                    if (draggedNode.Nodes.Count == 0 ||
                          ((BaseId) ((UGTreeNode) draggedNode.Nodes[0]).NodeInfo.Description).Id ==
                          0xFFFFFFFFFFFFFFFEUL ||
                          ((BaseId) ((UGTreeNode) draggedNode.Nodes[0]).NodeInfo.Description).Id ==
                          UInt64.MaxValue ||
                          ((BaseId) ((UGTreeNode) draggedNode.Nodes[0]).NodeInfo.Description).Id ==
                          0xFFFFFFFFFFFFFFFDUL)
                        return;
                }
                // A node carrying this id is never dragged, whatever its position in the tree.
                if (((BaseId) draggedNode.NodeInfo.Description).Id == 0xFFFFFFFFFFFFFFFDUL)
                {
                    return;
                }
                if (UGController.InitedDll == UGController.ProductsNames.DrSql)
                {
                    return;
                }

                // The drag also needs CanDrag, no standard export mode, and a root node in the
                // destination tree (the GetRootNode request for ControlOwned.Destination must be
                // non-null). The dragged node's own id must also not be one of the two listed
                // values.
                if (!CanDrag || mPublisher.StandardExportMode ||
                    mPublisher.Request(UGCommand.GetRootNode, null, ControlOwned.Destination.ToString()) == null ||
                    ((BaseId) draggedNode.NodeInfo.Description).Id == 0xFFFFFFFFFFFFFFFEUL
                    || ((BaseId) draggedNode.NodeInfo.Description).Id == UInt64.MaxValue)
                {
                    return;
                }
                // These handlers are detached because the dragged node is selected only for the
                // length of DoDragDrop. They would otherwise treat that temporary selection, and
                // the switch back, as a real selection or focus change.
                NodeTree.AfterSelect -= NodeTree_AfterSelect;
                NodeTree.GotFocus -= NodeTree_GotFocus;

                try
                {
                    var oldSelectedNode = (UGTreeNode)NodeTree.SelectedNode;
                    NodeTree.SelectedNode = (UGTreeNode)e.Item;                                       
                    // DoDragDrop blocks until the drop ends, and then the earlier selection is put
                    // back.
                    DoDragDrop(e.Item, DragDropEffects.Move);
                    NodeTree.SelectedNode = oldSelectedNode;
                }
                catch (Exception)
                {
                    // The handlers are reattached before the rethrow, so a failed drag does not
                    // leave the tree deaf to selection. The outer catch then logs the exception.
                    NodeTree.AfterSelect += NodeTree_AfterSelect;
                    NodeTree.GotFocus += NodeTree_GotFocus;
                    NodeTree.Invalidate();
                    throw;
                }
                NodeTree.AfterSelect += NodeTree_AfterSelect;
                NodeTree.GotFocus += NodeTree_GotFocus;            
                NodeTree.Invalidate();
            }
            catch (Exception ex)
            {
                Log(LogType.logError, "ItemDrag Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Checks the data object for present data
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NodeTree_DragEnter(object sender, DragEventArgs e)
        {
            try
            {
                // When drops are disabled the method returns without setting Effect, so Effect
                // keeps whatever value it already had.
                if(!CanDrop) return;
                // Only two payload types are accepted: a DragDropItemsStruct list or a single
                // UGTreeNode. Anything else is refused here.
                if (
                    !(e.Data.GetDataPresent(typeof(DragDropItemsStruct)) ||
                      (e.Data.GetDataPresent(typeof(UGTreeNode)))))
                {
                    e.Effect = DragDropEffects.None;
                }
            }
            catch (Exception ex)
            {
                Log(LogType.logError, "DragEnter Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Checks the data object for present data
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NodeTree_DragOver(object sender, DragEventArgs e)
        {
            try
            {
                if (!CanDrop) return;
                if (_previousNode != null)
                {
                    _previousNode.BackColor = SystemColors.HighlightText;
                    _previousNode.ForeColor = SystemColors.ControlText;
                }
                // The drag coordinates arrive in screen space and are converted to the tree's
                // client space before the node under the cursor is found.
                Point targetPoint = ((TreeView)sender).PointToClient(new Point(e.X, e.Y));
                var selectedNode = (UGTreeNode) NodeTree.GetNodeAt(targetPoint);
                // The node under the cursor may be null, for example over empty space.
                // CanDropInNode returns false for null, so the highlight lines are never reached
                // with a null node.
                if (CanDropInNode(selectedNode, NodeTree.TreeRootIdList, NodeTree.ServersIdList,e.Data))
                {
                    e.Effect = DragDropEffects.Move;
                    selectedNode.BackColor = SystemColors.Highlight;
                    selectedNode.ForeColor = SystemColors.HighlightText;
                }
                else
                    e.Effect = DragDropEffects.None;
                // This is stored even when the drop is refused or the node is null, so the next
                // reset only touches the node last under the cursor.
                _previousNode =  selectedNode;

                // TFS-296204: Out of Client screen scroll
                Point position = NodeTree.PointToClient(Cursor.Position);
                // Auto-scroll happens only within 20 pixels of the edges, and one line is scrolled
                // per DragOver event. The bottom test compares against NodeTree.Height, while the
                // top test compares against NodeTree.Top.
                if (position.Y + 20f > NodeTree.Height)
                {
                    Win32.SendMessage(NodeTree.Handle, 0x115, 1, 0); //0x115 = WM_VSCROLL. 1 = SB_LINEDOWN
                }
                else if (position.Y < NodeTree.Top + 20f)
                {
                    Win32.SendMessage(NodeTree.Handle, 0x115, 0, 0); //0x115 = WM_VSCROLL. 0 = SB_LINEUP
                }
            }
            catch (Exception ex)
            {
                Log(LogType.logError, "DragOver Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        public static bool CanDropInNode(UGTreeNode selectedNode, List<UInt64> rootNodes, List<UInt64> serversNodes, IDataObject data)
        {
            // isdraged is 0 for a DragDropItemsStruct payload, 1 for a UGTreeNode and -1 for
            // anything else. The DragDropItemsStruct check comes first, so a payload carrying both
            // types counts as 0.
            int isdraged                        = -1;
            if (data.GetDataPresent(typeof (DragDropItemsStruct)))
                isdraged = 0;
            else
            if (data.GetDataPresent(typeof(UGTreeNode)))
                isdraged = 1;
            if (selectedNode != null)
            {
                // Item payloads cannot land on a root id, while tree nodes can. For example, a
                // UGTreeNode dropped on a root returns true unless that root's id is also in
                // serversNodes, but a DragDropItemsStruct dropped on the same root returns false.
                // No payload may land on a server id.
                if (!rootNodes.Contains(((BaseId) selectedNode.NodeInfo.Description).Id) || (isdraged == 1))
                {
                    if ((isdraged != -1 &&
                         !serversNodes.Contains(((BaseId) selectedNode.NodeInfo.Description).Id)))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private void NodeTree_DragLeave(object sender, EventArgs e)
        {
            try
            {
                if (!CanDrop) return;
                if (_previousNode != null)
                {
                    // The highlight is removed when the cursor leaves the tree, but _previousNode
                    // is not reset, so the next DragOver repaints it once more.
                    _previousNode.BackColor = SystemColors.HighlightText;
                    _previousNode.ForeColor = SystemColors.ControlText;
                }
            }
            catch (Exception ex)
            {
                Log(LogType.logError, "DragLeave Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Drops the dragged data into the node under the cursor
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NodeTree_DragDrop(object sender, DragEventArgs e)
        {
            try
            {
                if (!CanDrop) return;
                if (_previousNode != null)
                {
                    _previousNode.BackColor = SystemColors.HighlightText;
                    _previousNode.ForeColor = SystemColors.ControlText;
                }
                // The highlight is cleared before this check, so a drop refused by the demo limits
                // still leaves the tree unhighlighted.
                if (mPublisher.CheckDemoLimitations())
                    return;
                Point targetPoint = ((TreeView)sender).PointToClient(new Point(e.X, e.Y));
                var selectedNode = (UGTreeNode) NodeTree.GetNodeAt(targetPoint);

                // The node under the cursor is passed as found, so it may be null when the drop
                // lands on empty space.
                DoDropInNode(selectedNode, e.Data);
            }
            catch (Exception ex)
            {
                Log(LogType.logError, "DragDrop Error: " + ex.Message + " " + ex.StackTrace);
            }
        }
    }
}
