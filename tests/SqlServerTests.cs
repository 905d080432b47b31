using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using AsyncClient.DataTypes.Full;
using injector;
using injector.sqlwrapper;
using Xunit;

// The SQL Server injector (001_eswrapper) as InjectorFactory gives it, against the SQL Server stand-in (stubs/SqlServer),
// started on a free port for each test; the server name the user types, 127.0.0.1,<port>, points the code at it.
public class SqlServerTests : IDisposable
{
    const string Password = "Secr3t!";
    static readonly string StandIn = Path.Combine(Path.GetDirectoryName(typeof(SqlServerTests).Assembly.Location), "SqlServerStandIn.exe");

    Process server;
    string host;

    public SqlServerTests()
    {
        Start(0);
        Run("CREATE DATABASE [Sales]");
        Run("CREATE DATABASE [Archive]");
    }

    public void Dispose()
    {
        server.Kill();
        server.WaitForExit();
    }

    void Start(int port)
    {
        server = Process.Start(new ProcessStartInfo("mono", string.Format("\"{0}\" --port {1} --sa-password {2}", StandIn, port, Password))
        {
            UseShellExecute = false,
            RedirectStandardOutput = true
        });
        string ready = server.StandardOutput.ReadLine();
        host = ready.Substring(ready.LastIndexOf(' ') + 1);
    }

    void Run(string sql, string database = "master")
    {
        using (var connection = new SqlConnection(string.Format("Data Source={0};User ID=sa;Password={1};Initial Catalog={2};Pooling=false", host, Password, database)))
        {
            connection.Open();
            new SqlCommand(sql, connection).ExecuteNonQuery();
        }
    }

    static SQLWrapper Injector()
    {
        return (SQLWrapper)InjectorFactory.CreateInjector(new List<InitParam>(), InjectorType.ExternalSQL);
    }

    static NodeInfo Node(iInjector injector, ObjId parent, string name)
    {
        return injector.GetSubLayer(parent).Find(n => n.Name == name);
    }

    static List<List<string>> Rows(iInjector injector, ObjId table)
    {
        var page = new ItemPage();
        List<ItemInfo> items = injector.GetItemsFirstPage(table, ref page);
        while (page.HaveNext)
        {
            items.AddRange(injector.GetItemsNextPage(table, ref page));
        }
        return items.Select(i => i.Data.Select(f => f.Text).ToList()).ToList();
    }

    // rows and fields as the back end hands them over (UTF-16; NULL as \t^N^\t)
    static byte[] Bcp(params string[][] rows)
    {
        return Encoding.Unicode.GetBytes(string.Concat(rows.Select(r => string.Join("\t*\t&\t^", r.Select(v => v ?? "\t^N^\t")) + "\t^\t&\t*")) + "\0");
    }

    const string Products = "CREATE TABLE [dbo].[Products](\r\n\t[Id] int NOT NULL,\r\n\t[Name] nvarchar(50) NULL,\r\n\t[Code] varchar(10) NOT NULL,\r\n" +
                            "\tCONSTRAINT [PK_Products] PRIMARY KEY ([Id])\r\n)\r\nGO\r\n";

    [Fact]
    public void ConnectGivesServerVersionAndUserDatabases()
    {
        iInjector injector = Injector();

        ConnectionNodes nodes = injector.Connect(host, "sa", Password, false);

        Assert.Equal(host, nodes.ServerNode.Name);
        Assert.Equal(new[] { "Archive", "Sales" }, nodes.RootNodes.Select(n => n.Name).OrderBy(n => n));
        Assert.EndsWith("Server Version: SQL_Server_2016", injector.GetDataNode(nodes.ServerNode.Description.obj_id).Views[0].StringValue);
        Assert.Equal(new List<string> { "Archive", "Sales" }, SQLWrapper.GetSQLServerDBList(host, "sa", Password));
    }

    [Fact]
    public void ConnectRefusalsAreReportedAsTheServerAnswers()
    {
        iInjector injector = Injector();

        Assert.Equal("@@ConnectForms/SqlServer/Messages/LoginFailed@@", Assert.Throws<SQLAuthException>(() => injector.Connect(host, "sa", "wrong", false)).Message);
        Assert.Equal("@@ConnectForms/SqlServer/Messages/SpecifiedDatabaseNotFound@@",
                     Assert.Throws<SQLDBNotFoundException>(() => injector.Connect(host, "sa", Password, "Nowhere")).Message);
        // Mono's client cannot sign in with Kerberos here: the code reports that it cannot connect
        Assert.Equal("@@ConnectForms/SqlServer/Messages/CantConnectToServer@@", Assert.Throws<SQLWException>(() => injector.Connect(host, null, null, true)).Message);
    }

    [Fact]
    public void ReconnectionReportsItsAttempts()
    {
        iInjector injector = Injector();
        ObjId sales = injector.Connect(host, "sa", Password, false).RootNodes.Find(n => n.Name == "Sales").Description.obj_id;
        ObjId tables = Node(injector, sales, "Tables").Description.obj_id;
        int port = int.Parse(host.Split(',')[1]);
        var attempts = new List<string>();
        var ends = new List<bool>();
        injector.OnReconnectionAttempt += (id, current, total, lost) =>
        {
            attempts.Add(current + "/" + total);
            Start(port);
        };
        injector.OnEndReconnecting += connected => ends.Add(connected);

        Dispose();
        injector.GetSubCnt(tables);

        Assert.Equal(new[] { "1/10" }, attempts);
        Assert.Equal(new[] { true }, ends);
    }

    [Fact]
    public void BrowseShowsFoldersObjectsRowsPageByPageAndScripts()
    {
        Run(Products.Replace("GO\r\n", ""), "Sales");
        Run("INSERT INTO [dbo].[Products] VALUES " + string.Join(", ", Enumerable.Range(1, 250).Select(i => string.Format("({0}, N'Item {0}', 'C{0}')", i))), "Sales");
        Run("CREATE VIEW [dbo].[Cheap] AS SELECT [Id], [Name] FROM [dbo].[Products] WHERE [Id] < 10", "Sales");
        Run("CREATE PROCEDURE [dbo].[Touch] AS SELECT 1", "Sales");
        iInjector injector = Injector();
        ObjId sales = injector.Connect(host, "sa", Password, false).RootNodes.Find(n => n.Name == "Sales").Description.obj_id;

        Assert.Equal(new[] { "Programmability", "Tables", "Views" }, injector.GetSubLayer(sales).Select(n => n.Name));
        ObjId tables = Node(injector, sales, "Tables").Description.obj_id;
        Assert.Equal(1, injector.GetSubCnt(tables));
        ObjId products = Node(injector, tables, "dbo.Products").Description.obj_id;
        Assert.Equal(250, injector.GetItemsCnt(products));
        var page = new ItemPage();
        Assert.Equal(100, injector.GetItemsFirstPage(products, ref page).Count);
        Assert.True(page.HaveNext);
        Assert.Equal(100, injector.GetItemsNextPage(products, ref page).Count);
        List<ItemInfo> last = injector.GetItemsNextPage(products, ref page);
        Assert.False(page.HaveNext);
        Assert.Equal(new[] { "250", "Item 250", "C250" }, last.Last().Data.Select(f => f.Text));
        Assert.Equal("INSERT [dbo].[Products] ([Id], [Name], [Code])\r\n\tVALUES (250, N'Item 250', N'C250')",
                     injector.GetDataItem(last.Last().Description.obj_id).Views[0].StringValue);
        string create = injector.GetDataNode(products).Views[0].StringValue;
        Assert.Contains("[Code] [varchar](10)", create);
        Assert.Contains("CONSTRAINT [PK_Products] PRIMARY KEY", create);

        ObjId views = Node(injector, sales, "Views").Description.obj_id;
        Assert.Equal(1, injector.GetSubCnt(views));
        ObjId cheap = Node(injector, views, "dbo.Cheap").Description.obj_id;
        Assert.Equal(9, injector.GetItemsCnt(cheap));
        Assert.StartsWith("CREATE VIEW [dbo].[Cheap] AS SELECT", injector.GetDataNode(cheap).Views[0].StringValue);
        ObjId procedures = Node(injector, Node(injector, sales, "Programmability").Description.obj_id, "Procedures").Description.obj_id;
        Assert.Equal("CREATE PROCEDURE [dbo].[Touch] AS SELECT 1\r\nGO", injector.GetDataNode(Node(injector, procedures, "dbo.Touch").Description.obj_id).Views[0].StringValue);
    }

    [Fact]
    public void ScriptsKeepTypeSizesAndRowValues()
    {
        Run("CREATE TABLE [dbo].[Orders]([Id] int NOT NULL, [ProductId] int NULL, [Note] nvarchar(20) NOT NULL, [Price] decimal(12,6) NULL)", "Sales");
        Run("INSERT INTO [dbo].[Orders] VALUES (1, NULL, N'', 1.234567)", "Sales");
        Run("CREATE TYPE [dbo].[Amount] FROM decimal(9,2) NOT NULL", "Sales");
        Run("CREATE TABLE [dbo].[Tags]([Row] uniqueidentifier ROWGUIDCOL NOT NULL, [Ref] uniqueidentifier NULL)", "Sales");
        iInjector injector = Injector();
        ObjId sales = injector.Connect(host, "sa", Password, false).RootNodes.Find(n => n.Name == "Sales").Description.obj_id;
        ObjId orders = Node(injector, Node(injector, sales, "Tables").Description.obj_id, "dbo.Orders").Description.obj_id;
        ObjId programmability = Node(injector, sales, "Programmability").Description.obj_id;
        var page = new ItemPage();

        Assert.Equal("INSERT [dbo].[Orders] ([Id], [ProductId], [Note], [Price])\r\n\tVALUES (1, NULL, N'', 1.234567)",
                     injector.GetDataItem(injector.GetItemsFirstPage(orders, ref page)[0].Description.obj_id).Views[0].StringValue);
        Assert.Contains("FROM decimal(9,2) NOT NULL", injector.GetDataNode(Node(injector, Node(injector, programmability, "UserTypes").Description.obj_id, "dbo.Amount").Description.obj_id).Views[0].StringValue);
        string tags = injector.GetDataNode(Node(injector, Node(injector, sales, "Tables").Description.obj_id, "dbo.Tags").Description.obj_id).Views[0].StringValue;
        Assert.Contains("[Row] [uniqueidentifier] ROWGUIDCOL NOT NULL", tags);
        Assert.DoesNotContain("[Ref] [uniqueidentifier] ROWGUIDCOL", tags);
    }

    [Fact]
    public void TwoServersKeepTheirOwnDatabases()
    {
        Run("CREATE TABLE [dbo].[Codes]([Id] int NOT NULL)", "Sales");
        Process first = server;
        string firstHost = host;
        Start(0);
        try
        {
            Run("CREATE DATABASE [Sales]");
            iInjector injector = Injector();
            ObjId firstSales = injector.Connect(firstHost, "sa", Password, false).RootNodes.Find(n => n.Name == "Sales").Description.obj_id;
            ObjId secondSales = injector.Connect(host, "sa", Password, false).RootNodes.Find(n => n.Name == "Sales").Description.obj_id;

            Assert.Equal(1, injector.GetSubCnt(Node(injector, firstSales, "Tables").Description.obj_id));
            Assert.Equal(0, injector.GetSubCnt(Node(injector, secondSales, "Tables").Description.obj_id));
        }
        finally
        {
            first.Kill();
            first.WaitForExit();
        }
    }

    [Fact]
    public void InjectCreatesTheObjectAndItsRows()
    {
        SQLWrapper injector = Injector();
        ObjId archive = injector.Connect(host, "sa", Password, false).RootNodes.Find(n => n.Name == "Archive").Description.obj_id;
        injector.GetSubLayer(archive);
        var errors = new List<SQLServerInjectionException>();

        NodeInfo created = injector.CreateObject(archive, (uint)FolderTypes.Tables, Products, "[dbo].[Restored]");
        uint count = injector.ExportRow(created.Description.obj_id, Bcp(new[] { "1", "Tea", "T-1" }, new[] { "2", null, "C-2" }), ref errors);
        ObjId original = null;
        uint toOriginal = injector.ExportRowOriginal(archive, Bcp(new[] { "3", "Milk", "M-3" }), Products, ref original, ref errors, "[dbo].[Restored]");

        Assert.Equal("dbo.Restored", created.Name);
        Assert.Equal(new[] { 2u, 1u }, new[] { count, toOriginal });
        Assert.Equal(created.Description.obj_id.Id, original.Id);
        Assert.Empty(errors);
        Assert.Equal(new[] { new List<string> { "1", "Tea", "T-1" }, new List<string> { "2", "NULL", "C-2" }, new List<string> { "3", "Milk", "M-3" } },
                     Rows(injector, created.Description.obj_id));
        NodeInfo view = injector.CreateObject(archive, (uint)FolderTypes.Views, "CREATE VIEW [dbo].[Teas] AS SELECT [Id] FROM [dbo].[Restored] WHERE [Name] = N'Tea'\r\nGO\r\n", "[dbo].[Teas]");
        Assert.Equal(1, injector.GetItemsCnt(view.Description.obj_id));
    }

    [Fact]
    public void InjectReportsExistingObjectsAndRefusedRows()
    {
        SQLWrapper injector = Injector();
        ObjId archive = injector.Connect(host, "sa", Password, false).RootNodes.Find(n => n.Name == "Archive").Description.obj_id;
        injector.GetSubLayer(archive);
        var errors = new List<SQLServerInjectionException>();
        ObjId first = injector.CreateObject(archive, (uint)FolderTypes.Tables, Products, "[dbo].[Restored]").Description.obj_id;
        injector.ExportRow(first, Bcp(new[] { "1", "Tea", "T-1" }), ref errors);

        NodeInfo again = injector.CreateObject(archive, (uint)FolderTypes.Tables, Products, "[dbo].[Restored]");
        uint count = injector.ExportRow(again.Description.obj_id, Bcp(new[] { "1", "Tea", "T-1" }, new[] { "3", "Coffee", "far too long a code" }, new[] { "4", "Milk", "M-4" }), ref errors);

        Assert.Equal(first.Id, again.Description.obj_id.Id);
        Assert.Equal(1u, count);
        Assert.Equal(new[] { 2627, 8152 }, errors.Select(e => e.Number));
        Assert.Equal(2715, Assert.Throws<SQLServerInjectionException>(() => injector.CreateObject(archive, (uint)FolderTypes.Tables,
                     "CREATE TABLE [dbo].[Calls](\r\n\t[Id] int NOT NULL,\r\n\t[Phone] [dbo].[Phone] NULL\r\n)\r\nGO\r\n", "[dbo].[Calls]")).Number);
    }

    [Fact]
    public void ScriptsOfALiveTableRecreateItElsewhere()
    {
        Run("CREATE TABLE [dbo].[Codes]([Id] int IDENTITY(1,1) NOT NULL, [Code] char(4) NOT NULL, [Data] varbinary(8) NULL, [Note] varchar(20) NULL)", "Sales");
        SQLWrapper injector = Injector();
        List<NodeInfo> databases = injector.Connect(host, "sa", Password, false).RootNodes;
        ObjId sales = databases.Find(n => n.Name == "Sales").Description.obj_id;
        ObjId archive = databases.Find(n => n.Name == "Archive").Description.obj_id;
        injector.GetSubLayer(archive);
        string script = injector.GetDataNode(Node(injector, Node(injector, sales, "Tables").Description.obj_id, "dbo.Codes").Description.obj_id).Views[0].StringValue;
        var errors = new List<SQLServerInjectionException>();

        NodeInfo copy = injector.CreateObject(archive, (uint)FolderTypes.Tables, script, "[dbo].[Codes]");
        injector.ExportRow(copy.Description.obj_id, Bcp(new[] { "7", "ABCD", "0102", "twenty characters.." }), ref errors);

        Assert.Empty(errors);
        Assert.Equal(new[] { new List<string> { "7", "ABCD", "0x0102", "twenty characters.." } }, Rows(injector, copy.Description.obj_id));
    }
}
