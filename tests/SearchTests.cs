using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LordaRio.ServiceClasses;
using LordaRio.UI;
using LordaRio.UI.Common;
using LordaRio.UI.Controls;
using LordaRio.UI.UserControls;
using Xunit;

// The search jobs in the main window, from their controls, over the stand-in engine (tests/data/backend).
public class SearchTests
{
    // ServiceButtons.OpenFile(OpenFileParams) from the step after ProductManager.LastOpenDirectory (the integrity check).
    private static void Open(MainWindowHost host, string file)
    {
        UGController c = host.Controller;
        string main = ControlOwned.Main.ToString();
        c.ReInitClient("pelnerix"); // the engine the controller is created with under a licensed key (MainWindowHost names it after)
        Assert.True(c.InitNecessaryDlls(file));
        c.Notify(UGCommand.HideCtrl, "PageNavigation", main);
        c.Notify(UGCommand.ClearSearchPanel, null, main);
        c.Notify(UGCommand.OpenFile, file, main);
        c.Notify(UGCommand.ResetSearchControl, null, main);
        c.Init(file, false, UGController.ShowDeletedItemsMode.NonDeletedOnly, c.TimeZone, "");
        c.Notify(UGCommand.EnableTreeCheckBoxes, true, main);
        c.Notify(UGCommand.SetInitializingStatus, null, main);
        Assert.True(MainWindowHost.WaitFor(() => c.ParseDbIsCompleted));
    }

    private static UGTree MainTree(MainWindowHost host)
    {
        return host.Find<UGWorkspace>("workspaceMain").TreeControl.NodeTree;
    }

    private static UGTreeNode Child(TreeNode parent, string name)
    {
        return parent.Nodes.Cast<UGTreeNode>().First(n => n.NodeInfo.Name == name);
    }

    // The SQL database with a table selected in the tree: the search box is enabled once the table's keys came.
    private static UGSearchComboBox OpenSqlTable(MainWindowHost host, string table, string file = null, int tables = 2)
    {
        Open(host, file ?? TestHost.Data("sales.mdf"));
        UGTree tree = MainTree(host);
        Assert.True(MainWindowHost.WaitFor(() => tree.Nodes.Count > 0 && tree.Nodes[0].Nodes.Count == tables));
        tree.SelectedNode = Child(tree.Nodes[0], table);
        var box = host.Find<UGSearchComboBox>("cbSearch");
        Assert.True(MainWindowHost.WaitFor(() => box.Enabled));
        return box;
    }

    // The popup under the search box (Ctrl+F in the window: focus and show) with the SQL search tabs.
    private static Control SqlSearchForm(UGSearchComboBox box, string tab)
    {
        box.SearchFieldFocus();
        box.ShowAdvancedSearch();
        object searchControl = box.Query(UGCommand.GetSearchControl, null);
        var form = TestHost.Field<Control>(searchControl, "_sqlSearchControl");
        ((TabControl)form.Controls.Find("tabControl", true).Single()).SelectedTab = (TabPage)form.Controls.Find(tab, true).Single();
        return form;
    }

    private static Button SearchButton(Control form)
    {
        return form.Controls.Find("btSearch", true).Cast<Button>().Single(b => b.Visible);
    }

    private static List<T> All<T>(Control parent) where T : Control
    {
        return TestHost.Descendants(parent).OfType<T>().ToList();
    }

    private static Control SearchTab(MainWindowHost host, int id)
    {
        Control tab = null;
        Assert.True(MainWindowHost.WaitFor(() => (tab = (Control)host.Controller.Request(UGCommand.GetWorkspace, id)) != null));
        return tab;
    }

    // The rows the list of a search tab shows, its cells joined by "|".
    private static List<string> Rows(Control tab, int count)
    {
        UGList list = All<UGList>(tab).Single();
        MainWindowHost.WaitFor(() => list.Items.Count >= count);
        MainWindowHost.WaitFor(() => false, 0.5);
        return Enumerable.Range(0, list.Items.Count)
            .Select(i => string.Join("|", list.Items[i].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))).ToList();
    }

    // The found items of a mail search tab: "folder path: subject" per item, from the tab's tree.
    private static List<string> FoundItems(Control tab)
    {
        var found = new List<string>();
        Action<UGTreeNode, string> walk = null;
        walk = (node, path) =>
        {
            foreach (var item in node.NodeInfo.Items.Values)
                found.Add(path + ": " + item.Name);
            foreach (UGTreeNode child in node.Nodes)
                walk(child, path.Length == 0 ? child.NodeInfo.Name : path + "/" + child.NodeInfo.Name);
        };
        foreach (UGTreeNode root in All<UGTree>(tab).Single().Nodes)
            walk(root, "");
        found.Sort();
        return found;
    }

    private static void Type(UGSearchComboBox box, string text)
    {
        box.Controls.Find("tSearchQuery", true).Single().Text = text;
    }

    private static void ClickSearch(UGSearchComboBox box)
    {
        ((Button)box.Controls.Find("bStartSearch", true).Single()).PerformClick();
    }

    [Fact]
    public void QuickSearchInTheMailProductOpensTheMatchingItemsInASearchTab()
    {
        using (var host = new MainWindowHost())
        {
            Open(host, TestHost.Data("mail.edb"));
            var box = host.Find<UGSearchComboBox>("cbSearch");
            Assert.True(MainWindowHost.WaitFor(() => box.Enabled));

            Type(box, "quarterly");
            ClickSearch(box);

            Control tab = SearchTab(host, 1);
            Assert.True(MainWindowHost.WaitFor(() => tab.Parent.Text.EndsWith("(3)")));
            Assert.StartsWith("Search 1: quarterly", tab.Parent.Text);
            Assert.True(MainWindowHost.WaitFor(() => FoundItems(tab).Count == 3));
            Assert.Equal(new[] { "Alice Smith/Inbox: Quarterly report", "Alice Smith/Sent Items: Re: Quarterly report", "Bob Jones/Inbox: Re: Quarterly report" },
                         FoundItems(tab));

            var controls = TestHost.Field<List<Control>>(host.Controller, "Controls");
            Assert.Contains(tab, controls);
            tab.Parent.Dispose(); // the tab's page disposes the workspace as one of its controls
            Assert.DoesNotContain(tab, controls);
        }
    }

    [Fact]
    public void QuickSearchInTheSqlProductOpensTheMatchingRowsInASearchTab()
    {
        using (var host = new MainWindowHost())
        {
            UGSearchComboBox box = OpenSqlTable(host, "customers");
            SqlSearchForm(box, "tpStandard");

            Type(box, "3");
            ClickSearch(box);

            Control tab = SearchTab(host, 1);
            Assert.Equal("SQL search 1", tab.Parent.Text);
            Assert.Equal(new[] { "3|Carol White|Paris" }, Rows(tab, 1));
        }
    }

    [Fact]
    public void SqlQuerySearchSendsTheQueryAsOrOfAndGroupsAndOffersTheNextTokens()
    {
        using (var host = new MainWindowHost())
        {
            Control form = SqlSearchForm(OpenSqlTable(host, "customers"), "tpSql");
            var where = (RichTextBox)form.Controls.Find("tbWhere", true).Single();

            where.Text = "(city = 'Paris' OR city = 'Berlin') AND ci";
            where.SelectionStart = where.Text.Length;
            TestHost.Call(where, "OnKeyUp", new KeyEventArgs(Keys.I));
            Assert.True(((UGSqlQuerySearchControl)form.Controls.Find("sqlQuerySearchControl", true).Single()).AutoCompleteVisible);
            Assert.Equal("city", Application.OpenForms.OfType<TinyPG.Controls.SqlAutoComplete>().Single(f => f.Visible).WordList.SelectedItem);

            where.Text = "(city = 'Paris' OR city = 'Berlin') AND id <> 1";
            Assert.Equal("city = 'Paris' AND id < 1 OR city = 'Paris' AND id > 1 OR city = 'Berlin' AND id < 1 OR city = 'Berlin' AND id > 1",
                         host.Controller.SqlController.SimplifyQuery(where.Text));
            Assert.True(SearchButton(form).Enabled);
            SearchButton(form).PerformClick();

            Assert.Equal(new[] { "3|Carol White|Paris" }, Rows(SearchTab(host, 1), 1));
        }
    }

    [Fact]
    public void MalformedSqlQueryIsMarkedAndSendsNothing()
    {
        using (var host = new MainWindowHost())
        {
            Control form = SqlSearchForm(OpenSqlTable(host, "customers"), "tpSql");
            var where = form.Controls.Find("tbWhere", true).Single();

            where.Text = "city = 'Paris' AND";

            Assert.Equal(System.Drawing.Color.Red, where.ForeColor);
            Assert.False(SearchButton(form).Enabled);
            ((UGSqlQuerySearchControl)form.Controls.Find("sqlQuerySearchControl", true).Single()).StartSearch();
            MainWindowHost.WaitFor(() => false, 1);
            Assert.Equal(0, host.Controller.SqlController.SearchCounter);
            Assert.Null(host.Controller.Request(UGCommand.GetWorkspace, 1));
        }
    }

    [Fact]
    public void SimplifiedSearchBuildsItsQueryFromTheCheckedFields()
    {
        using (var host = new MainWindowHost())
        {
            Control form = SqlSearchForm(OpenSqlTable(host, "customers"), "tpStandard");
            ((RadioButton)form.Controls.Find("rbCustom", true).Single()).Checked = true;
            ((RadioButton)form.Controls.Find("rbAnd", true).Single()).Checked = true;
            List<SqlField> fields = All<SqlField>(form);
            SqlField name = fields.Single(f => f.FieldName == "name"), city = fields.Single(f => f.FieldName == "city");
            name.SetCheckState(true);
            name.ConditionIndex = SqlSearchController.Conditions.ConditionsList.IndexOf("LIKE");
            name.Value = "%e%";
            city.SetCheckState(true);
            city.Value = "Paris";

            SearchButton(form).PerformClick();

            Assert.Equal(new[] { "3|Carol White|Paris" }, Rows(SearchTab(host, 1), 1));
        }
    }

    [Fact]
    public void RelatedDataSearchFindsTheKeyAndTheRowsThatReferToIt()
    {
        using (var host = new MainWindowHost())
        {
            string file = Path.Combine(Path.GetTempPath(), "sales-notes.mdf");
            File.WriteAllText(file, File.ReadAllText(TestHost.Data("sales.mdf")) + "table: notes\ncolumn: id int key\nrow: 1\n");
            UGSearchComboBox box = OpenSqlTable(host, "customers", file, 3);
            Control form = SqlSearchForm(box, "tpRelated");
            Assert.Equal(new[] { "orders" }, All<SqlTableField>(form).Where(t => t.IsChecked).Select(t => t.Table.Name));
            All<SqlSimpleField>(form).Single().Value = "1";

            SearchButton(form).PerformClick();

            Control tab = SearchTab(host, 1);
            UGTree tree = All<UGTree>(tab).Single();
            Assert.True(MainWindowHost.WaitFor(() => tree.Nodes.Count == 2));
            Assert.Equal(new[] { "customers:1", "orders:2" },
                         tree.Nodes.Cast<UGTreeNode>().Select(n => n.NodeInfo.Name + ":" + n.NodeInfo.ObjectsCount).OrderBy(s => s));
            Assert.Equal("orders", ((UGTreeNode)tree.SelectedNode).NodeInfo.Name);
            Assert.Equal(new[] { "10|1|120.50|first order", "11|1|80.00|NULL" }, Rows(tab, 2));

            // the search tab keeps its related search: the form shown again on a table that has no foreign key, then on one that has
            var tabs = (TabControl)form.Controls.Find("tabControl", true).Single();
            foreach (string table in new[] { "notes", "customers" })
            {
                form.FindForm().Hide(); // the user clicked elsewhere
                MainTree(host).SelectedNode = Child(MainTree(host).Nodes[0], table);
                Assert.True(MainWindowHost.WaitFor(() => host.Controller.SqlController.SearchNode.Name == table));
                box.SearchFieldFocus();
                box.ShowAdvancedSearch();
                Assert.True(form.FindForm().Visible);
                Assert.Equal(table == "notes" ? "tpStandard" : "tpRelated", tabs.SelectedTab.Name);
            }
        }
    }

    private static ToolStripMenuItem MenuItem(MainWindowHost host, string name)
    {
        Func<ToolStripItemCollection, IEnumerable<ToolStripMenuItem>> all = null;
        all = items => items.OfType<ToolStripMenuItem>().SelectMany(i => new[] { i }.Concat(all(i.DropDownItems)));
        return all(host.Find<MenuStrip>("mainMenu1").Items).Single(i => i.Name == name);
    }

    [Fact]
    public void ExtendedSearchAndSearchInAttachmentsFromTheMainWindowReachHtmlBodiesAndAttachments()
    {
        using (var host = new MainWindowHost())
        {
            Assert.True(MenuItem(host, "mExtendedSearch").Checked);
            MenuItem(host, "mSearchByAttachments").PerformClick();
            Assert.True(MenuItem(host, "mSearchByAttachments").Checked);
            Open(host, TestHost.Data("mail.edb"));
            var box = host.Find<UGSearchComboBox>("cbSearch");
            Assert.True(MainWindowHost.WaitFor(() => box.Enabled));

            Type(box, "revenue");
            ClickSearch(box);
            Control inAttachment = SearchTab(host, 1);
            Assert.True(MainWindowHost.WaitFor(() => FoundItems(inAttachment).Count == 1));
            Type(box, "nothing");
            ClickSearch(box);
            Control inHtml = SearchTab(host, 2);
            Assert.True(MainWindowHost.WaitFor(() => FoundItems(inHtml).Count == 1));

            Assert.Equal(new[] { "Alice Smith/Inbox: Quarterly report" }, FoundItems(inAttachment));
            Assert.Equal(new[] { "Alice Smith/Inbox: Weekly newsletter" }, FoundItems(inHtml));
        }
    }

    [Fact]
    public void TheDebugWindowShowsTheParseTreeOfTheQuery()
    {
        string[] args = { "/debugmode" };
        UGStartup.ProcessCommandLine(ref args);
        try
        {
            using (var host = new MainWindowHost())
            {
                UGSearchComboBox box = OpenSqlTable(host, "customers");
                MenuItem(host, "mSqlSearchInfo").PerformClick();
                var debug = Application.OpenForms.OfType<LordaRio.UI.UserForms.SqlDebugForm>().Single(f => f.Visible);

                Type(box, "city = 'Paris' OR id <> 1");

                var tree = (TreeView)debug.Controls.Find("tvParseTree", true).Single();
                Func<TreeNodeCollection, string> shape = null;
                shape = nodes => string.Join(" ", nodes.Cast<TreeNode>().Select(n => n.Nodes.Count == 0 ? n.Text : n.Text + "(" + shape(n.Nodes) + ")"));
                Assert.Equal("Start(OrExpr(AndExpr(CompareExpr(city = 'Paris')) OR AndExpr(CompareExpr(id <> 1))) )", shape(tree.Nodes));
                ((RadioButton)debug.Controls.Find("rbBackendTree", true).Single()).Checked = true;
                Assert.Equal("Start(OrExpr(AndExpr(CompareExpr(city = 'Paris')) AndExpr(CompareExpr(id < 1)) AndExpr(CompareExpr(id > 1))))", shape(tree.Nodes));
                debug.Hide();
            }
        }
        finally
        {
            UGStartup.IsDebugMode = false;
        }
    }

    [Fact]
    public void TheFindBarOfTheItemPreviewHighlightsTheWordsFound()
    {
        using (var host = new MainWindowHost())
        {
            Open(host, TestHost.Data("mail.edb"));
            UGTree tree = MainTree(host);
            Child(tree.Nodes[0], "Alice Smith").Expand();
            Assert.True(MainWindowHost.WaitFor(() => Child(tree.Nodes[0], "Alice Smith").Nodes.Count == 3));
            tree.SelectedNode = Child(Child(tree.Nodes[0], "Alice Smith"), "Inbox");
            var workspace = host.Find<UGWorkspace>("workspaceMain");
            UGList list = All<UGList>(workspace).Single();
            Assert.True(MainWindowHost.WaitFor(() => list.ListItems.Count == 5 && list.VirtualListSize == 5));
            int index = list.ListItems.FindIndex(i => i.ItemInfo.Name == "Quarterly report");
            list.FocusedItem = list.Items[index];
            list.Items[index].Selected = true;
            var preview = (UGPreviewTab)workspace.Controls.Find("ugPreviewTab", true).First();
            Func<string, Control> field = name => preview.CurrentItemPreview.Controls.Find(name, true).Single();
            Assert.True(MainWindowHost.WaitFor(() => preview.CurrentItemPreview != null && field("tSubject").Text == "Quarterly report"));

            TestHost.Call(field("filterToggleButton"), "OnClick", EventArgs.Empty);
            var findBar = (belrara.src.UGNET.UserControls.FilterPanel)field("FilterPanel");
            Assert.True(findBar.Visible);
            findBar.FilterText.Text = "report";
            findBar.FilterButton.PerformClick();

            // the header's text boxes mark the words (Mono's RichTextBox keeps no background colour of the body's text)
            var words = (List<string>)field("tSubject").GetType().GetProperty("HighlightedWords").GetValue(field("tSubject"), null);
            Assert.Equal(new[] { "report" }, words);
        }
    }
}
