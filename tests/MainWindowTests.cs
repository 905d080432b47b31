using System;
using ObjId = AsyncClient.DataTypes.Full.ObjId;
using Recover = AsyncClient.DataTypes.Full.Recover;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using LordaRio.UI;
using LordaRio.UI.Common;
using LordaRio.UI.Controls;
using LordaRio.ServiceClasses;
using LordaRio.UI.UserControls;
using LordaRio.UI.UserForms;
using belrara.src.UGNET.UGControls;
using Xunit;

// The main window jobs: through DbMainForm, UGController, UGClient and the stand-in engine.
public class MainWindowTests
{
    static void Open(MainWindowHost host, string file, bool parsed = true, string logs = "")
    {
        UGController c = host.Controller;
        var buttons = host.Find<ServiceButtons>("serviceButtons1");
        string main = ControlOwned.Main.ToString();
        // ServiceButtons.OpenFile(fileName, checkNetwork, logs) runs to the integrity check (ProductManager.LastOpenDirectory) ...
        buttons.OpenFile(file, false, logs);
        Assert.Equal(Path.GetDirectoryName(file), UserXml("LastOpenedDir"));
        // ... and goes on from the step after it
        XmlManager.AddRecentFile(file, logs);
        c.Notify(UGCommand.ReloadRecentFiles, file);
        c.LastOpenedFile = file;
        c.LastOpenedFileLogsFolder = logs;
        Set(buttons, "_mParsing", true);
        c.Notify(UGCommand.HideCtrl, "PageNavigation", main);
        c.Notify(UGCommand.ClearSearchPanel, null, main);
        c.Notify(UGCommand.OpenFile, file, main);
        c.Notify(UGCommand.ResetSearchControl, null, main);
        c.UseOpenCache = true;
        c.Init(file, false, c.ShowDeletedItems, c.TimeZone, logs);
        c.Notify(UGCommand.EnableTreeCheckBoxes, true, main);
        c.Notify(UGCommand.EnableReloadFile, true, main);
        Set(buttons, "CurrentState", State.ST_PARSING);
        c.Notify(UGCommand.SetInitializingStatus, null, main);
        Assert.True(MainWindowHost.WaitFor(() => (c.ParseDbIsCompleted || !parsed) && c.CurrentState == State.ST_NONE));
    }

    /// <summary>
    /// The command-line input file, as Program.StartApplication and the window's start take it; File > Open and the
    /// toolbar's Open cross the integrity check first (ServiceButtons.OpenFile()), before their dialog.
    /// </summary>
    [Fact]
    public void TheCommandLineInputFileOpensAndFillsTheTree()
    {
        string file = TestHost.Data("mail.edb");
        string[] args = UGStartup.ParseCommandLine("/inputfile=" + file);
        UGStartup.ProcessCommandLine(ref args);
        try
        {
            Assert.Empty(args);
            using (var host = new MainWindowHost())
            {
                // ProductManager.LastOpenedFile = UGStartup.InputFile from the step after the integrity check, then the window's start
                XmlManager.ResourceSet("pelnerix", "LastOpenedFile", UGStartup.InputFile);
                host.Find<ServiceButtons>("serviceButtons1").Notification(UGCommand.ControllerInitialized, null);
                Assert.Equal(Path.GetDirectoryName(file), UserXml("LastOpenedDir")); // ServiceButtons.OpenFile(file) ran to the check
                Open(host, file);
                var tree = host.Find<UGWorkspace>("workspaceMain").TreeControl.NodeTree;
                Assert.Equal(file, tree.Nodes[0].Text);
                Assert.Equal(new[] { "Alice Smith", "Bob Jones" }, tree.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text));
            }
        }
        finally
        {
            UGStartup.InputFileSet = false;
            UGStartup.InputFile = UGStartup.InitDir = "";
        }
    }

    [Fact]
    public void AFileThatIsNotADatabaseIsReported()
    {
        using (var host = new MainWindowHost())
        {
            Open(host, TestHost.Data("notes.edb", "mainwindow"), false);
            var messages = Messages(host);
            Assert.Contains(messages, m => m.Message.EndsWith("] The file is not a database of a supported format.") && m.Type == NotificationMessage.MessageTypes.MessageError);
            Assert.True(MainWindowHost.WaitFor(() => messages.Count == 2)); // the status bar's timer thread ends with the load time
        }
    }

    static void Set(object owner, string name, object value)
    {
        const BindingFlags any = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public;
        FieldInfo field = owner.GetType().GetField(name, any);
        if (field != null)
            field.SetValue(owner, value);
        else
            owner.GetType().GetProperty(name, any).SetValue(owner, value, null);
    }

    static string[] Subjects(UGList list)
    {
        return Enumerable.Range(0, list.VirtualListSize).Select(i => list.Items[i].SubItems[3].Text).ToArray();
    }

    // Opens mail.edb, expands Alice Smith and selects her Inbox (5 messages).
    static UGWorkspace OpenInbox(MainWindowHost host, int itemsOnPage = 100)
    {
        host.Controller.ItemsOnPage = itemsOnPage; // DbMainForm.LoadSettings: User/ItemsOnPage
        Open(host, TestHost.Data("mail.edb"));
        var ws = host.Find<UGWorkspace>("workspaceMain");
        TreeNode alice = ws.TreeControl.NodeTree.Nodes[0].Nodes[0];
        alice.Expand();
        Assert.True(MainWindowHost.WaitFor(() => alice.Nodes.Count == 3 && alice.Nodes.Cast<UGTreeNode>().All(n => n.ItemsCountGot)));
        Assert.Equal(new[] { "Deleted Items", "Inbox", "Sent Items" }, alice.Nodes.Cast<UGTreeNode>().Select(n => n.NodeInfo.Name));
        Assert.Equal(new long[] { 0, 5, 1 }, alice.Nodes.Cast<UGTreeNode>().Select(n => n.TotalItemsCount));
        ws.TreeControl.NodeTree.SelectedNode = alice.Nodes[1];
        Assert.True(MainWindowHost.WaitFor(() => ws.ListControl.ItemList.VirtualListSize == Math.Min(5, itemsOnPage)));
        return ws;
    }

    [Fact]
    public void ExpandingAndSelectingAFolderListsItsItemsPageByPage()
    {
        using (var host = new MainWindowHost())
        {
            UGWorkspace ws = OpenInbox(host, 2);
            UGList list = ws.ListControl.ItemList;
            PageNavigationControl pages = ws.PageNavigationControl;
            Assert.True(MainWindowHost.WaitFor(() => TestHost.Field<ToolStripButton>(pages, "tbNext").Enabled));
            Assert.Equal(new[] { "Quarterly report", "Lunch on Friday?" }, Subjects(list));
            pages.GoNext();
            Assert.True(MainWindowHost.WaitFor(() => Subjects(list).SequenceEqual(new[] { "Budget approved", "Holiday photos" })));
            pages.GoLast();
            Assert.True(MainWindowHost.WaitFor(() => Subjects(list).SequenceEqual(new[] { "Weekly newsletter" })));
            Assert.Equal("of 3", TestHost.Field<ToolStripLabel>(pages, "lNextNum").Text);
        }
    }

    /// <summary>A page that was shown once lists its items again when it is asked for again.</summary>
    [Fact]
    public void GoingBackToAnEarlierPageListsItsItemsAgain()
    {
        using (var host = new MainWindowHost())
        {
            UGWorkspace ws = OpenInbox(host, 3);
            PageNavigationControl pages = ws.PageNavigationControl;
            string[] first = { "Quarterly report", "Lunch on Friday?", "Budget approved" }, second = { "Holiday photos", "Weekly newsletter" };
            Action<string, Action, string[], string> go = (button, step, subjects, page) =>
            {
                Assert.True(MainWindowHost.WaitFor(() => TestHost.Field<ToolStripButton>(pages, button).Enabled));
                step();
                Assert.True(MainWindowHost.WaitFor(() => Subjects(ws.ListControl.ItemList).SequenceEqual(subjects)), page);
                Assert.Equal(page, TestHost.Field<ToolStripLabel>(pages, "lPageNum").Text + " " + TestHost.Field<ToolStripLabel>(pages, "lNextNum").Text);
            };
            go("tbNext", pages.GoNext, second, "2 of 2");
            go("tbFirst", pages.GoFirst, first, "1 of 2");
            go("tbLast", pages.GoLast, second, "2 of 2");
            go("tbPrev", pages.GoPrev, first, "1 of 2");
            go("tbNext", pages.GoNext, second, "2 of 2");
            go("tbFirst", () => PressHotKey(host, UGHotKeys.UG_HOTMSV_PAGE_FIRST), first, "1 of 2"); // Alt+Up
        }
    }

    [Fact]
    public void SortingByAColumnAndTheFilterPanelOrderAndNarrowTheList()
    {
        using (var host = new MainWindowHost())
        {
            UGList list = OpenInbox(host).ListControl.ItemList;
            TestHost.Call(list, "OnColumnClick", new ColumnClickEventArgs(3));
            Assert.True(MainWindowHost.WaitFor(() => Subjects(list)[0] == "Budget approved"));
            Assert.Equal(new[] { "Budget approved", "Holiday photos", "Lunch on Friday?", "Quarterly report", "Weekly newsletter" }, Subjects(list));

            var listControl = host.Find<UGWorkspace>("workspaceMain").ListControl;
            listControl.ShowFilterPanel();
            TestHost.Field<belrara.src.UGNET.UserControls.FilterPanel>(listControl, "FilterPanel").FilterText.Text = "report";
            Assert.True(MainWindowHost.WaitFor(() => list.VirtualListSize == 1));
            Assert.Equal(new[] { "Quarterly report" }, Subjects(list));
        }
    }

    static void Click(Form dialog, string button)
    {
        TestHost.Descendants(dialog).OfType<Button>().First(b => b.Text.Replace("&", "") == button).PerformClick();
    }

    static System.Collections.Generic.List<NotificationMessage> Messages(MainWindowHost host)
    {
        return TestHost.Field<System.Collections.Generic.List<NotificationMessage>>(host.Find<UGMessageControl>("ugMessageControl1"), "_messages");
    }

    static string UserXml(string name)
    {
        var user = new System.Xml.XmlDocument();
        user.Load(TestHost.UserXmlPath);
        return user.DocumentElement.SelectSingleNode("User/" + name)?.InnerText;
    }

    [Fact]
    public void ClosingTheFileAsksAndClosesTheDatabase()
    {
        using (var host = new MainWindowHost())
        {
            string file = TestHost.Data("mail.edb");
            Open(host, file);
            Assert.Equal(file, UserXml("LastOpenedFile"));
            MainWindowHost.WhenShown<UGYesNoForm>(d => Click(d, "Yes"));
            host.Menu("mCloseFile").PerformClick();
            Assert.Contains(Messages(host), m => m.Message.EndsWith("The database " + file + " was closed."));
            Assert.Equal("", UserXml("LastOpenedFile"));
            Assert.True(MainWindowHost.WaitFor(() => !host.Controller.Client.IsConnected));
        }
    }

    /// <summary>
    /// A control of the window that records the commands the controller sends to all of them.
    /// </summary>
    class Probe : Control, IContainer
    {
        public readonly System.Collections.Generic.List<object> Reloads = new System.Collections.Generic.List<object>();

        public void Notification(UGCommand command, object obj, string toElement = "")
        {
            if (command == UGCommand.ReloadFile)
                Reloads.Add(obj);
        }

        public object Query(UGCommand command, object obj, string toElement = "")
        {
            return null;
        }
    }

    [Fact]
    public void ReloadAndReopenWithLogsOpenTheFileAgain()
    {
        using (var host = new MainWindowHost())
        {
            string file = TestHost.Data("mail.edb"), logs = TestHost.Data("", "mainwindow");
            Open(host, file);
            var probe = new Probe();
            host.Controller.AddOneControl(probe);
            host.Menu("mReloadFile").PerformClick();
            var reload = (ReloadFileArgs)probe.Reloads.Single();
            Assert.Equal(new object[] { file, "" }, new object[] { reload.FileName, reload.LogFilesPath });
            Assert.False(host.Controller.ParseDbIsCompleted); // ServiceButtons.OpenFile ran to the integrity check
            Open(host, reload.FileName, logs: reload.LogFilesPath);

            var reopen = host.Menu("mReopenDatabaseLogs");
            Assert.True(reopen.Available);
            Assert.Equal("Reopen database &with logs", reopen.Text);
            MainWindowHost.WhenShown<UGYesNoForm>(d => Click(d, "Yes"));
            MainWindowHost.WhenShown<UGFolderBrowser>(d => { TestHost.Field<TextBox>(d, "_path").Text = logs; Click(d, "OK"); });
            host.Controller.AddOneControl(probe);
            reopen.PerformClick();
            reload = (ReloadFileArgs)probe.Reloads.Last();
            Assert.Equal(new object[] { file, logs }, new object[] { reload.FileName, reload.LogFilesPath });
            Open(host, reload.FileName, logs: reload.LogFilesPath);
            Assert.True(host.Controller.FileOpenedWithLogs);
            Assert.Equal("Reopen database &without logs", reopen.Text);
        }
    }

    [Fact]
    public void RecentFilesAreKeptInTheUserXmlAndOpenFromTheFileMenu()
    {
        using (var host = new MainWindowHost())
        {
            string mail = TestHost.Data("mail.edb"), notes = TestHost.Data("notes.edb", "mainwindow");
            Open(host, mail);
            Open(host, notes, false);
            Assert.Equal(new[] { notes, mail }, XmlManager.GetRecentFileList().Select(f => f.FileName));
            ToolStripItem recent = host.Menu("menuRecent").DropDownItems.Cast<ToolStripItem>().Single();
            Assert.Equal(mail, recent.ToolTipText);
            recent.PerformClick();
            Assert.Equal(Path.GetDirectoryName(mail), UserXml("LastOpenedDir")); // ServiceButtons.OpenFile(mail) ran to the integrity check
        }
    }

    [Fact]
    public void CheckedFoldersAndItemsMakeTheListToSave()
    {
        using (var host = new MainWindowHost())
        {
            UGWorkspace ws = OpenInbox(host);
            UGTree tree = ws.TreeControl.NodeTree;
            UGList list = ws.ListControl.ItemList;
            var lunch = (UGListItem)list.Items[1];
            int checkBox = lunch.Bounds.Left + lunch.SubItems[1].Bounds.X / 2;
            TestHost.Call(list, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, checkBox, lunch.Bounds.Top + 2, 0));
            var inbox = (UGTreeNode)tree.SelectedNode;
            Assert.True(MainWindowHost.WaitFor(() => inbox.StateImageIndex == 2)); // some of its items
            Assert.Equal(2, inbox.Parent.StateImageIndex);

            tree.SelectedNode = inbox.NextNode; // Sent Items
            TestHost.Call(tree, "OnKeyDown", new KeyEventArgs(Keys.Space));
            Assert.Equal(1, tree.SelectedNode.StateImageIndex);

            var rec = new Recover { Items = new System.Collections.Generic.List<ObjId>() };
            host.Controller.Notify(UGCommand.GetCheckedElementsForRecover, rec, ControlOwned.Main.ToString()); // ServiceButtons.SaveFile
            Assert.Equal(new[] { lunch.ItemInfo.Description.obj_id.Id, ((UGTreeNode)tree.SelectedNode).NodeInfo.Description.obj_id.Id }.OrderBy(i => i), rec.Items.Select(i => i.Id).OrderBy(i => i));
            Assert.Equal(1, tree.CheckedFoldersCount);
        }
    }

    [Fact]
    public void OptionsChangeWhatTheyNameAndAreKeptInTheUserXml()
    {
        using (var host = new MainWindowHost())
        {
            host.Menu("mTimeGmt").PerformClick();
            host.Menu("mShowBoth").PerformClick();
            host.Menu("PSTAnsi").PerformClick();
            host.Menu("mShowProgressDialog").PerformClick();
            Assert.True(host.Menu("mTimeGmt").Checked && host.Menu("mShowBoth").Checked && host.Menu("PSTAnsi").Checked);
            Assert.False(host.Menu("mShowProgressDialog").Checked);
            Assert.Equal(UGController.TimeZones.Gmt, host.Controller.TimeZone);
            UGWorkspace ws = OpenInbox(host);
            UGList list = ws.ListControl.ItemList;
            TreeNode bob = ws.TreeControl.NodeTree.Nodes[0].Nodes[1];
            bob.Expand();
            Assert.True(MainWindowHost.WaitFor(() => bob.Nodes.Count == 2 && bob.Nodes.Cast<UGTreeNode>().All(n => n.ItemsCountGot)));
            Assert.Equal(1, ((UGTreeNode)bob.Nodes[0]).TotalItemsCount); // Calendar: its deleted message
            Assert.Matches(@"^\w+day, 0\d Mar 2021 \d\d:\d\d:00 GMT$", list.Items[0].SubItems[4].Text); // local: "Thursday, 04 March 2021 10:15:00 UTC+00:00"

            host.Form.Close(); // DbMainForm.SaveSettings
            Assert.Equal(new[] { "1", "3", "0", "0" }, new[] { "TimeZone", "ShowDeletedItems", "PSTEncodingUnicode", "ShowProgressDialog" }.Select(UserXml));
        }
    }

    [Fact]
    public void TheRecoverySettingsOfAnSqlDatabaseWithDeletedRecordsListThemWhenAsked()
    {
        using (var host = new MainWindowHost())
        {
            MainWindowHost.WhenShown<CustomSettingsForm>(d => { TestHost.Field<CheckBox>(d, "cbSearchDel").Checked = true; Click(d, "OK"); });
            Open(host, TestHost.Data("deleted.mdf", "mainwindow"));
            var ws = host.Find<UGWorkspace>("workspaceMain");
            var table = (UGTreeNode)ws.TreeControl.NodeTree.Nodes[0].Nodes[0];
            Assert.True(MainWindowHost.WaitFor(() => table.ItemsCountGot)); // selected before its count, the table would show no list
            ws.TreeControl.NodeTree.SelectedNode = table;
            Assert.True(MainWindowHost.WaitFor(() => ws.ListControl.ItemList.VirtualListSize == 3));
        }
    }

    [Fact]
    public void TheLanguageMenuSwitchesTheStringsToGerman()
    {
        using (var host = new MainWindowHost())
        {
            ToolStripMenuItem german = host.Menu("Language").DropDownItems.Cast<ToolStripMenuItem>().Single(i => i.Name == "de");
            Assert.Equal("Deutsch", german.Text);
            german.PerformClick();
            Assert.True(german.Checked);
            Assert.Equal("&Datei", host.Menu("mFile").Text);
            Assert.Equal("Datei neu &laden", host.Menu("mReloadFile").Text);
            host.Form.Close();
            Assert.Equal("de", UserXml("Language"));
        }
    }

    [Fact]
    public void FindDatabaseFilesListsThoseUnderAFolderAndOpensOne()
    {
        using (var host = new MainWindowHost())
        {
            string folder = Path.GetDirectoryName(TestHost.Data("mail.edb"));
            // a second folder, deep down: one sub folder's path is too long to read, each of its siblings holds a database
            string deep = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()), parent = deep;
            while (parent.Length < 3900)
                parent = Path.Combine(parent, new string('d', 200));
            string[] copies = Enumerable.Range(1, 5).Select(i => Path.Combine(parent, "s" + i, "mail.edb")).ToArray();
            foreach (string copy in copies)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(TestHost.Data("mail.edb"), copy);
            }
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("mkdir", new string('l', 250)) { WorkingDirectory = parent, UseShellExecute = false }).WaitForExit();
            XmlManager.SaveAddedDirectory(folder); // Add folder, from the step after ProductManager.LastAddedDirectory (the integrity check)
            XmlManager.SaveAddedDirectory(deep);
            string[] found = null;
            MainWindowHost.WhenShown<SearchFilesForm>(form =>
            {
                foreach (ListViewItem location in TestHost.Field<ListView>(form, "lvDrives").Items)
                    location.Checked = location.Text == folder || location.Text == deep;
                TestHost.Field<Button>(form, "bStartSearch").PerformClick();
                var files = TestHost.Field<ListView>(form, "lvFoundFiles");
                var timer = new Timer { Interval = 100, Enabled = true };
                timer.Tick += (sender, e) =>
                {
                    if (TestHost.Field<FileSearcher>(form, "_fileSearcher").IsSearching || files.Items.Count == 0)
                        return;
                    timer.Dispose();
                    found = files.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
                    files.Items[0].Selected = true;
                    TestHost.Call(files, "OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, 5, files.Items[0].Bounds.Top + 2, 0));
                };
            });
            host.Menu("mSearchEDBs").PerformClick();
            System.Diagnostics.Process.Start("rm", "-rf " + deep).WaitForExit();
            Assert.Equal(new[] { TestHost.Data("mail.edb") }.Concat(copies.OrderBy(f => f)), found.Take(1).Concat(found.Skip(1).OrderBy(f => f)));
            Assert.Equal(folder, UserXml("LastOpenedDir")); // ServiceButtons.OpenFile(mail.edb) ran to the integrity check
        }
    }

    /// <summary>
    /// The WM_HOTKEY of the id, as Windows posts it to the window.
    /// </summary>
    static void PressHotKey(MainWindowHost host, int id)
    {
        var hotKey = Message.Create(host.Form.Handle, 0x0312, (IntPtr)id, IntPtr.Zero);
        typeof(DbMainForm).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(host.Form, new object[] { hotKey });
    }

    /// <summary>
    /// No global hot keys on Linux (RegisterHotKey answers false): the window's own WM_HOTKEY path, as Windows would post it.
    /// </summary>
    [Fact]
    public void HotKeysRunTheirCommands()
    {
        using (var host = new MainWindowHost())
        {
            UGWorkspace ws = OpenInbox(host, 2);
            Assert.True(MainWindowHost.WaitFor(() => TestHost.Field<ToolStripButton>(ws.PageNavigationControl, "tbNext").Enabled));
            PressHotKey(host, UGHotKeys.UG_HOTMSV_PAGE_NEXT); // Alt+Right
            Assert.True(MainWindowHost.WaitFor(() => Subjects(ws.ListControl.ItemList).SequenceEqual(new[] { "Budget approved", "Holiday photos" })));
        }
    }

    [Fact]
    public void RemoveLogsAndTempDatabaseEmptiesTheLogFolder()
    {
        using (var host = new MainWindowHost())
        {
            Logger.FlushXml();
            string old = Path.Combine(Path.GetDirectoryName(Logger.LogFile), "earlier.log.xml");
            File.WriteAllText(old, "<Log></Log>");
            Assert.Contains("Creating main form", File.ReadAllText(Logger.LogFile));
            MainWindowHost.WhenShown<UGYesNoForm>(d => Click(d, "Yes"));
            host.Menu("mRemoveLogAndTempDatabase").PerformClick();
            Assert.False(File.Exists(old));
            Assert.DoesNotContain("Creating main form", File.ReadAllText(Logger.LogFile));
        }
    }

    static string[] Texts(Control control)
    {
        return TestHost.Descendants(control).Select(c => c.Text).ToArray();
    }

    [Fact]
    public void TheDemoShowsItsBannerAndTheDemoLimitStopsASave()
    {
        using (var host = new MainWindowHost())
        {
            Control banner = host.Find<Control>("demoBanner");
            Assert.True(banner.Visible);
            Assert.Contains("The evaluation period of Pelnerix Database Recovery has ended.", Texts(banner));

            UGWorkspace ws = OpenInbox(host);
            ws.TreeControl.NodeTree.SetNextState(ws.TreeControl.NodeTree.SelectedNode);
            string[] dialog = null;
            MainWindowHost.WhenShown<UGHyperLinkForm>(d => { dialog = Texts(d); Click(d, "OK"); });
            host.Menu("mSaveFile").PerformClick();
            Assert.Contains(dialog, t => t.StartsWith("The demo version cannot save recovered data."));
            Assert.Equal(State.ST_NONE, host.Controller.CurrentState); // no save began
        }
    }

    [Fact]
    public void CheckForUpdatesAsksTheUpdaterAndSaysThereIsNone()
    {
        using (var host = new MainWindowHost())
        {
            UiCommon.src.AutoUpdateCommonResources.MainForm = host.Form; // Program.StartApplication
            UiCommon.src.AutoUpdateCommonResources.CommandLineParams = new[] { @"C:\My Files\mail.edb", @"C:\Out\" };
            string[] answer = null;
            // the answer, or the error that the updater could not be started
            MainWindowHost.WhenShown(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && (f is ORMessageBox || f is UGHyperLinkForm)), d => { answer = Texts(d); d.Close(); });
            FieldInfo updater = typeof(UiCommon.src.AutoUpdateCommonResources).GetField("UpdateProcess", BindingFlags.NonPublic | BindingFlags.Static);
            string arguments = null;
            new System.Threading.Thread(() =>
            {
                for (var clock = System.Diagnostics.Stopwatch.StartNew(); arguments == null && clock.Elapsed.TotalSeconds < 30;)
                    arguments = ((System.Diagnostics.Process)updater.GetValue(null))?.StartInfo.Arguments;
            }) { IsBackground = true }.Start();
            host.Menu("mCheckForUpdates").PerformClick();
            Assert.True(MainWindowHost.WaitFor(() => answer != null));
            UiCommon.src.AutoUpdateCommonResources.CommandLineParams = null;
            Assert.Contains("The latest version of Pelnerix Database Recovery is already installed.", answer);
            // the command line for the restart after an update keeps each argument whole
            Assert.EndsWith(@" /args=""\""C:\My Files\mail.edb\"" \""C:\Out\\\\\""""", arguments);
        }
    }
}
