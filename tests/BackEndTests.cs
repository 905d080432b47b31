using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Xml;
using AsyncClient;
using AsyncClient.DataTypes.Enums;
using AsyncClient.DataTypes.Full;
using AsyncClient.SearchSystem;
using LordaRio.UI.Common;
using ORDllWrapper;
using Xunit;

// The back end as the program joins it: UGClient over the stand-in engine (stubs/native/engine), answering a recording host
// in the place of UGController, and ORWrapper over the same engine. The engine is loaded by its bare name from the program's folder.
public class BackEndTests : IDisposable
{
    static readonly string Bin = Path.GetDirectoryName(typeof(UGClient).Assembly.Location);
    readonly string _temp = Path.Combine(Path.GetTempPath(), "backend-" + Guid.NewGuid().ToString("N"));

    public BackEndTests()
    {
        Directory.CreateDirectory(_temp);
        Environment.CurrentDirectory = Bin;
    }

    public void Dispose()
    {
        Directory.Delete(_temp, true);
    }

    class Host : IClientHost
    {
        public readonly List<KeyValuePair<string, object[]>> Calls = new List<KeyValuePair<string, object[]>>();
        public readonly ManualResetEvent Release = new ManualResetEvent(true);
        public int ItemsOnPage { get; set; } = 100;

        QueryState Record(object[] args, [CallerMemberName] string name = "")
        {
            lock (Calls)
            {
                Calls.Add(new KeyValuePair<string, object[]>(name, args));
                Monitor.PulseAll(Calls);
            }
            return QueryState.Continue;
        }

        public object[] Wait(string name, Func<object[], bool> match = null)
        {
            lock (Calls)
            {
                while (true)
                {
                    var call = Calls.LastOrDefault(c => c.Key == name && (match == null || match(c.Value)));
                    if (call.Key != null)
                        return call.Value;
                    if (!Monitor.Wait(Calls, 10000))
                        throw new TimeoutException(name);
                }
            }
        }

        public Notify WaitNotify(NotifyCode code)
        {
            return (Notify)Wait("OnGotNotify", a => ((Notify)a[0]).Code == code)[0];
        }

        public List<T> All<T>(string name)
        {
            lock (Calls)
                return Calls.Where(c => c.Key == name).Select(c => (T)c.Value[0]).ToList();
        }

        public List<string> Names()
        {
            lock (Calls)
                return Calls.Select(c => c.Key == "OnGotNotify" ? ((Notify)c.Value[0]).Code.ToString() : c.Key).ToList();
        }

        public void Clear()
        {
            lock (Calls)
                Calls.Clear();
        }

        public QueryState OnGotNotify(Notify data) => Record(new object[] { data });
        public QueryState OnGotTreeRoot(NodeInfo root, string fname) => Record(new object[] { root, fname });
        public QueryState OnGotRootLayer() => Record(new object[0]);
        public QueryState OnGotNode(NodeInfo node) => Record(new object[] { node });
        public QueryState OnGotNodes(List<NodeInfo> nodes) => Record(new object[] { nodes });
        public QueryState OnGotSubLayer(ObjId obj) => Record(new object[] { obj });
        public QueryState OnGotSubCnt(ObjId obj, int count) => Record(new object[] { obj, count });
        public QueryState OnGotItemsCnt(ObjId obj, int count) => Record(new object[] { obj, count });
        public QueryState OnGotItem(ItemInfo item) => Record(new object[] { item });
        public QueryState OnReadedItems(ObjId obj) => Record(new object[] { obj });
        public QueryState OnReadedItemsPage(ItemPage page) => Record(new object[] { page });
        public QueryState OnGotHierarchy(ObjId obj, string fullPath, List<NodeInfo> nodes) => Record(new object[] { obj, fullPath, nodes });
        public QueryState OnGotDataNode(ObjId obj, DataInfo data) => Record(new object[] { obj, data });
        public QueryState OnGotSearchItem(ItemInfo item) => Record(new object[] { item });
        public QueryState OnGotHighlightedWords(FindQuery query, HighlightedWords data) => Record(new object[] { query, data });
        public QueryState OnStartedSearch(Searcher searcher) => Record(new object[] { searcher });
        public QueryState OnEndedSearch() => Record(new object[0]);
        public QueryState OnRealtimeIndexEnded(IndexTask task) => Record(new object[] { task });
        public QueryState OnGotParams(ParamList paramList) => Record(new object[] { paramList });
        public QueryState OnGotInjectionData(InjectionData injectionInfo) => Record(new object[] { injectionInfo });
        public QueryState OnGotCreationScript(ObjId id, string script) => Record(new object[] { id, script });
        public QueryState OnGotItemXmlData(ObjId obj, string xml) => Record(new object[] { obj, xml });
        public QueryState OnProgressChanged(Progress data) => Record(new object[] { data });
        public QueryState OnProgressExChanged(ProgressEx data) => Record(new object[] { data });
        public QueryState OnRecoverFinished() => Record(new object[0]);
        public QueryState OnShowFormGot(UserForm form, bool needShow, System.Drawing.Icon icon) => Record(new object[] { form });
        public void OnCancelFinished(bool stopParse, bool stopRecover) => Record(new object[] { stopParse, stopRecover });

        public QueryState OnGotDataItem(ObjId obj, DataInfo data)
        {
            Release.WaitOne();
            return Record(new object[] { obj, data });
        }
    }

    static UGClient Open(Host host, string file, string dll = "recovery.dll")
    {
        var client = new UGClient(host, dll);
        Assert.True(client.Connect());
        client.GetTreeRoot(Path.GetFileName(file));
        client.Init(new Init { Fname = file, WorkDir = Path.GetTempPath() });
        host.WaitNotify(NotifyCode.Initialized);
        return client;
    }

    static ObjId Node(Host host, string name)
    {
        return host.All<NodeInfo>("OnGotNode").Last(n => n.Name == name).Description.obj_id;
    }

    [Fact]
    public void OpenMailDatabase_GivesTreeRootSubLayersAndCounts()
    {
        var host = new Host();
        var client = Open(host, TestHost.Data("mail.edb"));
        var root = (NodeInfo)host.Wait("OnGotTreeRoot")[0];
        Assert.Equal(1UL, root.Description.Id);
        Assert.Equal("mail.edb", root.Name);
        Assert.Equal(new[] { "Alice Smith", "Bob Jones" }, host.All<List<NodeInfo>>("OnGotNodes").Single().Select(n => n.Name));
        Assert.Equal(new[] { NotifyCode.PARSE_STARTED.ToString(), "OnGotTreeRoot", "OnProgressChanged", "OnGotNodes", "OnGotNode", "OnGotNode", "OnGotRootLayer",
            NotifyCode.PARSE_ENDED.ToString(), NotifyCode.SC_NEED_ENABLE_MENUS.ToString(), NotifyCode.DB_OPENED.ToString(), NotifyCode.Initialized.ToString() }, host.Names());

        ObjId alice = Node(host, "Alice Smith");
        client.GetSubLayer(alice);
        Assert.Same(alice, host.Wait("OnGotSubLayer")[0]);
        var folders = host.All<List<NodeInfo>>("OnGotNodes").Last();
        Assert.Equal(new[] { "Inbox", "Sent Items", "Deleted Items" }, folders.Select(n => n.Name));
        Assert.All(folders, n => Assert.Equal(alice.Id, n.Description.Parent.Id));
        Assert.All(folders, n => Assert.Equal(ListMode.SqueezList, n.ListMode));

        ObjId inbox = Node(host, "Inbox");
        client.GetSubCnt(inbox);
        client.GetItemsCnt(inbox);
        Assert.Equal(1, host.Wait("OnGotSubCnt")[1]);
        Assert.Equal(5, host.Wait("OnGotItemsCnt")[1]);
        client.Close();
    }

    [Fact]
    public void ListFolderItems_AllAndPageByPage_EmptyFolderGivesNone()
    {
        var host = new Host { ItemsOnPage = 2 };
        var client = Open(host, TestHost.Data("mail.edb"));
        client.GetSubLayer(Node(host, "Alice Smith"));
        host.Wait("OnGotSubLayer");
        ObjId inbox = Node(host, "Inbox"), deleted = Node(host, "Deleted Items");

        host.Clear();
        client.GetItems(inbox);
        Assert.Same(inbox, host.Wait("OnReadedItems")[0]);
        var items = host.All<ItemInfo>("OnGotItem");
        Assert.Equal(new[] { "Quarterly report", "Lunch on Friday?", "Budget approved", "Holiday photos", "Weekly newsletter" }, items.Select(i => i.Data[2].Text));
        ItemInfo first = items[0];
        Assert.Equal(new[] { "", "From", "Subject", "Date", "Size" }, first.Data.Select(f => f.Name));
        Assert.True(first.Data[0].HasIcon);
        Assert.Equal("Bob Jones <bob@example.com>", first.Data[1].Text);
        Assert.True(first.Data[3].HasTime);
        Assert.Equal(new DateTime(2021, 3, 4, 10, 15, 0), first.Data[3].Time);
        Assert.True(first.Data[4].Digit > 0);
        Assert.True(first.Description.obj_id.Parent == inbox);

        var pages = new List<string>();
        foreach (Action<ObjId> request in new Action<ObjId>[] { client.GetItemsFirstPage, client.GetItemsNextPage, client.GetItemsLastPage, client.GetItemsPrevPage })
        {
            host.Clear();
            request(inbox);
            var page = (ItemPage)host.Wait("OnReadedItemsPage")[0];
            pages.Add(string.Format("{0}:{1}{2}:{3}", page.PageNum, page.HavePrev ? "<" : "", page.HaveNext ? ">" : "",
                string.Join(",", host.All<ItemInfo>("OnGotItem").Select(i => i.Name))));
        }
        Assert.Equal(new[] { "1:>:Quarterly report,Lunch on Friday?", "2:<>:Budget approved,Holiday photos", "3:<:Weekly newsletter", "2:<>:Budget approved,Holiday photos" }, pages);

        host.Clear();
        client.GetItems(deleted);
        client.GetItemsFirstPage(deleted);
        var empty = (ItemPage)host.Wait("OnReadedItemsPage")[0];
        Assert.Empty(host.All<ItemInfo>("OnGotItem"));
        Assert.False(empty.HaveNext || empty.HavePrev);
        client.Close();
    }

    [Fact]
    public void ItemData_GivesPropertiesBodiesAttachmentsHexAndImage()
    {
        var host = new Host();
        var client = Open(host, TestHost.Data("mail.edb"));
        client.GetItems(new ObjId { Id = 3 });
        host.Wait("OnReadedItems");
        var items = host.All<ItemInfo>("OnGotItem");
        client.GetDataItem(items[0].Description.obj_id);
        var data = (DataInfo)host.Wait("OnGotDataItem")[1];

        var props = data.Views.Single(v => v.Type == ViewMode.Table).Table.Data.ToDictionary(r => r[0], r => r[1]);
        Assert.Equal("Quarterly report", props["Subject"]);
        Assert.Equal("Alice Smith <alice@example.com>", props["MIME To"]);
        Assert.Equal("Carol White <carol@example.com>", props["MIME Cc"]);
        Assert.Contains("<b>quarterly report</b>", data.Views.Single(v => v.Type == ViewMode.Html).StringValue);
        Assert.Equal("Hi Alice,\nthe quarterly report is attached.", Encoding.Unicode.GetString(data.Views.Single(v => v.Type == ViewMode.Property).ByteValue));
        string rtf = Encoding.ASCII.GetString(Convert.FromBase64String(data.Views.Single(v => v.Type == ViewMode.RTFa).StringValue));
        Assert.StartsWith("{\\rtf1", rtf);
        Assert.Contains("Hi Alice,\\par", rtf);
        var file = data.Views.Single(v => v.Type == ViewMode.Attachment).Files.Single();
        Assert.Equal("report.txt", file.Name);
        Assert.Equal("Revenue: 1200", Encoding.UTF8.GetString(file.Body));
        Assert.Equal("report.txt", data.Views.Single(v => v.Type == ViewMode.BODY_FILEPROP).Files.Single().Name);
        Assert.StartsWith("message:\nsubject: Quarterly report", Encoding.UTF8.GetString(data.Views.Single(v => v.Type == ViewMode.Hex).ByteValue));

        host.Clear();
        client.GetDataItem(items[3].Description.obj_id);
        var image = ((DataInfo)host.Wait("OnGotDataItem")[1]).Views.Single(v => v.Type == ViewMode.Image);
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(image.StringValue).Take(4));
        client.Close();
    }

    [Fact]
    public void Search_ReturnsOnlyMatchingItemsWithHighlightedWords()
    {
        var host = new Host();
        var client = Open(host, TestHost.Data("mail.edb"));
        ObjId alice = Node(host, "Alice Smith");
        client.StartSearch();
        var searcher = (Searcher)host.Wait("OnStartedSearch")[0];

        var query = new FindQuery { FindIn = new List<ObjId> { alice } };
        query.FindFields.Add(new FindField { FieldName = "HaveWords", FindString = "quarterly report" });
        searcher.DoSearch(query);
        SearchResultInfo hit = null;
        while (searcher.GetNextSearchValue(ref hit))
            client.GetSearchItem(hit);
        client.EndSearch();
        host.Wait("OnEndedSearch");
        Assert.Equal(new[] { "Quarterly report", "Re: Quarterly report" }, host.All<ItemInfo>("OnGotSearchItem").Select(i => i.Name));

        var from = new FindQuery();
        from.FindFields.Add(new FindField { FieldName = "From", FindString = "dave" });
        searcher.DoSearch(from);
        Assert.True(searcher.GetNextSearchValue(ref hit));
        Assert.False(searcher.GetNextSearchValue(ref hit));

        query.FindIn = new List<ObjId> { host.All<ItemInfo>("OnGotSearchItem")[0].Description.obj_id };
        client.GetHighlightedWords(query);
        var words = (HighlightedWords)host.Wait("OnGotHighlightedWords")[1];
        Assert.Equal(new[] { "quarterly", "report" }, words.FoundInSubject);
        Assert.Equal(new[] { "quarterly", "report" }, words.FoundInBody);
        Assert.Equal(new[] { "report" }, words.FoundInAttachName);
        Assert.Empty(words.FoundInFrom);
        Assert.Equal(0x1 | 0x2 | 0x10, words.ResultsFoundIn);
        client.Close();
    }

    [Fact]
    public void Save_WritesCheckedItems_AndForeignFileIsRefused()
    {
        var host = new Host();
        var client = Open(host, TestHost.Data("mail.edb"));
        var recover = new Recover { Fname = _temp, Items = { new ObjId { Id = 3 } }, ExcludeItems = { new ObjId { Id = 5 } }, Additional = new byte[] { 2 } };
        client.Recover(recover);
        host.Wait("OnRecoverFinished");
        string saved = host.WaitNotify(NotifyCode.RecoverEnd).Description;
        Assert.Equal(Path.Combine(_temp, "mail.pst"), saved);
        string text = File.ReadAllText(saved);
        Assert.Contains("subject: Quarterly report", text);
        Assert.Contains("subject: Project kickoff", text);
        Assert.DoesNotContain("Lunch on Friday?", text);
        Assert.DoesNotContain("Re: Quarterly report", text);

        var reopened = new Host();
        Open(reopened, saved).GetItemsCnt(new ObjId { Id = 3 });
        Assert.Equal(4, reopened.Wait("OnGotItemsCnt")[1]);

        var refused = new Host();
        var other = new UGClient(refused, "olr_recovery.dll");
        other.Connect();
        other.Init(new Init { Fname = typeof(UGClient).Assembly.Location });
        Assert.Equal("The file is not a database of a supported format.", refused.WaitNotify(NotifyCode.OpenFailed).Description);
        Assert.DoesNotContain("OnGotTreeRoot", refused.Names());
        Assert.Equal(new List<string> { "pst", "ost" }, other.GetFileExtensions());
        client.Close();
    }

    [Fact]
    public void Version_IsTheExchangeVersionTheDatabaseNames()
    {
        string file = Path.Combine(_temp, "2013.edb");
        File.WriteAllText(file, "#standin-mail\nversion: 2013\nmailbox: Alice Smith\n");
        var host = new Host();
        var client = Open(host, file);
        client.GetParams(new ParamList { Params = { new InitParam { Key = "Version", Value = "" } } });
        Assert.Equal("Exchange Server 2013", ((ParamList)host.Wait("OnGotParams")[0]).Params.Single().Value); // UGController.CheckDemoLimitations' allowance
        client.Close();
    }

    [Fact]
    public void Cancel_StopsAQueuedSave()
    {
        var host = new Host();
        var client = Open(host, TestHost.Data("mail.edb"));
        host.Release.Reset();
        client.GetDataItem(new ObjId { Id = 4 });
        client.Recover(new Recover { Fname = _temp, Items = { new ObjId { Id = 1 } } });
        client.Cancel(false, true);
        host.Release.Set();
        Assert.Equal(new object[] { false, true }, host.Wait("OnCancelFinished"));
        Assert.Contains("OnRecoverFinished", host.Names());
        Assert.DoesNotContain(NotifyCode.RecoverEnd.ToString(), host.Names());
        Assert.False(File.Exists(Path.Combine(_temp, "mail.pst")));
        client.Close();
    }

    [Fact]
    public void SqlDatabase_KeysSearchScriptInjectionDataAndSave()
    {
        var host = new Host();
        var client = Open(host, TestHost.Data("sales.mdf"), "drsql_recovery.dll");
        Assert.Equal(new[] { "customers", "orders" }, host.All<NodeInfo>("OnGotNode").Select(n => n.Name));
        ObjId customers = Node(host, "customers");
        Assert.Equal(0x101u, customers.Type);

        client.GetParams(new ParamList { Params = { new InitParam { Key = "keys" + customers.Id, Value = "" } } });
        var xml = new XmlDocument();
        xml.LoadXml(((ParamList)host.Wait("OnGotParams")[0]).Params[0].Value);
        Assert.Equal(new[] { "id", "name", "city" }, xml.SelectNodes("/Search/Fields/Field/Name").Cast<XmlNode>().Select(n => n.InnerText));
        Assert.Equal("1", xml.SelectSingleNode("/Search/FKeys/FKey/Fields/Field/SrcID").InnerText);

        var cityIsNull = new mSqlSearchCriterion { fieldId = "3", condition = "=", value = null };
        var idOver2 = new mSqlSearchCriterion { fieldId = "1", condition = ">", value = "2" };
        host.Clear();
        client.StartSqlSearch(new SqlSearchRequest(customers, new List<SqlSearchCriterion> { new SqlSearchCriterion(new List<mSqlSearchCriterion> { cityIsNull }),
            new SqlSearchCriterion(new List<mSqlSearchCriterion> { idOver2 }) }, "city = NULL OR id > 2") { SqlRequestId = 7 });
        NodeInfo search = ((List<NodeInfo>)host.Wait("OnGotNodes")[0]).Single();
        Assert.Equal(customers.Id, search.Description.Parent.Id);
        Assert.Equal(7, search.SearchId);
        client.GetItemsFirstPage(search.Description.obj_id);
        host.Wait("OnReadedItemsPage");
        Assert.Equal(new[] { "Bob Jones/NULL", "Carol White/Paris" }, host.All<ItemInfo>("OnGotItem").Select(i => i.Data[1].Text + "/" + i.Data[2].Text));

        client.GetCreationScript(customers);
        Assert.StartsWith("CREATE TABLE [dbo].[customers](", (string)host.Wait("OnGotCreationScript")[1]);

        var buffer = new byte[200];
        var pin = GCHandle.Alloc(buffer, GCHandleType.Pinned);
        client.GetInjectionData(new InjectionData(search.Description.obj_id, new ObjId(), (uint)buffer.Length, pin.AddrOfPinnedObject()));
        var rows = (InjectionData)host.Wait("OnGotInjectionData")[0];
        Assert.Equal(2u, rows.ItemsCount);
        Assert.False(rows.HaveNext);
        Assert.Equal("2\t*\t&\t^Bob Jones\t*\t&\t^\t^N^\t\t^\t&\t*3\t*\t&\t^Carol White\t*\t&\t^Paris\t^\t&\t*", Encoding.Unicode.GetString(buffer).TrimEnd('\0'));
        host.Clear();
        client.GetInjectionData(new InjectionData(search.Description.obj_id, new ObjId(), 20, pin.AddrOfPinnedObject()));
        Assert.True(((InjectionData)host.Wait("OnGotInjectionData")[0]).NotEnoughMemory);
        pin.Free();

        client.Recover(new Recover { Fname = _temp, Items = { customers } });
        string script = File.ReadAllText(host.WaitNotify(NotifyCode.RecoverEnd).Description);
        Assert.Contains("INSERT INTO [dbo].[customers] ([id], [name], [city]) VALUES (2, N'Bob Jones', NULL)", script);
        Assert.DoesNotContain("orders", script);
        client.Close();
    }

    [Fact]
    public void ORWrapper_LoadsEngineReportsVersionAndStopsAtProtection()
    {
        var log = new List<string>();
        ORWrapperBase wrapper = new WrapperFactory().GetWrapper("pelnerix");
        Assert.True(wrapper.InitWrapper("pelnerix", 1, 0, (t, i) => log.Add(t), (t, i) => { }, (p, i) => { }, i => log.Add("end"), log.Add,
            Path.Combine(_temp, "log", "pelnerix.log")));
        int version;
        Assert.True(wrapper.GetDllVersion(out version, ProductManager.GetDllName("pelnerix", Bin)));
        Assert.Equal(0, version);

        Assert.Equal(-2, wrapper.RunRecover(TestHost.Data("mail.edb"), _temp, _temp, false));
        Assert.Contains(log, l => l.Contains("Catched Exception"));
        Assert.False(File.Exists(Path.Combine(_temp, "mail.pst")));
        wrapper.DeInitWrapper();
    }

    [Fact]
    public void EngineFileRecover_BehindProtection_RecoversFileAndReport()
    {
        var wrapper = (ORWrapper)new WrapperFactory().GetWrapper("pelnerix");
        Assert.True(wrapper.InitWrapper("pelnerix", 1, 0, (t, i) => { }, (t, i) => { }, (p, i) => { }, i => { }));
        var hExe = TestHost.Field<IntPtr>(wrapper, "_hExe");
        Type deleg = typeof(ORWrapper).GetNestedType("FileRecoverDeleg", BindingFlags.NonPublic);
        Delegate fileRecover = Marshal.GetDelegateForFunctionPointer(DllImports.GetProcAddress(hExe, "FileRecover"), deleg);
        byte[] name = Encoding.Unicode.GetBytes(TestHost.Data("mail.edb")).Concat(new byte[] { 1, 0, 0, 0 }).ToArray();

        Assert.Equal(0, fileRecover.DynamicInvoke(name, _temp, null, false));
        string text = File.ReadAllText(Path.Combine(_temp, "mail.pst"));
        Assert.Equal(8, text.Split('\n').Count(l => l == "message:"));
        var results = new ORWrapper.RecoveryResults();
        Assert.True(wrapper.GetRecoveryReport(ref results));
        Assert.Equal(new[] { "Mailboxes", "Folders", "Messages", "Attachments" }, results.ArrNames);
        Assert.Equal(new[] { "2", "6", "8", "2" }, results.ArrValues);
        Assert.Equal(new[] { "3" }, results.ArrRating);

        Assert.Equal(-3, fileRecover.DynamicInvoke(Encoding.Unicode.GetBytes(typeof(UGClient).Assembly.Location).Concat(new byte[] { 1, 0, 0, 0 }).ToArray(), _temp, null, false));
        wrapper.DeInitWrapper();
    }
}
