using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using AsyncClient;
using AsyncClient.DataTypes.Enums;
using LordaRio.ServiceClasses;
using LordaRio.UI.Common;
using LordaRio.UI.Controls;

namespace LordaRio.UI.UserForms
{
    /// <summary>
    /// Export of the checked SQL objects (tables with their rows, search results, other objects) into a database of
    /// a connected SQL Server; starts SqlInjectionController.
    /// </summary>
    public class SqlInjectionForm : Form
    {
        private const uint FirstObjectType = 257;
        private const uint LastObjectType = 266;
        private const int ScriptsTimeout = 60000;

        private readonly UGController _controller;
        private UGTreeNode _source;

        private Label lInfo;
        private Label lDatabase;
        private ComboBox cmbDatabases;
        private CheckBox cbSchemeOnly;
        private CheckBox cbOriginal;
        private CheckBox cbUnselect;
        private Label lError;
        private Button btExport;
        private Button btCancel;

        public SqlInjectionForm(UGController controller)
        {
            InitializeComponent();
            _controller = controller;
            InitializeStrings();
            BackColor = Resources.Colors.FormBackColor;
            ForeColor = Resources.Colors.FontColor;
            btExport.BackColor = btCancel.BackColor = Resources.Colors.ButtonBackColor;
        }

        /// <summary>
        /// Source tree root and the nodes of the destination tree (SQL Servers with their databases).
        /// </summary>
        public void Initialize(UGTreeNode source, TreeNodeCollection destinationNodes)
        {
            _source = source;
            cmbDatabases.Items.Clear();
            foreach (TreeNode server in destinationNodes)
            {
                foreach (TreeNode node in server.Nodes)
                {
                    var database = node as UGTreeNode;
                    if (database != null && !database.IsFake && database.NodeInfo.ObjectSource == ObjectSourcesTypes.OST_EDB3)
                        cmbDatabases.Items.Add(new DatabaseItem(database, server.Text));
                }
            }
            if (cmbDatabases.Items.Count > 0)
                cmbDatabases.SelectedIndex = 0;
            cbUnselect.Checked = _controller.UnselectSuccessfullyExportedItems;
            var objects = CollectObjects(source, new List<UGTreeNode>());
            lError.Text = cmbDatabases.Items.Count == 0 ? GetString("NoDatabase") : objects.Count == 0 ? GetString("NothingChecked") : "";
            btExport.Enabled = cmbDatabases.Items.Count > 0 && objects.Count > 0;
        }

        private static string GetString(string path)
        {
            return ProductManager.ReadResource("App/Strings/SqlInjectionForm/" + path);
        }

        private void InitializeStrings()
        {
            Text = GetString("Caption");
            lInfo.Text = GetString("Info");
            lDatabase.Text = GetString("Database");
            cbSchemeOnly.Text = GetString("SchemeOnly");
            cbOriginal.Text = GetString("Original");
            cbUnselect.Text = ProductManager.ReadResource("App/Strings/StandardInjectionForm/UnselectSuccessfullyExportedItems");
            btExport.Text = GetString("Export");
            btCancel.Text = Resources.Dialogs.Cancel;
        }

        private static bool IsObject(UGTreeNode node)
        {
            var type = node.NodeInfo.Description.obj_id.Type;
            return type >= FirstObjectType && type <= LastObjectType;
        }

        /// <summary>
        /// The checked objects under a node; checked nodes that hold none go into emptyNodes.
        /// </summary>
        private static List<UGTreeNode> CollectObjects(UGTreeNode node, List<UGTreeNode> emptyNodes)
        {
            var objects = new List<UGTreeNode>();
            if (node == null || node.IsFake || node.StateImageIndex == 0)
                return objects;
            if (IsObject(node))
            {
                objects.Add(node);
                return objects;
            }
            foreach (TreeNode child in node.Nodes)
                objects.AddRange(CollectObjects(child as UGTreeNode, emptyNodes));
            if (objects.Count == 0 && node.StateImageIndex == 1)
                emptyNodes.Add(node);
            return objects;
        }

        /// <summary>
        /// The object's name as the SQL injector takes it, [schema].[name]; names without a schema are in dbo.
        /// </summary>
        private static string FullName(UGTreeNode node)
        {
            var name = node.NodeInfo.Name;
            return name.StartsWith("[") ? name : "[dbo].[" + name.Replace("]", "]]") + "]";
        }

        private void btExport_Click(object sender, EventArgs e)
        {
            var database = (DatabaseItem)cmbDatabases.SelectedItem;
            var schemeOnly = cbSchemeOnly.Checked;
            var original = cbOriginal.Checked;
            var unselect = cbUnselect.Checked;
            _controller.UnselectSuccessfullyExportedItems = unselect;

            var emptyNodes = new List<UGTreeNode>();
            var objects = CollectObjects(_source, emptyNodes);
            var injectionList = new List<SqlInjectionController.InjectionNodeStruct>();
            foreach (var node in objects)
            {
                injectionList.Add(new SqlInjectionController.InjectionNodeStruct
                {
                    SourceNode = node,
                    DestinationNode = database.Node,
                    SchemeOnly = schemeOnly,
                    IsOriginal = original && SqlInjectionController.IsTableOrSearch(node),
                    OriginalTableName = FullName(node),
                    ObjectNewName = FullName(node),
                    UnselectSuccessfullyExportedItems = unselect
                });
            }
            var thread = new Thread(() =>
            {
                FetchCreationScripts(objects);
                _controller.SqlInjectionController.StartSqlInjection(injectionList, new List<UGTreeNode>(), unselect ? emptyNodes : null);
            }) { Name = "SqlInjectionStart", IsBackground = true };
            thread.Start();
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// The engine gives the creation scripts of the objects that have none yet.
        /// </summary>
        private void FetchCreationScripts(List<UGTreeNode> objects)
        {
            var waiting = objects.FindAll(n => string.IsNullOrEmpty(n.SqlScript));
            if (waiting.Count == 0)
                return;
            using (var done = new ManualResetEvent(false))
            {
                UGController.OnGotCreationScriptDelegate handler = (id, script) =>
                {
                    lock (waiting)
                    {
                        var node = waiting.Find(n => n.EqualsId(id));
                        if (node != null)
                        {
                            node.NodeInfo.PreviewText = script;
                            waiting.Remove(node);
                            if (waiting.Count == 0)
                                done.Set();
                        }
                    }
                    return QueryState.Completed;
                };
                _controller.GotCreationScript += handler;
                foreach (var node in waiting.ToArray())
                    _controller.GetSqlCreationScript(node.NodeInfo.Description.obj_id);
                if (!done.WaitOne(ScriptsTimeout))
                    Logger.Log(LogType.Error, "[SqlInjectionForm]Creation scripts not received: " + waiting.Count);
                _controller.GotCreationScript -= handler;
            }
        }

        private void InitializeComponent()
        {
            lInfo = new Label { AutoSize = true, MaximumSize = new Size(360, 0), Location = new Point(12, 12) };
            lDatabase = new Label { AutoSize = true, Location = new Point(12, 60) };
            cmbDatabases = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(12, 78), Size = new Size(360, 21), TabIndex = 0 };
            cbSchemeOnly = new CheckBox { AutoSize = true, Location = new Point(12, 110), TabIndex = 1 };
            cbOriginal = new CheckBox { AutoSize = true, Location = new Point(12, 134), TabIndex = 2 };
            cbUnselect = new CheckBox { AutoSize = true, Location = new Point(12, 158), TabIndex = 3 };
            lError = new Label { AutoSize = true, MaximumSize = new Size(360, 0), ForeColor = Color.Red, Location = new Point(12, 184) };
            btExport = new Button { Location = new Point(216, 212), Size = new Size(75, 23), TabIndex = 4 };
            btCancel = new Button { DialogResult = DialogResult.Cancel, Location = new Point(297, 212), Size = new Size(75, 23), TabIndex = 5 };
            btExport.Click += btExport_Click;
            cbOriginal.CheckedChanged += (sender, e) => cbSchemeOnly.Enabled = !cbOriginal.Checked;

            SuspendLayout();
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(384, 247);
            Controls.AddRange(new Control[] { lInfo, lDatabase, cmbDatabases, cbSchemeOnly, cbOriginal, cbUnselect, lError, btExport, btCancel });
            AcceptButton = btExport;
            CancelButton = btCancel;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Name = "SqlInjectionForm";
            ResumeLayout(false);
            PerformLayout();
        }

        private class DatabaseItem
        {
            public DatabaseItem(UGTreeNode node, string server)
            {
                Node = node;
                Server = server;
            }

            public UGTreeNode Node { get; private set; }

            private string Server { get; set; }

            public override string ToString()
            {
                return Node.NodeInfo.Name + " (" + Server + ")";
            }
        }
    }
}
