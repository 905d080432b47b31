using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.DirectoryServices;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AsyncClient.DataTypes.Enums;
using AsyncClient.DataTypes.Full;
using Control = System.Windows.Forms.Control;
using FileInfo = AsyncClient.DataTypes.Full.FileInfo;
using injector.ExchangeWebServices;
using LordaRio.ServiceClasses;
using LordaRio.UI;
using LordaRio.UI.Common;
using LordaRio.UI.Controls;
using LordaRio.UI.UserControls;
using LordaRio.UI.UserForms;
using Xunit;

// Preview, save and injection: the main window's forms and controls, through UGController, the injectors and UGClient,
// on the stand-ins (engine, Exchange with its directory, SQL Server). The machine is made a member of the stand-in domain
// as in ExchangeTests (hosts file, domain name).
public class PreviewInjectionTests
{
    const string Domain = "pelnerix.test";
    const string Exchange = "exchange." + Domain;
    const string Password = "P@ssw0rd";

    static PreviewInjectionTests()
    {
        TestHost.PointToLocalhost(Exchange, injector.eswrapper.O365Wrapper.O365Host);
        File.WriteAllText("/proc/sys/kernel/domainname", Domain);
    }

    /// <summary>
    /// The SQL Server stand-in on a free port with the databases (as SqlServerTests starts it); host is the server name to type.
    /// </summary>
    static Process StartSql(out string host, params string[] databases)
    {
        string standIn = Path.Combine(TestHost.BinDir, "SqlServerStandIn.exe");
        Process server = Process.Start(new ProcessStartInfo("mono", "\"" + standIn + "\" --port 0 --sa-password " + Password)
        {
            UseShellExecute = false,
            RedirectStandardOutput = true
        });
        string ready = server.StandardOutput.ReadLine();
        host = ready.Substring(ready.LastIndexOf(' ') + 1);
        foreach (string database in databases)
            using (var connection = new SqlConnection("Data Source=" + host + ";User ID=sa;Password=" + Password + ";Pooling=false"))
            {
                connection.Open();
                new SqlCommand("CREATE DATABASE [" + database + "]", connection).ExecuteNonQuery();
            }
        return server;
    }

    static ExchangeServer StartExchange(out Mailbox alice, string host = Exchange)
    {
        DirectoryStore.Reset(Domain, Exchange, Domain);
        DirectoryStore.AddExchangeServer("exchange", 16385);
        ExchangeServer server = ExchangeServer.Start(host);
        alice = server.AddMailbox("alice", Password, "alice@" + Domain);
        return server;
    }

    static string TempDir()
    {
        return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "preview-" + Guid.NewGuid().ToString("N"))).FullName;
    }

    /// <summary>
    /// mail.edb with Alice's mailbox marked as the stand-in Exchange mailbox (its GUID) of an Exchange 2016 database.
    /// </summary>
    static string MailOf(Mailbox alice)
    {
        string dir = TempDir();
        string text = File.ReadAllText(TestHost.Data("mail.edb")).Replace("mailbox: Alice Smith\n", "mailbox: Alice Smith\nguid: " + alice.Guid + "\n");
        File.WriteAllText(Path.Combine(dir, "mail.edb"), text.Replace("#standin-mail\n", "#standin-mail\nversion: 2016\n"));
        return Path.Combine(dir, "mail.edb");
    }

    // Answers the next ConnectEsForm with the Exchange stand-in and the mailbox's account.
    static void WhenConnectShown(Mailbox mailbox)
    {
        MainWindowHost.WhenShown<ConnectEsForm>(form =>
        {
            TestHost.Field<CheckBox>(form, "cbUseCurUser").Checked = false;
            TestHost.Field<TextBox>(form, "tbHost").Text = Exchange;
            TestHost.Field<TextBox>(form, "tbUserName").Text = mailbox.Smtp;
            TestHost.Field<TextBox>(form, "tbPassword").Text = Password;
            TestHost.Field<Button>(form, "btConnect").PerformClick();
        });
    }

    static void ConnectExchange(MainWindowHost host, Mailbox mailbox)
    {
        WhenConnectShown(mailbox);
        host.Menu("mAttachToEs").PerformClick();
        Assert.True(MainWindowHost.WaitFor(() => Destination(host).Nodes.Count == 1 && Destination(host).Nodes[0].Nodes.Count == 1));
    }

    static void ConnectSql(MainWindowHost host, string server, string database)
    {
        MainWindowHost.WhenShown<ConnectSqlForm>(form =>
        {
            TestHost.Field<ComboBox>(form, "cmbHostsList").Text = server;
            TestHost.Field<CheckBox>(form, "cbUseCurUser").Checked = false;
            TestHost.Field<TextBox>(form, "tbUserName").Text = "sa";
            TestHost.Field<TextBox>(form, "tbPassword").Text = Password;
            TestHost.Field<ComboBox>(form, "cmbDatabases").Text = database;
            TestHost.Field<Button>(form, "btConnect").PerformClick();
        });
        host.Menu("mAttachToSqlServer").PerformClick();
        Assert.True(MainWindowHost.WaitFor(() => Destination(host).Nodes.Count == 1 && Destination(host).Nodes[0].Nodes.Count == 1));
    }

    static object Scalar(string server, string database, string sql)
    {
        using (var connection = new SqlConnection("Data Source=" + server + ";User ID=sa;Password=" + Password + ";Initial Catalog=" + database + ";Pooling=false"))
        {
            connection.Open();
            return new SqlCommand(sql, connection).ExecuteScalar();
        }
    }

    /// <summary>
    /// A node of a tree by its path of names, expanding the nodes on the way (not the node itself).
    /// </summary>
    static UGTreeNode Node(TreeView tree, params string[] path)
    {
        TreeNodeCollection nodes = tree.Nodes;
        TreeNode node = null;
        foreach (string name in path)
        {
            Func<TreeNode, bool> named = n => n.Text == name || ((UGTreeNode)n).NodeInfo.Name == name;
            if (node != null)
                node.Expand();
            Assert.True(MainWindowHost.WaitFor(() => nodes.Cast<TreeNode>().Any(named)), name);
            node = nodes.Cast<TreeNode>().First(named);
            nodes = node.Nodes;
        }
        return (UGTreeNode)node;
    }

    /// <summary>
    /// Selects a folder of the main tree and waits for its items in the list.
    /// </summary>
    static UGList List(MainWindowHost host, params string[] path)
    {
        UGTree tree = host.Find<UGWorkspace>("workspaceMain").TreeControl.NodeTree;
        UGTreeNode folder = Node(tree, new[] { tree.Nodes[0].Text }.Concat(path).ToArray());
        tree.SelectedNode = folder;
        UGList list = host.Find<UGWorkspace>("workspaceMain").Controls.Find("ItemList", true).OfType<UGList>().First();
        Assert.True(MainWindowHost.WaitFor(() => folder.ItemsCountGot && list.ListItems.Count == folder.TotalItemsCount && list.ListItems.Count > 0 && list.VirtualListSize == list.ListItems.Count));
        return list;
    }

    /// <summary>
    /// ServiceButtons.OpenFile(OpenFileParams) from the step after ProductManager.LastOpenDirectory (the integrity check).
    /// </summary>
    static void Open(MainWindowHost host, string file)
    {
        UGController c = host.Controller;
        c.ShowCloseDialog = false;
        string main = ControlOwned.Main.ToString();
        c.ReInitClient(UGController.InitedDll.ToString().ToLower());
        Assert.True(c.InitNecessaryDlls(file));
        c.Notify(UGCommand.OpenFile, file, main);
        c.Init(file, false, UGController.ShowDeletedItemsMode.NonDeletedOnly, c.TimeZone, "");
        c.Notify(UGCommand.EnableTreeCheckBoxes, true, main);
        UGTree tree = host.Find<UGWorkspace>("workspaceMain").TreeControl.NodeTree;
        Assert.True(MainWindowHost.WaitFor(() => tree.Nodes.Count > 0 && tree.Nodes[0].Nodes.Count > 0 && c.CurrentState == State.ST_NONE));
    }

    /// <summary>
    /// The text of the message panel.
    /// </summary>
    static string Messages(MainWindowHost host)
    {
        Control panel = host.Find<UGMessageControl>("ugMessageControl1");
        while (!(panel is RichTextBox))
            panel = panel.Controls.Cast<Control>().Last();
        return panel.Text;
    }

    static UGTree Destination(MainWindowHost host)
    {
        return host.Find<UGWorkspace>("workspaceDestination").TreeControl.NodeTree;
    }

    /// <summary>
    /// Selects an item of the list as a click does (focus, then selection) and waits for its preview.
    /// </summary>
    static UGPreviewTab Preview(MainWindowHost host, UGList list, string subject)
    {
        var preview = (UGPreviewTab)host.Find<UGWorkspace>("workspaceMain").Controls.Find("ugPreviewTab", true).First();
        int index = list.ListItems.FindIndex(i => i.ItemInfo.Name == subject);
        list.FocusedItem = list.Items[index];
        list.Items[index].Selected = true;
        Assert.True(MainWindowHost.WaitFor(() => preview.CurrentItemPreview != null && TestHost.Field<TextBoxBase>(preview.CurrentItemPreview, "tSubject").Text == subject));
        return preview;
    }

    /// <summary>
    /// Shown, of some size, and its window mapped on the X server, up to the tab page.
    /// </summary>
    static bool OnScreen(Control control, Control page)
    {
        Type hwnd = typeof(Control).Assembly.GetType("System.Windows.Forms.Hwnd"); // Mono's window of a control
        for (; control != page; control = control.Parent)
        {
            object window = TestHost.Call(hwnd, "ObjectFromHandle", control.Handle);
            if (!control.Visible || control.Width <= 0 || control.Height <= 0 || !TestHost.Field<bool>(window, "mapped"))
                return false;
        }
        return true;
    }

    static string[] Tabs(UGPreviewTab preview)
    {
        return preview.GetTabControl().TabPages.Cast<TabPage>().Select(p => p.Text).ToArray();
    }

    static string FindText(Control parent, string part)
    {
        return TestHost.Descendants(parent).OfType<RichTextBox>().FirstOrDefault(c => c.Text.Contains(part))?.Text;
    }

    /// <summary>
    /// ServiceButtons.SaveFile after CheckDemoLimitations: the save dialog (it asks for the folder and, for PST, the format; its
    /// last step stores the folder through ProductManager.LastSaveDirectory, the integrity check), then the recovery of the checked items.
    /// </summary>
    static void Save(MainWindowHost host, string folder, bool ansi)
    {
        var buttons = host.Find<ServiceButtons>("serviceButtons1");
        UGController c = host.Controller;
        MainWindowHost.WhenShown<UGFolderBrowser>(dialog =>
        {
            TestHost.Field<TextBox>(dialog, "_path").Text = folder;
            TestHost.Field<RadioButton>(dialog, ansi ? "_ansi" : "_unicode").Checked = true;
            TestHost.Field<Button>(dialog, "_ok").PerformClick();
        });
        var check = Assert.Throws<TargetInvocationException>(() => typeof(ServiceButtons).GetMethod("ShowSaveFileDialog", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(buttons, null));
        Assert.Contains("LastSaveDirectory", check.InnerException.StackTrace);

        var rn = new Recover { Fname = folder, Items = new List<ObjId>() };
        UGController.SetEncoding(ref rn, c);
        var co = (ControlOwned)c.Request(UGCommand.GetActivePageControlOwned);
        c.Notify(UGCommand.GetCheckedElementsForRecover, rn, co.ToString());
        c.CurrentState = State.ST_SAVING;
        c.Notify(UGCommand.ReInitProgress);
        c.RecoveryControlOwned = co;
        c.OnProgressExChanged(new ProgressEx { Action = "Initializing" });
        c.Recover(rn);
    }

    [Fact]
    public void ConnectToExchangeShowsTheMailboxReportsWrongCredentialsAndReopensTheSavedConnection()
    {
        Mailbox alice;
        StartExchange(out alice);
        using (var host = new MainWindowHost())
        {
            Open(host, TestHost.Data("mail.edb"));
            string error = null;
            MainWindowHost.WhenShown<ConnectEsForm>(form =>
            {
                TestHost.Field<CheckBox>(form, "cbUseCurUser").Checked = false;
                TestHost.Field<TextBox>(form, "tbHost").Text = Exchange;
                TestHost.Field<TextBox>(form, "tbUserName").Text = alice.Smtp;
                TestHost.Field<TextBox>(form, "tbPassword").Text = "wrong";
                TestHost.Field<Button>(form, "btConnect").PerformClick();
                MainWindowHost.WaitFor(() => TestHost.Field<Label>(form, "lError").Text.Length > 0);
                error = TestHost.Field<Label>(form, "lError").Text;
                TestHost.Field<CheckBox>(form, "cbSavePassword").Checked = true;
                TestHost.Field<TextBox>(form, "tbPassword").Text = Password;
                TestHost.Field<Button>(form, "btConnect").PerformClick();
            });
            host.Menu("mAttachToEs").PerformClick();

            Assert.StartsWith("The login failed", error);
            UGTree destination = Destination(host);
            Assert.True(MainWindowHost.WaitFor(() => destination.Nodes.Count == 1 && destination.Nodes[0].Nodes.Count == 1));
            Assert.Equal(Exchange, destination.Nodes[0].Text);
            Assert.Equal(alice.Smtp, destination.Nodes[0].Nodes[0].Text);

            var saved = host.Menu("mRecentConnections").DropDownItems.OfType<ToolStripMenuItem>().Single(i => i.Tag is ConnectInfo);
            Assert.Equal(Exchange, ((ConnectInfo)saved.Tag).Host);
            var connected = host.Menu("mNewConnection").DropDownItems.OfType<ToolStripMenuItem>().Single(i => i.Tag is ConnectInfo);
            connected.DropDownItems[1].PerformClick();
            Assert.True(MainWindowHost.WaitFor(() => destination.Nodes.Count == 0 || destination.Nodes[0].Nodes.Count == 0));
            saved.DropDownItems[0].PerformClick();
            Assert.True(MainWindowHost.WaitFor(() => destination.Nodes.Count == 1 && destination.Nodes[0].Nodes.Count == 1));

            // opening another mail file asks first whether to leave the Exchange server
            string question = null;
            MainWindowHost.WhenShown<UGYesNoForm>(d => { question = TestHost.Field<Label>(d, "_simpleLabel").Text; d.Close(); });
            host.Find<ServiceButtons>("serviceButtons1").OpenFile(TestHost.Data("mail.edb"), false);
            Assert.Contains("disconnect from the Exchange server", question);
        }
    }

    [Fact]
    public void ConnectToOffice365BrowsesTheMailboxThroughItsOwnInjector()
    {
        Mailbox alice;
        StartExchange(out alice, injector.eswrapper.O365Wrapper.O365Host);
        using (var host = new MainWindowHost())
        {
            Open(host, TestHost.Data("mail.edb"));
            string error = null;
            MainWindowHost.WhenShown<ConnectO365Form>(form =>
            {
                TestHost.Field<TextBox>(form, "tbUserName").Text = alice.Smtp;
                TestHost.Field<TextBox>(form, "tbPassword").Text = Password;
                TestHost.Field<Button>(form, "btConnect").PerformClick();
                MainWindowHost.WaitFor(() => !form.Visible || TestHost.Field<Label>(form, "lError").Text.Length > 0);
                error = TestHost.Field<Label>(form, "lError").Text;
            });
            host.Menu("mAttachToO365").PerformClick();
            Assert.Equal("", error);

            UGTree destination = Destination(host);
            Assert.True(MainWindowHost.WaitFor(() => destination.Nodes.Count == 1 && destination.Nodes[0].Nodes.Count == 1));
            Assert.Equal("Office 365", destination.Nodes[0].Text);
            var mailbox = (UGTreeNode)destination.Nodes[0].Nodes[0];
            Assert.Equal(ObjectSourcesTypes.OST_O365, mailbox.NodeInfo.ObjectSource);
            mailbox.Expand();
            Assert.True(MainWindowHost.WaitFor(() => mailbox.Nodes.Cast<TreeNode>().Any(n => n.Text == "Inbox")));
        }
    }

    [Fact]
    public void ConnectToSqlServerListsTheDatabasesReportsWrongCredentialsAndShowsTheServer()
    {
        string server;
        using (Process sql = StartSql(out server, "Sales", "Archive"))
        using (var host = new MainWindowHost())
        {
            try
            {
                Open(host, TestHost.Data("sales.mdf"));
                string[] databases = null;
                string error = null;
                MainWindowHost.WhenShown<ConnectSqlForm>(form =>
                {
                    TestHost.Field<ComboBox>(form, "cmbHostsList").Text = server;
                    TestHost.Field<CheckBox>(form, "cbUseCurUser").Checked = false;
                    TestHost.Field<TextBox>(form, "tbUserName").Text = "sa";
                    TestHost.Field<TextBox>(form, "tbPassword").Text = Password;
                    var list = TestHost.Field<ComboBox>(form, "cmbDatabases");
                    TestHost.Field<Button>(form, "btRefreshDatabases").PerformClick();
                    MainWindowHost.WaitFor(() => list.Items.Count > 0);
                    databases = list.Items.Cast<object>().Select(d => d.ToString()).OrderBy(d => d).ToArray();
                    list.Text = "Sales";
                    TestHost.Field<TextBox>(form, "tbPassword").Text = "wrong";
                    TestHost.Field<Button>(form, "btConnect").PerformClick();
                    MainWindowHost.WaitFor(() => TestHost.Field<Label>(form, "lError").Text.Length > 0);
                    error = TestHost.Field<Label>(form, "lError").Text;
                    TestHost.Field<TextBox>(form, "tbPassword").Text = Password;
                    TestHost.Field<Button>(form, "btConnect").PerformClick();
                });
                host.Menu("mAttachToSqlServer").PerformClick();

                Assert.Equal(new[] { "Archive", "Sales" }, databases);
                Assert.Contains("login", error, StringComparison.OrdinalIgnoreCase);
                UGTree destination = Destination(host);
                Assert.True(MainWindowHost.WaitFor(() => destination.Nodes.Count == 1 && destination.Nodes[0].Nodes.Count == 1));
                Assert.Equal(server, destination.Nodes[0].Text);
                Assert.Equal("Sales", destination.Nodes[0].Nodes[0].Text);
            }
            finally
            {
                sql.Kill();
            }
        }
    }

    [Fact]
    public void SaveToExchangeThroughTheDestinationDialogCreatesTheCheckedFolderWithItsItems()
    {
        Mailbox alice;
        StartExchange(out alice);
        using (var host = new MainWindowHost())
        {
            Open(host, MailOf(alice));
            ConnectExchange(host, alice);
            UGTree source = host.Find<UGWorkspace>("workspaceMain").TreeControl.NodeTree;
            source.SetNextState(Node(source, source.Nodes[0].Text, "Alice Smith", "Inbox"));
            MainWindowHost.WhenShown<Form>(dialog =>
            {
                UGTree tree = TestHost.Field<UGTreeControl>(host.Form, "_destinationDialogTree").NodeTree;
                tree.SelectedNode = Node(tree, Exchange, alice.Smtp, "Inbox");
                TestHost.Field<Button>(dialog, "_bOk").PerformClick();
            }, "DialogTreeForm");

            // ServiceButtons.SaveToEs after CheckDemoLimitations
            host.Controller.Notify(UGCommand.ShowTreeDialog, null, ControlOwned.Destination.ToString());

            Assert.True(MainWindowHost.WaitFor(() => !host.Controller.IsInjection && alice.Children(alice.Folder(DistinguishedFolderIdNameType.inbox)).Count > 0));
            StoredFolder inbox = alice.Children(alice.Folder(DistinguishedFolderIdNameType.inbox)).Single();
            Assert.Equal("Inbox", inbox.DisplayName);
            Assert.Equal(5, inbox.Items.Count);
            Assert.Contains(inbox.Items, i => i.Subject == "Holiday photos" && i.Attachments.Single().Name == "beach.png");
            Assert.Equal("Project kickoff", alice.Children(inbox).Single().Items.Single().Subject);
            Assert.True(MainWindowHost.WaitFor(() => Messages(host).Contains("Export finished: 2 folder(s) and 6 item(s) were created.")), Messages(host));
            Assert.Empty(host.Controller.FailedIdList);
            Assert.DoesNotContain("could not be exported", Messages(host));
        }
    }

    [Fact]
    public void DraggedItemsAndFoldersAreCreatedInTheDestinationFolder()
    {
        Mailbox alice;
        StartExchange(out alice);
        using (var host = new MainWindowHost())
        {
            Open(host, MailOf(alice));
            ConnectExchange(host, alice);
            UGList list = List(host, "Alice Smith", "Inbox");
            var items = list.ListItems.Where(i => i.ItemInfo.Name == "Quarterly report" || i.ItemInfo.Name == "Budget approved")
                .Select(i => i.ItemInfo.Description.obj_id).ToList();
            UGTreeControl destination = host.Find<UGWorkspace>("workspaceDestination").TreeControl;
            UGTreeNode inbox = Node(destination.NodeTree, Exchange, alice.Smtp, "Inbox");
            MethodInfo drop = typeof(UGTreeControl).GetMethod("DoDropInNode", BindingFlags.NonPublic | BindingFlags.Instance);
            UGTree source = host.Find<UGWorkspace>("workspaceMain").TreeControl.NodeTree;

            // UGTreeControl.NodeTree_DragDrop after CheckDemoLimitations: items from the list, then a folder from the tree
            drop.Invoke(destination, new object[] { inbox, new DataObject(new DragDropItemsStruct(items, Node(source, source.Nodes[0].Text, "Alice Smith"))) });
            Assert.True(MainWindowHost.WaitFor(() => alice.Folder(DistinguishedFolderIdNameType.inbox).Items.Count == 2 && !host.Controller.IsInjection),
                "inbox: " + string.Join(", ", alice.Folder(DistinguishedFolderIdNameType.inbox).Items.Select(i => i.Subject)) + (host.Controller.IsInjection ? " (injecting)" : ""));
            drop.Invoke(destination, new object[] { inbox, new DataObject(Node(source, source.Nodes[0].Text, "Alice Smith", "Sent Items")) });

            Assert.True(MainWindowHost.WaitFor(() => alice.Children(alice.Folder(DistinguishedFolderIdNameType.inbox)).Count == 1 && !host.Controller.IsInjection));
            Assert.Equal(new[] { "Budget approved", "Quarterly report" }, alice.Folder(DistinguishedFolderIdNameType.inbox).Items.Select(i => i.Subject).OrderBy(n => n));
            StoredFolder sent = alice.Children(alice.Folder(DistinguishedFolderIdNameType.inbox)).Single();
            Assert.Equal("Sent Items", sent.DisplayName);
            Assert.Equal("Re: Quarterly report", sent.Items.Single().Subject);
            Assert.Empty(host.Controller.FailedIdList);
            Assert.DoesNotContain("could not be exported", Messages(host));
            Assert.Equal(3, host.Controller.CreatedObjectsIdsList[Node(destination.NodeTree, Exchange, alice.Smtp).NodeInfo.Description.obj_id].Count); // AddCreatedObject, by mailbox

            // a destination deleted on the server meanwhile refuses the item: it is reported
            UGTreeNode gone = Node(destination.NodeTree, Exchange, alice.Smtp, "Inbox", "Sent Items");
            TestHost.Field<List<StoredFolder>>(alice, "Folders").Remove(sent);
            drop.Invoke(destination, new object[] { gone, new DataObject(new DragDropItemsStruct(items.Take(1).ToList(), Node(source, source.Nodes[0].Text, "Alice Smith"))) });
            Assert.True(MainWindowHost.WaitFor(() => !host.Controller.IsInjection && Messages(host).Contains("Some items could not be exported.")), Messages(host));
            Assert.Equal(items.Take(1), host.Controller.FailedIdList);
        }
    }

    [Fact]
    public void StandardExportMatchesTheOriginalMailboxThroughAdvancedAndRestoresItsItems()
    {
        Mailbox alice;
        ExchangeServer server = StartExchange(out alice);
        Mailbox admin = server.AddMailbox("admin", Password, "admin@" + Domain);
        server.Impersonators.Add("admin");
        using (var host = new MainWindowHost())
        {
            Open(host, MailOf(alice));
            UGTree source = host.Find<UGWorkspace>("workspaceMain").TreeControl.NodeTree;
            source.SetNextState(Node(source, source.Nodes[0].Text, "Alice Smith", "Inbox"));
            string matching = null;
            MainWindowHost.WhenShown<StandardInjectionForm>(form =>
            {
                // the current user cannot sign in here: Advanced gives the host and an account that may impersonate
                Assert.True(MainWindowHost.WaitFor(() => TestHost.Field<Button>(form, "btRefresh").Enabled));
                WhenConnectShown(admin);
                TestHost.Field<Button>(form, "bAdvanced").PerformClick();
                Assert.True(MainWindowHost.WaitFor(() => form.FoundMailboxes.Count == 1 && form.FoundMailboxes[0].Found && TestHost.Field<Button>(form, "btExport").Enabled));
                var table = TestHost.Field<RichTextBox>(form, "mailboxesTable");
                matching = table.Text;
                table.Clear(); // as a refresh leaves it while it looks for the mailboxes
                table.ContextMenuStrip.Show(table, System.Drawing.Point.Empty);
                Assert.False(table.ContextMenuStrip.Items[1].Enabled); // Copy all
                table.ContextMenuStrip.Close();
                TestHost.Field<Button>(form, "btExport").PerformClick();
            });

            // ServiceButtons.StandardSaveToEs after CheckDemoLimitations
            host.Controller.Notify(UGCommand.ShowStandardInjectionForm);

            Assert.StartsWith("The source mailbox 'Alice Smith' has no matching destination mailbox", matching);
            Assert.EndsWith("Export from the source mailbox 'Alice Smith' to the destination mailbox " + alice.Smtp + ": 1 folder.", matching);
            Assert.True(MainWindowHost.WaitFor(() => !host.Controller.IsInjection && alice.Folder(DistinguishedFolderIdNameType.inbox).Items.Count == 5));
            Assert.Equal("Project kickoff", alice.Children(alice.Folder(DistinguishedFolderIdNameType.inbox)).Single(f => f.DisplayName == "Projects").Items.Single().Subject);
            Assert.Empty(server.Mailboxes.Single(m => m.Sam == "admin").Folder(DistinguishedFolderIdNameType.inbox).Items);
        }
    }

    [Fact]
    public void CreateMailboxWizardChecksItsPagesAndCreatesTheMailbox()
    {
        Mailbox alice;
        ExchangeServer server = StartExchange(out alice);
        server.AddMailbox("admin", Password, "admin@" + Domain);
        using (var host = new MainWindowHost())
        {
            string mismatch = null;
            MainWindowHost.WhenShown<CreateMailboxForm>(form =>
            {
                var pages = TestHost.Field<Panel>(form, "pPage").Controls.Cast<Control>().ToArray();
                TestHost.Field<TextBox>(pages[0], "tbHost").Text = Exchange;
                TestHost.Field<TextBox>(pages[0], "tbUserName").Text = "admin";
                TestHost.Field<TextBox>(pages[0], "tbPassword").Text = Password;
                TestHost.Field<Button>(form, "btNext").PerformClick();
                Assert.True(MainWindowHost.WaitFor(() => pages[1].Visible));
                TestHost.Field<TextBox>(pages[1], "tbFirstName").Text = "Carol";
                TestHost.Field<TextBox>(pages[1], "tbLastName").Text = "White";
                TestHost.Field<TextBox>(pages[1], "tbUserLogonName").Text = "carol";
                TestHost.Field<TextBox>(pages[1], "tbPassword").Text = Password;
                TestHost.Field<TextBox>(pages[1], "tbConfirmPassword").Text = "other";
                TestHost.Field<Button>(form, "btNext").PerformClick();
                Assert.True(MainWindowHost.WaitFor(() => TestHost.Field<Label>(pages[1], "lbErrorMsg").Text.Length > 0));
                mismatch = TestHost.Field<Label>(pages[1], "lbErrorMsg").Text;
                TestHost.Field<TextBox>(pages[1], "tbConfirmPassword").Text = Password;
                TestHost.Field<Button>(form, "btNext").PerformClick();
            });
            host.Menu("mCreateMailbox").PerformClick();

            Assert.Contains("match", mismatch);
            Mailbox carol = server.Mailboxes.Single(m => m.Sam == "carol");
            Assert.Equal("carol@" + Domain, carol.Smtp);
            Assert.True(MainWindowHost.WaitFor(() => Messages(host).Contains("Carol White")), Messages(host));
        }
    }

    [Fact]
    public void ExportToSqlServerCreatesTheCheckedTableWithItsRows()
    {
        string server;
        using (Process sql = StartSql(out server, "Target"))
        using (var host = new MainWindowHost())
        {
            try
            {
                Open(host, TestHost.Data("sales.mdf"));
                ConnectSql(host, server, "Target");
                UGTree source = host.Find<UGWorkspace>("workspaceMain").TreeControl.NodeTree;
                source.SetNextState(Node(source, source.Nodes[0].Text, "customers"));
                string databases = null;
                MainWindowHost.WhenShown<SqlInjectionForm>(form =>
                {
                    databases = string.Join("|", TestHost.Field<ComboBox>(form, "cmbDatabases").Items.Cast<object>());
                    TestHost.Field<Button>(form, "btExport").PerformClick();
                });

                // ServiceButtons.SaveToEs after CheckDemoLimitations
                host.Controller.Notify(UGCommand.ShowTreeDialog, null, ControlOwned.Destination.ToString());

                Assert.Equal("Target (" + server + ")", databases);
                Assert.True(MainWindowHost.WaitFor(() => Messages(host).Contains("Export finished")), Messages(host));
                Assert.True(Messages(host).Contains("Export finished: 1 table(s), 3 row(s)"), Messages(host));
                Assert.Equal(3, Scalar(server, "Target", "SELECT COUNT(*) FROM [dbo].[customers]"));
                Assert.Equal("Carol White", Scalar(server, "Target", "SELECT name FROM [dbo].[customers] WHERE id = 3"));
                Assert.True(MainWindowHost.WaitFor(() => Node(Destination(host), server, "Target").Nodes.Cast<TreeNode>().Any()));
            }
            finally
            {
                sql.Kill();
            }
        }
    }

    [Fact]
    public void PreviewShowsTheHeaderTheBodyTheAttachmentsThePropertiesTheHexAndTheImage()
    {
        using (var host = new MainWindowHost())
        {
            host.Form.Size = new System.Drawing.Size(1200, 900); // a preview tab page of 587 x 172
            Open(host, TestHost.Data("mail.edb"));
            UGList list = List(host, "Alice Smith", "Inbox");

            UGPreviewTab preview = Preview(host, list, "Quarterly report");
            Assert.Equal(new[] { "Preview", "Properties", "Hex" }, Tabs(preview));
            var header = preview.CurrentItemPreview;
            MainWindowHost.WaitFor(() => false, 1); // the window system's answers to the layout arrive
            Assert.True(header.Parent.ClientRectangle.Contains(header.Bounds), header.Bounds.ToString());
            foreach (string part in new[] { "tSubject", "tFrom", "tToList", "BodyPanel", "attachmentsGrid" })
                Assert.True(OnScreen(TestHost.Field<Control>(header, part), header.Parent), part);
            Assert.True(OnScreen(TestHost.Field<Control>(preview, "_rtfaPreviewCtrl"), header.Parent));
            Assert.Equal("Bob Jones <bob@example.com>", TestHost.Field<TextBoxBase>(header, "tFrom").Text);
            Assert.Equal("Alice Smith <alice@example.com>", TestHost.Field<TextBoxBase>(header, "tToList").Text);
            Assert.Equal("Carol White <carol@example.com>", TestHost.Field<TextBoxBase>(header, "tCcList").Text);
            Assert.Contains("2021", TestHost.Field<TextBoxBase>(header, "tDateValue").Text);
            Assert.Equal("report.txt", Assert.Single(header.AttachmentsList).Name);
            Assert.Equal("Hi Alice,\nthe quarterly report is attached.", TestHost.Field<RichTextBox>(preview, "_rtfaPreviewCtrl").Text.TrimEnd('\n'));
            var properties = TestHost.Field<ListView>(preview, "_tablePreviewCtrl");
            Assert.Contains(properties.Items.Cast<ListViewItem>(), i => i.Text == "MIME Cc" && i.SubItems[1].Text == "Carol White <carol@example.com>");
            var hex = TestHost.Field<Be.Windows.Forms.HexBox>(preview, "_hexPreviewCtrl");
            Assert.Equal("message:", new string(Enumerable.Range(0, 8).Select(i => (char)hex.ByteProvider.ReadByte(i)).ToArray()));

            // HTML only: Mono has no browser, the code's text branch shows it
            preview = Preview(host, list, "Weekly newsletter");
            header = preview.CurrentItemPreview;
            Assert.Contains("Nothing new this week.", FindText(header, "Nothing new"));

            preview = Preview(host, list, "Holiday photos");
            Assert.Equal(new[] { "Preview", "Properties", "Image", "Hex" }, Tabs(preview));
            Assert.NotNull(TestHost.Field<PictureBox>(TestHost.Field<Control>(preview, "mImage"), "_picture").Image);
            preview.GetTabControl().SelectedIndex = 1;
            MainWindowHost.WaitFor(() => false, 1);
            Assert.True(OnScreen(properties, properties.Parent) && properties.Bottom >= properties.Parent.ClientSize.Height, properties.Bounds.ToString());
        }
    }

    [Fact]
    public void AttachmentsOfThePreviewedItemOpenAndSaveToAFolder()
    {
        string dir = TempDir();
        string opened = Path.Combine(Path.GetTempPath(), "report.txt");
        File.Delete(opened);
        using (var host = new MainWindowHost())
        {
            Open(host, TestHost.Data("mail.edb"));
            UGItemPreview header = Preview(host, List(host, "Alice Smith", "Inbox"), "Quarterly report").CurrentItemPreview;
            FileInfo attachment = header.AttachmentsList.Single();

            // a double click in the attachment strip: written to the temp folder and handed to the system to open
            host.Controller.Notify(UGCommand.OpenAttachment, attachment, ControlOwned.Main.ToString());
            Assert.Equal("Revenue: 1200", File.ReadAllText(opened));

            // UGPreviewTab.SaveAttaches after CheckDemoLimitations: the folder, then each attachment into it
            MainWindowHost.WhenShown<UGFolderBrowser>(dialog =>
            {
                TestHost.Field<TextBox>(dialog, "_path").Text = dir;
                TestHost.Field<Button>(dialog, "_ok").PerformClick();
            });
            string folder = new UGFolderBrowser().SelectFolder(LordaRio.Resources.FolderBrowser.SelectDestinationFolder, "", host.Form.Handle,
                ProductManager.ReadResource("App/Strings/OpenFileDialog/AttachText"), UGController.PstEncodings.None, true);
            UGController.SaveAttachFile(attachment, Path.Combine(folder, attachment.Name), host.Controller);
            Assert.Equal("Revenue: 1200", File.ReadAllText(Path.Combine(dir, "report.txt")));
        }
    }

    [Fact]
    public void SaveWritesTheCheckedItemsToAnsiPstAndTheCheckedTableToSqlScripts()
    {
        string dir = TempDir();
        File.WriteAllText(Path.Combine(dir, "mail.edb"), File.ReadAllText(TestHost.Data("mail.edb")).Replace("subject: Lunch on Friday?", "subject: Lunch at the Café?"));
        File.Copy(TestHost.Data("sales.mdf"), Path.Combine(dir, "sales.mdf"));
        using (var host = new MainWindowHost())
        {
            Open(host, Path.Combine(dir, "mail.edb"));
            UGTree source = host.Find<UGWorkspace>("workspaceMain").TreeControl.NodeTree;
            source.SetNextState(Node(source, source.Nodes[0].Text, "Alice Smith", "Inbox"));
            bool progress = false;
            var dialog = TestHost.Field<Form>(host.Form, "_progressDialog");
            dialog.VisibleChanged += (sender, e) => progress |= dialog.Visible;

            Save(host, dir, true);

            Assert.True(MainWindowHost.WaitFor(() => host.Controller.CurrentState == State.ST_NONE && File.Exists(Path.Combine(dir, "mail.pst"))));
            Assert.Equal(1, (int)host.Controller.PstEncoding);
            string pst = File.ReadAllText(Path.Combine(dir, "mail.pst"));
            Assert.Equal(6, pst.Split('\n').Count(l => l == "message:"));
            Assert.Contains("subject: Lunch at the Caf??\n", pst);
            Assert.DoesNotContain("Re: Quarterly report", pst);
            Assert.True(progress);
            Assert.True(MainWindowHost.WaitFor(() => Messages(host).Contains("Saving time: 00:00:0")), Messages(host));
            Assert.Equal("Ready", host.Find<StatusStrip>("stStatusBar").Items[0].Text);

            Open(host, Path.Combine(dir, "sales.mdf"));
            source.SetNextState(Node(source, source.Nodes[0].Text, "orders"));
            Save(host, dir, false);

            Assert.True(MainWindowHost.WaitFor(() => host.Controller.CurrentState == State.ST_NONE && File.Exists(Path.Combine(dir, "sales.sql"))));
            string sql = File.ReadAllText(Path.Combine(dir, "sales.sql"));
            Assert.Contains("CREATE TABLE [dbo].[orders]", sql);
            Assert.Equal(3, sql.Split('\n').Count(l => l.StartsWith("INSERT INTO [dbo].[orders]")));
            Assert.DoesNotContain("[customers]", sql);
        }
    }
}
