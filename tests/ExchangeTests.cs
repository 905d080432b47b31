using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.IO;
using System.Net;
using System.Text;
using AsyncClient.DataTypes.Enums;
using AsyncClient.DataTypes.Full;
using injector;
using injector.eswrapper;
using injector.ExchangeWebServices;
using Xunit;
using FileInfo = AsyncClient.DataTypes.Full.FileInfo;

// The Exchange injector (001_eswrapper) as InjectorFactory gives it, against the Exchange, Active Directory and shell stand-ins.
// The machine is made a member of the stand-in domain: exchange.pelnerix.test resolves to 127.0.0.1 (hosts file), domain name pelnerix.test.
public class ExchangeTests
{
    const string Domain = "pelnerix.test";
    const string Host = "exchange." + Domain;
    const string Password = "P@ssw0rd";
    const string Alice = "alice@" + Domain;
    const string Admin = "admin@" + Domain;

    readonly ExchangeServer server;
    readonly injector.ExchangeWebServices.Mailbox alice;

    static ExchangeTests()
    {
        TestHost.PointToLocalhost(Host);
        File.WriteAllText("/proc/sys/kernel/domainname", Domain);
    }

    public ExchangeTests()
    {
        DirectoryStore.Reset(Domain, Host, Domain, "mail." + Domain);
        DirectoryStore.AddExchangeServer("exchange", 16385);
        DirectoryStore.AddExchangeServer("mbx01", 2);
        DirectoryStore.AddExchangeServer("cas10", 6);
        server = ExchangeServer.Start(Host);
        alice = server.AddMailbox("alice", Password, Alice);
        server.AddMailbox("admin", Password, Admin);
        server.Impersonators.Add("admin");
    }

    static iInjector Injector(InjectorType type = InjectorType.Es)
    {
        return InjectorFactory.CreateInjector(new List<InitParam>(), type);
    }

    static string Xml(string name)
    {
        return File.ReadAllText(TestHost.Data(name, "exchange"));
    }

    static ObjId Folder(iInjector injector, ObjId parent, string name)
    {
        return injector.GetSubLayer(parent).Find(n => n.Name == name).Description.obj_id;
    }

    static string Property(DataInfo data, string name)
    {
        List<string> row = data.Views.Find(v => v.Type == ViewMode.VM_PROPERTIES).Table.Data.Find(r => r[0] == name);
        return row == null ? null : row[1];
    }

    [Fact]
    public void ConnectListsTheMailboxAndRefusesWrongCredentials()
    {
        ConnectionNodes nodes = Injector().Connect(Host, Alice, Password, null);

        Assert.Equal(Host, nodes.ServerNode.Name);
        Assert.Equal(Alice, Assert.Single(nodes.RootNodes).Name);
        EswException refused = Assert.Throws<EswException>(() => Injector().Connect(Host, Alice, "wrong", null));
        Assert.IsType<WebException>(refused.InnerException);
        Assert.Contains("401", refused.Message);
    }

    [Fact]
    public void BrowseListsFoldersCountsItemsPageByPageAndItemData()
    {
        for (int i = 0; i < 130; i++)
            server.Deliver(alice.Folder(DistinguishedFolderIdNameType.inbox), new MessageType { Subject = "Mail " + i, Body = new BodyType { BodyType1 = BodyTypeType.HTML, Value = "<p>Mail " + i + "</p>" } });
        // [MS-OXRTFCP] 4.1: "{\rtf1\ansi\ansicpg1252\pard hello world}\r\n" compressed
        byte[] rtf = { 0x2d, 0, 0, 0, 0x2b, 0, 0, 0, 0x4c, 0x5a, 0x46, 0x75, 0xf1, 0xc5, 0xc7, 0xa7, 0x03, 0x00, 0x0a, 0x00, 0x72, 0x63, 0x70, 0x67, 0x31, 0x32, 0x35, 0x42,
                       0x32, 0x0a, 0xf3, 0x20, 0x68, 0x65, 0x6c, 0x09, 0x00, 0x20, 0x62, 0x77, 0x05, 0xb0, 0x6c, 0x64, 0x7d, 0x0a, 0x80, 0x0f, 0xa0 };
        server.Deliver(alice.Folder(DistinguishedFolderIdNameType.drafts), new MessageType
        {
            Subject = "Rich", Body = new BodyType { BodyType1 = BodyTypeType.Text, Value = "hello world" },
            ExtendedProperty = new[]
            {
                new ExtendedPropertyType { ExtendedFieldURI = new PathToExtendedFieldType { PropertyTag = "0x1009", PropertyType = MapiPropertyTypeType.Binary }, Item = Convert.ToBase64String(rtf) },
                new ExtendedPropertyType { ExtendedFieldURI = new PathToExtendedFieldType { PropertyTag = "0x0E1F", PropertyType = MapiPropertyTypeType.Boolean }, Item = "true" }
            }
        });
        iInjector injector = Injector();
        ObjId mailbox = injector.Connect(Host, Alice, Password, null).RootNodes[0].Description.obj_id;

        List<NodeInfo> folders = injector.GetSubLayer(mailbox);
        Assert.Contains(folders, f => f.Name == "Calendar" && f.IconId == (int)IconID.IDI_CALENDAR_FOLDER);
        Assert.DoesNotContain(folders, f => f.Name == "Conversation Action Settings");
        ObjId inbox = Folder(injector, mailbox, "Inbox");
        Assert.Equal(130, injector.GetItemsCnt(inbox));
        Assert.Equal(0, injector.GetSubCnt(inbox));
        List<ItemInfo> pages = new List<ItemInfo>();
        injector.OnGetItem += item => { pages.Add(item); return AsyncClient.QueryState.Continue; };
        injector.GetItems(inbox);
        Assert.Equal(130, pages.Count);
        Assert.Equal("Mail 129", pages[129].Name);

        DataInfo data = injector.GetDataItem(pages[5].Description.obj_id);
        Assert.Equal("<p>Mail 5</p>", data.Views.Find(v => v.Type == ViewMode.VM_HTML).StringValue);
        Assert.Equal("Mail 5", Property(data, "Subject"));
        injector.GetItems(Folder(injector, mailbox, "Drafts"));
        DataInfo rich = injector.GetDataItem(pages[130].Description.obj_id);
        Assert.Equal("{\\rtf1\\ansi\\ansicpg1252\\pard hello world}\r\n", Encoding.ASCII.GetString(Convert.FromBase64String(rich.Views.Find(v => v.Type == ViewMode.VM_RTF).StringValue)));
        Assert.Equal(unchecked((int)0xa7c7c5f1), global::injector.eswrapper.CRC32.CRC32.Calculate(rtf, 16, rtf.Length - 16));
    }

    [Theory]
    [InlineData("message.xml", "Inbox", "IPM.Note", "MIME To", "\"Bob Smith\" <bob@example.com>; ")]
    [InlineData("appointment.xml", "Calendar", "IPM.Appointment", "RequiredAttendees", "bob@example.com; ")]
    [InlineData("contact.xml", "Contacts", "IPM.Contact", "BusinessPhone", "+1 555 0100")]
    [InlineData("task.xml", "Tasks", "IPM.Task", "Companies", "Contoso; ")]
    [InlineData("stickynote.xml", "Notes", "IPM.StickyNote", "NoteColor", "3")]
    [InlineData("journal.xml", "Journal", "IPM.Activity", "LogType", "Phone call")]
    [InlineData("distlist.xml", "Contacts", "IPM.DistList", "SenderName", "Alice Jones")]
    public void InjectEachItemKindAndReadItBack(string file, string folder, string itemClass, string property, string value)
    {
        iInjector injector = Injector();
        ObjId target = Folder(injector, injector.Connect(Host, Alice, Password, null).RootNodes[0].Description.obj_id, folder);

        ItemInfo created = injector.CreateItemInFolder(target, Xml(file));

        ItemType stored = Assert.Single(alice.Folder(folder).Items);
        Assert.Equal(itemClass, stored.ItemClass);
        Assert.Equal(stored.Subject, created.Name);
        Assert.Equal(value, Property(injector.GetDataItem(created.Description.obj_id), property));
    }

    [Fact]
    public void InjectedItemsKeepAttachmentsDatesRecurrenceAndArrays()
    {
        iInjector injector = Injector();
        ObjId mailbox = injector.Connect(Host, Alice, Password, null).RootNodes[0].Description.obj_id;

        ItemInfo message = injector.CreateItemInFolder(Folder(injector, mailbox, "Inbox"), Xml("message.xml"));
        injector.CreateItemInFolder(Folder(injector, mailbox, "Calendar"), Xml("appointment.xml"));
        injector.CreateItemInFolder(Folder(injector, mailbox, "Tasks"), Xml("task.xml"));
        injector.CreateItemInFolder(Folder(injector, mailbox, "Journal"), Xml("journal.xml"));

        Assert.Equal(new DateTime(2024, 3, 15, 10, 30, 0, DateTimeKind.Utc).ToLocalTime(), message.Data.Find(f => f.Name == "@@Column7Msg@@").Time);
        List<FileInfo> files = injector.GetDataItem(message.Description.obj_id).Views.Find(v => v.Type == ViewMode.VM_ATTACHMENTS).Files;
        Assert.Equal("Q1 report", Encoding.ASCII.GetString(files.Find(f => f.Name == "report.txt").Body));
        ItemAttachmentType forwarded = (ItemAttachmentType)Array.Find(alice.Folder("Inbox").Items[0].Attachments, a => a.Name == "Original request");
        Assert.Equal("Bob Smith", ((MessageType)forwarded.Item).From.Item.Name);

        CalendarItemType meeting = (CalendarItemType)alice.Folder("Calendar").Items[0];
        Assert.Equal(new DateTime(2024, 3, 18, 9, 0, 0), meeting.Start);
        WeeklyRecurrencePatternType weekly = Assert.IsType<WeeklyRecurrencePatternType>(meeting.Recurrence.Item);
        Assert.Equal("Monday Wednesday", weekly.DaysOfWeek.Trim());
        Assert.Equal(10, Assert.IsType<NumberedRecurrenceRangeType>(meeting.Recurrence.Item1).NumberOfOccurrences);
        Assert.Equal("agenda.txt", Assert.Single(meeting.Attachments).Name);
        TaskType task = (TaskType)alice.Folder("Tasks").Items[0];
        Assert.IsType<MonthlyRegeneratingPatternType>(task.Recurrence.Item);
        Assert.Equal(new DateTime(2024, 3, 25), task.StartDate);
        Assert.Equal(TaskStatusType.InProgress, task.Status);
        Assert.Equal(120, task.TotalWork);

        Assert.Throws<EswExportToMailboxRootException>(() => injector.CreateItemInFolder(mailbox, Xml("message.xml")));
        ExtendedPropertyType companies = Array.Find(alice.Folder("Journal").Items[0].ExtendedProperty, p => p.ExtendedFieldURI.PropertyId == 0x8539);
        Assert.Equal(new[] { "Contoso", "Fabrikam Ltd" }, ((NonEmptyArrayOfPropertyValuesType)companies.Item).Items);
    }

    [Fact]
    public void Office365InjectorBrowsesAndInjects()
    {
        iInjector injector = Injector(InjectorType.Microsoft365);
        Assert.IsType<O365Wrapper>(injector);
        ObjId mailbox = injector.Connect(Host, Alice, Password, null).RootNodes[0].Description.obj_id;
        ObjId inbox = Folder(injector, mailbox, "Inbox");

        injector.CreateItemInFolder(inbox, Xml("message.xml"));

        Assert.Equal("Quarterly report", Assert.Single(injector.GetItems(inbox)).Name);
    }

    [Fact]
    public void FoldersAreCreatedRenamedAndDeleted()
    {
        iInjector injector = Injector();
        ObjId inbox = Folder(injector, injector.Connect(Host, Alice, Password, null).RootNodes[0].Description.obj_id, "Inbox");

        NodeInfo created = injector.CreateFolder(inbox, "Recovered", IconID.IDI_CALENDAR_FOLDER);
        NodeInfo again = injector.CreateFolder(inbox, "Recovered", IconID.IDI_FOLDER);
        Assert.Equal("IPF.Appointment", alice.Folder("Recovered").FolderClass);
        Assert.Equal("Recovered (1)", again.Name);
        Assert.Equal(2, injector.GetSubCnt(inbox));

        Assert.True(injector.RenameFolder(created.Description.obj_id, "Restored"));
        Assert.False(injector.RenameFolder(again.Description.obj_id, "Restored"));
        Assert.True(injector.DeleteFolder(again.Description.obj_id));
        Assert.Equal(new[] { "Restored" }, alice.Children(alice.Folder(DistinguishedFolderIdNameType.inbox)).ConvertAll(f => f.DisplayName));
        Assert.Equal(1, injector.GetSubCnt(inbox));
        Assert.False(injector.DeleteFolder(inbox));
    }

    [Fact]
    public void StandardInjectionFindsTheOriginalMailboxAndRecreatesTheItemPath()
    {
        iInjector injector = Injector();
        string xml = Xml("original.xml").Replace("{MAILBOX}", alice.Guid.ToString());
        List<string> createdFolders = new List<string>();
        injector.OnFolderCreate += (sender, args) => createdFolders.Add(args.Node.Name);

        ConnectionParameters pars = injector.GetConnectionParametersByMailboxGuid(ESWrapper.GetGuidFromXml(xml), true, Admin, Password);
        Assert.True(pars.IsConnected);
        Assert.Equal(Alice, pars.sourceName);
        Assert.Equal(Host, pars.domain);
        ObjId mailbox = injector.Connect(pars).RootNodes[0].Description.obj_id;
        Assert.True(injector.IsOriginal(mailbox, xml));

        injector.CreateItemInFolder(mailbox, xml, false, true);
        injector.CreateItemInFolder(mailbox, xml, false, true);

        Assert.Equal(new[] { "Recovered", "Inbox" }, createdFolders);
        Assert.Equal(2, alice.Children(alice.Folder("Recovered"))[0].Items.Count);
        Assert.False(injector.GetConnectionParametersByMailboxGuid(Guid.NewGuid().ToString(), false).IsConnected);
    }

    [Fact]
    public void DiagnosticsReportWhatTheyCheck()
    {
        iInjector injector = Injector();
        ConnectionParameters pars = injector.GetConnectionParametersByMailboxGuid(alice.Guid.ToString(), false, Admin, Password);

        List<string> report = injector.GetDiagnostics(pars);

        Assert.Contains("@@ESDiagnostics/DomainControllerFoundInADParamText|" + Host + "@@", report);
        Assert.Contains("@@ESDiagnostics/MailboxFoundInADText@@@@ESDiagnostics/YesMsg@@", report);
        Assert.Contains("@@ESDiagnostics/PortResponding@@@@ESDiagnostics/YesMsg@@", report);
        Assert.Equal("@@ESDiagnostics/MailboxFoundInES@@@@ESDiagnostics/YesMsg@@", report[report.Count - 1]);
        Assert.Null(injector.GetDiagnosticsForExpert(new ConnectionParameters(Host, Alice, Password, null)));
        Assert.Equal("@@ESDiagnostics/LoginError@@", injector.GetDiagnosticsForExpert(new ConnectionParameters(Host, Alice, "wrong", null)));
        Assert.Equal("@@ESDiagnostics/ImpersonationError@@", injector.GetDiagnosticsForExpert(new ConnectionParameters(Host, Alice, Password, Admin)));
    }

    [Fact]
    public void ServerDiscoveryAndMailboxCreation()
    {
        Assert.Equal(new[] { Host }, Injector().GetCasServers());

        MailboxCreator creator = new MailboxCreator { Name = "Carol White", Alias = "carol", UserLogonName = "carol", UpnSuffix = Domain, FirstName = "Carol", LastName = "White", Initials = "CW", Password = Password, Database = "Mailbox Database 01" };
        bool available = false;
        creator.LoadMailboxSettingsLists(Host, "admin", Password, ref available);
        Assert.True(available);
        Assert.Equal(new[] { Domain }, creator.UpnSuffixesList);
        Assert.True(Assert.Single(creator.GetMailboxDatabases(Host, Admin, Password)).IsMounted);
        string[] servers;
        creator.GetExchangeServers(Host, "admin", Password, out servers);
        Assert.Equal(new[] { "exchange", "mbx01", "cas10" }, servers);

        string error;
        Assert.True(creator.CreateMailboxByIp("admin", Password, Host, out error));
        Assert.False(creator.CreateMailboxByName("admin", Password, Host, out error));
        Assert.Equal("The object 'carol' already exists." + Environment.NewLine, error);
        Assert.Equal("carol@" + Domain, Injector().Connect(Host, "carol@" + Domain, Password, null).RootNodes[0].Name);
        Assert.False(creator.CreateMailboxByName("admin", "wrong", Host, out error));
    }
}
