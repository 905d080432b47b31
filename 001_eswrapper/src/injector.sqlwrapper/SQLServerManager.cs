/*
 * Wraps one SQLConnection to browse and fill a SQL Server instance. It lists databases and catalog
 * objects, counts and pages table rows, scripts user types, foreign keys and module definitions,
 * creates databases, runs GO-separated scripts and bulk-loads delimited .bcp text. Queries are
 * built as formatted strings, using QuoteName for [..] identifiers and QuoteLiteral for N'..'
 * literals, and run through ActiveConnection. The constructor must create that connection first,
 * and it relays the connection's reconnection events as this class's own. ExecuteScripts drives
 * loading: listed .sql files go to ExecuteSQLScript, and .bcp files go to InsertBCPToTable, which
 * shapes its rows from GetTableShema.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Data;
using AsyncClient.DataTypes.Full;
using System.IO;
using AsyncClient.DataTypes.Enums;
using System.Net;
using AsyncClient.DataTypes;
using System.Globalization;

namespace injector.sqlwrapper
{
    /// <summary>
    /// Holds one connection for its whole life. Equals treats two managers as equal when they reach
    /// the same server and instance, even when the host is spelled differently.
    /// </summary>
    public class SQLServerManager
    {
        #region Properties
        #region ActiveConnection
        /// <summary>
        /// Created once in the constructor and never replaced; every property and query below goes
        /// through it.
        /// </summary>
        SQLConnection ActiveConnection { get; set;}
        #endregion

        #region ReconnectionAttempt

        /// <summary>
        /// Signature of the reconnection notice: attempt number, total number of attempts and
        /// whether the connection was lost, passed on unchanged from the connection's own event.
        /// </summary>
        public delegate void ReconnectionDeleg(int currentNumber, int totatlNumber, bool connectionLost);

        /// <summary>
        /// Raised by the constructor's relay handler each time the underlying connection reports an
        /// attempt; with no subscribers the notice is dropped.
        /// </summary>
        public event ReconnectionDeleg ReconnectionAttempt;
        #endregion

        #region OnEndReconnecting
        /// <summary>
        /// Relayed from the connection with its single flag telling whether reconnecting ended
        /// connected.
        /// </summary>
        public event EndReconnectingDeleg OnEndReconnecting;
        #endregion

        #region SQLVer
        public SQLVersions SQLVer
        {
            get
            {
                return ActiveConnection.SQLVer;
            }
        }
        #endregion

        #region State
        public ConnectionState State
        {
            get
            {
                // InsertBCPToTable checks this after every failed value or row and stops early
                // when it is not Open.
                return ActiveConnection.State;
            }
        }
        #endregion

        #region StopReconnection
        public void StopReconnection()
        {
            // Forwards to the connection; this class keeps no reconnection state of its own.
            ActiveConnection.StopReconnection();
        }
        #endregion

        #region Id
        public ObjId Id { get; set; }
        #endregion
        #endregion
        #region Methods
        #region Equals
        public override bool Equals(object obj)
        {
            // A null or foreign object fails this test, so the cast below never yields null.
            if (!(obj is SQLServerManager))
                return false;

            SQLServerManager sqlServerManager = obj as SQLServerManager;

            // null check
            if (String.IsNullOrEmpty(sqlServerManager.ActiveConnection.DataSource) || String.IsNullOrEmpty(this.ActiveConnection.DataSource))
                return false;

            if (sqlServerManager.ActiveConnection.SQLVer == this.ActiveConnection.SQLVer)
            {
                if (sqlServerManager.ActiveConnection.DataSource == this.ActiveConnection.DataSource)
                    return true;

                // Index 0 holds the host and index 1, when present, the instance name.
                string[] first = sqlServerManager.ActiveConnection.DataSource.Split('\\');
                string[] second = this.ActiveConnection.DataSource.Split('\\');

                // Different part counts, such as a default instance against a named one, fall
                // through to false.
                if (first.Length == second.Length) //comparind server name and server instance name
                {
                    IPAddress[] firstArr;
                    IPAddress[] secondArr;
                    // Both lookups must succeed; a lookup error makes the servers count as
                    // different instead of propagating.
                    try
                    {
                        firstArr = Dns.GetHostAddresses(first[0]);
                        secondArr = Dns.GetHostAddresses(second[0]);
                    }
                    catch (Exception)
                    {
                        return false;
                    }

                    bool isIpEqual = false;

                    // Every pair is compared; one shared address among all resolved addresses is
                    // enough.
                    foreach (IPAddress i in firstArr)
                    {
                        foreach (IPAddress j in secondArr)
                        {
                            if (i.Equals(j))
                                isIpEqual = true;
                        }
                    }

                    if (isIpEqual) //Ip2 equals
                    {
                        // The lengths are already equal here, so this means both names carry an
                        // instance part, which must match exactly as a case-sensitive string. Any
                        // other equal count, including bare host names, is decided by the address
                        // match alone.
                        if (first.Length == 2 || second.Length == 2) //if at 1 item no instance name
                        {
                            if (first[1] == second[1])
                                return true;
                        }
                        else //both not instance
                            return true;
                    }
                }
            }

            return false;
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Builds the connection from the given credentials and optional initial database, then
        /// subscribes relay handlers so callers can subscribe to this class's events instead of the
        /// connection's. Any failure is logged and rethrown with its original stack trace.
        /// </summary>
        public SQLServerManager(string domain, string username, string password, bool bDefaultCredential, string dbName = "")
        {
            try
            {
                ActiveConnection = new SQLConnection(domain, username, password, bDefaultCredential, dbName);

                ActiveConnection.ReconnectionAttempt += (int connectionNumber, int totalconnectionNumber, bool connectionLost) =>
                {
                    // Copying the event to a local before the null check means a handler removed
                    // between the check and the call cannot cause a null invocation.
                    ReconnectionDeleg reconnectionDeleg = ReconnectionAttempt;
                    if (reconnectionDeleg != null)
                        reconnectionDeleg(connectionNumber, totalconnectionNumber, connectionLost);
                };


                ActiveConnection.OnEndReconnecting += (bool isConnected) =>
                {
                    EndReconnectingDeleg endReconnectingDeleg = OnEndReconnecting;
                    if (endReconnectingDeleg != null)
                        endReconnectingDeleg(isConnected);
                };
            }
            catch (Exception ex)
            {
                Logger.WriteError(ex);
                throw;
            }
        }
        #endregion

        #region QuoteName
        /// <summary>
        /// Escapes a value for use inside [ ] delimiters by doubling each closing bracket: a]b
        /// becomes a]]b. Null stays null, which string.Format renders as empty text.
        /// </summary>
        private static string QuoteName(string value)
        {
            return value == null ? null : value.Replace("]", "]]");
        }
        #endregion

        #region QuoteLiteral
        /// <summary>
        /// Escapes a value for use inside a '...' or N'...' literal by doubling each single quote:
        /// O'Brien becomes O''Brien. Null stays null.
        /// </summary>
        private static string QuoteLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
        #endregion

        #region TypeSuffix
        /// <summary>
        /// Builds the length or precision suffix for a CREATE TYPE base type. Examples: decimal
        /// with prec 18 and scale 2 gives (18,2); varchar with prec 50 gives (50); char with prec 1
        /// gives an empty suffix, so the type is written bare; datetime2 with scale 7 gives (7);
        /// int gives an empty suffix.
        /// </summary>
        private static string TypeSuffix(string typeName, int prec, int scale)
        {
            switch (typeName)
            {
                case "decimal":
                case "numeric":
                    return string.Format("({0},{1})", prec, scale);
                case "char":
                case "varchar":
                case "nchar":
                case "nvarchar":
                case "binary":
                case "varbinary":
                    // A precision of 1 or less adds no suffix.
                    return prec > 1 ? string.Format("({0})", prec) : "";
                case "datetime2":
                case "time":
                case "datetimeoffset":
                    return string.Format("({0})", scale);
                default:
                    return "";
            }
        }
        #endregion

        #region  GetDbList
        /// <summary>
        /// Returns the online, accessible user databases. State 0 is ONLINE, HAS_DBACCESS drops
        /// databases the login cannot open, the four system databases and a distribution database
        /// are left out, and a non-null source_database_id marks a snapshot. With a name, the same
        /// filters apply to that one database, so an empty list means it is missing, offline or not
        /// accessible.
        /// </summary>
        public List<ServerInfo> GetDbList(string dbName = "")
        {
            List<ServerInfo> result = new List<ServerInfo>();

            var reader = ActiveConnection.ExecuteReader(string.IsNullOrEmpty(dbName) ? "SELECT database_id, name  FROM sys.databases WHERE state = 0 and HAS_DBACCESS(name) = 1 and name not in ('master','tempdb','model','msdb') and is_distributor = 0 and isnull(source_database_id,0) = 0"
                                                                                     : string.Format("SELECT database_id, name  FROM sys.databases WHERE name = N'{0}' and state = 0 and HAS_DBACCESS(name) = 1 and name not in ('master','tempdb','model','msdb') and is_distributor = 0 and isnull(source_database_id,0) = 0", QuoteLiteral(dbName))
                                                         , CommandBehavior.Default);
            // database_id arrives as int and is unboxed before widening to the unsigned Id.
            while (reader.Read())
            {
                var itemInfo = new ServerInfo()
                {
                    Id = Convert.ToUInt64((int)reader[0]),
                    Name = reader[1].ToString()
                };
                result.Add(itemInfo);
            }
            reader.Close();

            return result;
        }
        #endregion

        #region GetItemsList
        /// <summary>
        /// Lists the objects of one browser folder in the given database. The switch picks a query
        /// template whose {0} receives the bracket-escaped database name and whose three columns
        /// are id, object name and schema name. It also picks the type, icon and view settings
        /// stamped on every result. When itemName has a name, an extra schema-and-name filter
        /// narrows the result to that one object.
        /// </summary>
        public List<ServerInfo> GetItemsList(int folderType, string dbName, ObjectName itemName)
        {
            List<ServerInfo> result = new List<ServerInfo>();

            string sqlQuery = "";
            ObjectTypes type = ObjectTypes.TYPE_ROOT;
            AsyncClient.DataTypes.Enums.IconID icon = 0;
            ListMode listMode = 0;
            SubView subView = 0;

            // Folders with no listMode or subView assignment keep the zero defaults set above;
            // unlisted folder types leave the query empty.
            switch ((FolderTypes)folderType)
            {
                case FolderTypes.Tables:
                    // sys.tables gains is_filetable in SQL Server 2012, so older versions use the
                    // query without that filter.
                    sqlQuery = ActiveConnection.SQLVer >= SQLVersions.SQLServer2012 ? "USE [{0}] SELECT object_id, i.name, s.name FROM sys.tables i left join sys.schemas s on i.schema_id = s.schema_id WHERE is_filetable =0 and type='U'"
                                                                                    : "USE [{0}] SELECT object_id, i.name, s.name FROM sys.tables i left join sys.schemas s on i.schema_id = s.schema_id WHERE type='U'";
                    type = ObjectTypes.TYPE_TABLE;
                    icon = IconID.IconTable;
                    listMode = ListMode.WithSubView;
                    subView = SubView.Rows;
                    break;
                case FolderTypes.Views:
                    sqlQuery = "USE [{0}] SELECT object_id, i.name, s.name FROM sys.objects i left join sys.schemas s on i.schema_id = s.schema_id WHERE i.type = 'V'";
                    type = ObjectTypes.TYPE_VIEW;
                    icon = IconID.IconView;
                    listMode = ListMode.WithSubView;
                    subView = SubView.Rows;
                    break;
                case FolderTypes.Procedures:
                    sqlQuery = "USE [{0}] SELECT object_id, i.name, s.name FROM sys.objects i left join sys.schemas s on i.schema_id = s.schema_id WHERE i.type = 'P'";
                    type = ObjectTypes.TYPE_PROCEDURE;
                    icon = IconID.IconSP;
                    listMode = ListMode.Default;
                    subView = 0;
                    break;
                case FolderTypes.Functions:
                    sqlQuery = "USE [{0}] SELECT object_id, i.name, s.name FROM sys.objects i left join sys.schemas s on i.schema_id = s.schema_id WHERE i.type in ('FN','TF')";
                    type = ObjectTypes.TYPE_FUNCTION;
                    icon = IconID.IconFunction;
                    break;
                case FolderTypes.ForeignKeys:
                    sqlQuery = "USE [{0}] SELECT object_id, i.name, s.name FROM sys.objects i left join sys.schemas s on i.schema_id = s.schema_id WHERE i.type = 'F'";
                    type = ObjectTypes.TYPE_FOREIGNKEY;
                    icon = IconID.IconForeignKey;
                    break;
                case FolderTypes.UserTypes:
                    // User types have no object_id, so user_type_id serves as the item Id here.
                    sqlQuery = "USE [{0}] SELECT i.user_type_id, i.name, s.name FROM sys.types i left join sys.schemas s on i.schema_id = s.schema_id WHERE is_user_defined =1";
                    type = ObjectTypes.TYPE_USERTYPE;
                    icon = IconID.IconUserType;
                    break;
                case FolderTypes.Triggers:
                    sqlQuery = "USE [{0}] SELECT object_id, i.name, s.name FROM sys.objects i left join sys.schemas s on i.schema_id = s.schema_id WHERE i.type = 'TR'";
                    type = ObjectTypes.TYPE_TRIGGER;
                    icon = IconID.IconTrigger;
                    break;
                case FolderTypes.Defaults:
                    sqlQuery = "USE [{0}] SELECT object_id, i.name, s.name FROM sys.objects i left join sys.schemas s on i.schema_id = s.schema_id WHERE i.type = 'D'";
                    type = ObjectTypes.TYPE_DEFAULTCONSTRAINT;
                    icon = IconID.IconUserType;
                    break;
                case FolderTypes.Rules:
                    sqlQuery = "USE [{0}] SELECT object_id, i.name, s.name FROM sys.objects i left join sys.schemas s on i.schema_id = s.schema_id WHERE i.type = 'R'";
                    type = ObjectTypes.TYPE_RULE;
                    icon = 0;
                    break;
                default:
                    break;
            }

            // The template is formatted before the filter is appended, so braces in an item name
            // cannot disturb this string.Format call.
            sqlQuery = string.Format(sqlQuery, QuoteName(dbName));
            // Every template ends in a WHERE clause with the aliases i and s, so the filter can be
            // appended with a plain and.
            if (itemName != null && !string.IsNullOrEmpty(itemName.Name))
            {
                sqlQuery += string.Format(" and s.name = N'{0}' and i.name = N'{1}'", itemName.QuotedSchema, itemName.QuotedName);
            }
            // Only an empty query skips the read, and the result is then an empty list.
            if (!string.IsNullOrEmpty(sqlQuery))
            {
                var reader = ActiveConnection.ExecuteReader(sqlQuery, CommandBehavior.Default);

                while (reader.Read())
                {
                    // Convert.ToUInt64 accepts the boxed int ids directly; Schema falls back to
                    // empty text if a query returns fewer than three columns.
                    ServerInfo dataInfo = new ServerInfo()
                    {
                        Id = Convert.ToUInt64(reader[0]),
                        Name = reader[1].ToString(),
                        Schema = reader.FieldCount<3 ? "" : reader[2].ToString(),
                        Type = type,
                        IconId = icon,
                        CountType = subView,
                        ListMode = listMode
                    };
                    result.Add(dataInfo);
                }
                reader.Close();
            }
            return result;
        }
        #endregion

        #region GetItemsCnt
        /// <summary>
        /// Counts the objects of one folder type with a scalar count(*) query. For views,
        /// procedures, foreign keys and defaults it uses their dedicated catalog views in place of
        /// the type filters used by GetItemsList. A null scalar gives 0.
        /// </summary>
        public int GetItemsCnt(int folderType, string dbName)
        {
            string sqlQuery = "";

            switch ((FolderTypes)folderType)
            {
                case FolderTypes.Tables:
                    sqlQuery = ActiveConnection.SQLVer >= SQLVersions.SQLServer2012 ? "USE [{0}] SELECT count(*) FROM sys.tables WHERE is_filetable =0 and type='U'"
                                                                                    : "USE [{0}] SELECT count(*) FROM sys.tables WHERE type='U'";
                    break;
                case FolderTypes.Views:
                    sqlQuery = "USE [{0}] SELECT count(*) FROM sys.views";
                    break;
                case FolderTypes.Procedures:
                    sqlQuery = "USE [{0}] SELECT count(*) FROM sys.procedures";
                    break;
                case FolderTypes.Functions:
                    sqlQuery = "USE [{0}] SELECT count(*) FROM sys.objects WHERE type in ('FN','TF')";
                    break;
                case FolderTypes.ForeignKeys:
                    sqlQuery = "USE [{0}] SELECT count(*) FROM sys.foreign_keys";
                    break;
                case FolderTypes.Triggers:
                    sqlQuery = "USE [{0}] SELECT count(*) FROM sys.objects WHERE type ='TR'";
                    break;
                case FolderTypes.UserTypes:
                    sqlQuery = "USE [{0}] SELECT count(*) FROM sys.types WHERE is_user_defined =1";
                    break;
                case FolderTypes.Defaults:
                    sqlQuery = "USE [{0}] SELECT count(*) FROM sys.default_constraints";
                    break;
                case FolderTypes.Rules:
                    sqlQuery = "USE [{0}] SELECT count(*) FROM sys.objects WHERE type ='R'";
                    break;
                default:
                    break;
            }

            // count(*) arrives boxed as int, so a direct cast unboxes it.
            object scalar = ActiveConnection.ExecuteScalar(string.Format(sqlQuery, QuoteName(dbName)));
            if (scalar != null)
                return (int)scalar;
            else
                return 0;
        }
        #endregion

        #region GetTableItemsCnt
        /// <summary>
        /// Reads the stored row count from sysindexes instead of scanning the table. indid 0 is the
        /// heap row and indid 1 the clustered index row, and a table has exactly one of these.
        /// Schema and table are bracket-escaped and then quote-escaped because they sit inside the
        /// N'...' argument of OBJECT_ID: table a]b'c in dbo becomes N'[dbo].[a]]b''c]'.
        /// </summary>
        public int GetTableItemsCnt(string dbName, string tableName, string tableSchema)
        {
            int cnt = 0;
            cnt = (int)ActiveConnection.ExecuteScalar(string.Format("USE [{0}] SELECT CONVERT(int, rows) FROM sysindexes WHERE id = OBJECT_ID(N'[{1}].[{2}]') AND indid < 2", QuoteName(dbName), QuoteLiteral(QuoteName(tableSchema)), QuoteLiteral(QuoteName(tableName))));

            return cnt;
        }
        #endregion

        #region GetViewItemsCnt
        /// <summary>
        /// Views have no stored row count, so this runs a full count(*) over the view; bracket
        /// escaping is enough because the names appear only as identifiers.
        /// </summary>
        public int GetViewItemsCnt(string dbName, string viewName, string viewSchema)
        {
            int cnt = 0;
            cnt = (int)ActiveConnection.ExecuteScalar(string.Format("USE [{0}] SELECT count(*) FROM [{1}].[{2}]", QuoteName(dbName), QuoteName(viewSchema), QuoteName(viewName)));

            return cnt;
        }
        #endregion

        #region GetTablePage
        /// <summary>
        /// Fetches cnt rows after the first startRow rows of a table, together with column
        /// metadata. ROW_NUMBER over (SELECT 1) numbers rows without a defined sort, and the outer
        /// query keeps numbers above startRow. Example: startRow 100 and cnt 50 return rows
        /// numbered 101 to 150, which get Ids 100 to 149. An empty database or table name returns a
        /// TableInfo with no columns or rows.
        /// </summary>
        public TableInfo GetTablePage(string dbName, ObjectName tableName, int startRow, int cnt)
        {
            TableInfo tbInfo = new TableInfo(tableName);
            try
            {
                if (!string.IsNullOrEmpty(dbName) && !string.IsNullOrEmpty(tableName.Name))
                {
                    var reader = ActiveConnection.ExecuteReader(string.Format(@"USE [{0}] select top {4} * from
                                                (select ROW_NUMBER() OVER (ORDER BY (SELECT 1)) AS _ROW_NUM_, *
                                                  FROM [{1}].[{2}]) x
                                                  WHERE _ROW_NUM_ > {3}", QuoteName(dbName), QuoteName(tableName.Schema), QuoteName(tableName.ToString()), startRow, cnt)
                                                , CommandBehavior.Default);

                    // Column metadata is gathered only while the first row is read, so a page with
                    // no rows also has no Columns.
                    bool isTbStructureFilled = true;
                    int rowCnt = 0;
                    // The schema table lists _ROW_NUM_ first, so its row i describes reader
                    // ordinal i.
                    DataTable tbShema = reader.GetSchemaTable();
                    while (reader.Read())
                    {
                        var row = new RowItemInfo();

                        row.Id = Convert.ToUInt64(startRow + rowCnt);
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            // The helper row-number column is skipped, so fields and columns line
                            // up with the table's own columns.
                            if (reader.GetName(i) != "_ROW_NUM_")
                            {
                                if (isTbStructureFilled)
                                {
                                    var item = new ColumnItemInfo();
                                    item.Name = (string)tbShema.Rows[i]["ColumnName"];
                                    item.Type = (string)tbShema.Rows[i]["DataTypeName"];
                                    
                                    item.IsReadOnly = (bool)tbShema.Rows[i]["IsReadOnly"];
                                    item.IsAutoIncrement = (bool)tbShema.Rows[i]["IsAutoIncrement"];
                                    item.NumericPrecision = Convert.ToInt32(tbShema.Rows[i]["NumericPrecision"]);
                                    item.NumericScale = Convert.ToInt32(tbShema.Rows[i]["NumericScale"]);

                                    tbInfo.Columns.Add(item);
                                }
                                FieldItemInfo fieldItem = new FieldItemInfo();

                                try
                                {
                                    string targetItemName = reader.GetDataTypeName(i);

                                    if (!reader.IsDBNull(i))
                                    {
                                        if (targetItemName.Contains("sys.geography") || targetItemName.Contains("sys.geometry") || targetItemName.Contains("sys.hierarchyid"))
                                        {
                                            // GetBytes with a null buffer returns the field's
                                            // length, which sizes the array for the second call
                                            // that copies the bytes.
                                            long bytesCnt = reader.GetBytes(i, 0, null, 0, 0);
                                            fieldItem.Value = new byte[bytesCnt];
                                            reader.GetBytes(i, 0, (byte[])fieldItem.Value, 0, Convert.ToInt32(bytesCnt));

                                            // Reader ordinal i sits one past its position in
                                            // tbInfo.Columns because _ROW_NUM_ occupies ordinal 0
                                            // and was never added.
                                            tbInfo.Columns[i - 1].Type = "binary";
                                        }

                                        // bit is returned as 0 or 1 instead of a Boolean.
                                        if (targetItemName == "bit")
                                            fieldItem.Value = Convert.ToInt32(reader.GetBoolean(i));

                                        // Still null here only when neither special case set a
                                        // value.
                                        if (fieldItem.Value == null)
                                            fieldItem.Value = reader.GetValue(i);
                                    }
                                    else
                                        fieldItem.Value = System.DBNull.Value;
                                }
                                catch (Exception)
                                {
                                    // Any read failure stores a placeholder text for this field
                                    // and keeps the row, so one bad cell does not abort the page.
                                    fieldItem.Value = "<Unsupported type>";
                                }
                                row.Fields.Add(fieldItem);
                            }
                        }
                        tbInfo.Rows.Add(row);
                        // Cleared after the first row so the metadata is added once.
                        isTbStructureFilled = false;
                        rowCnt++;
                    }
                    reader.Close();
                }
            }
            catch (Exception)
            {
                // Rethrows unchanged, so callers see the original exception and stack trace.
                throw;
            }

            return tbInfo;
        }
        #endregion

        #region StringToByteArray
        /// <summary>
        /// Decodes hex text two characters per byte: 0AFF gives 0x0A and 0xFF. An odd length makes
        /// the last Substring call throw, and a non-hex pair makes Convert.ToByte throw.
        /// </summary>
        private static byte[] StringToByteArray(string hex)
        {
            int NumberChars = hex.Length;
            byte[] bytes = new byte[NumberChars / 2];
            for (int i = 0; i < NumberChars; i += 2)
                bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);

            return bytes;
        }
        #endregion

        #region CreateDb
        /// <summary>
        /// Creates a database and does nothing for an empty name. Without a folder, the server
        /// chooses the file locations; with one, the data and log files go there. Example: dbName
        /// Sales and folder C:\Data give logical files Sales and Sales_log at C:\Data\Sales.mdf and
        /// C:\Data\Sales_log.ldf.
        /// </summary>
        public void CreateDb(string dbName, string folder = "")
        {
            try
            {
                if (string.IsNullOrEmpty(dbName))
                    return;

                if (string.IsNullOrEmpty(folder))
                {
                    ActiveConnection.ExecuteNonQuery(string.Format("CREATE DATABASE [{0}]", QuoteName(dbName)));
                }
                else
                {
                    // Path.ChangeExtension replaces any extension already in the name, so a
                    // database named Sales.v2 gets files Sales.mdf and Sales.ldf.
                    ActiveConnection.ExecuteNonQuery(string.Format("CREATE DATABASE [{0}] ON (Name = [{1}], Filename='{2}') LOG ON (Name=[{3}], Filename='{4}')", QuoteName(dbName)
                                                                                                                             , QuoteName(dbName), QuoteLiteral(Path.Combine(folder, Path.ChangeExtension(dbName, ".mdf")))
                                                                                                                             , QuoteName(dbName + "_log"), QuoteLiteral(Path.Combine(folder, Path.ChangeExtension((string)(dbName + "_log"), ".ldf")))));
                }

            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region ExecuteScripts
        /// <summary>
        /// Runs a list file line by line, in order. Each line loses its first two characters, and
        /// the rest is a file name relative to the list file's folder. .sql files run through
        /// ExecuteSQLScript in dbName, and .bcp files load through InsertBCPToTable. Because order
        /// is kept, a script that creates a table must be listed before the .bcp file that fills
        /// it. An empty path does nothing.
        /// </summary>
        public void ExecuteScripts(string scriptPath, string dbName)
        {
            try
            {
                if (string.IsNullOrEmpty(scriptPath))
                    return;

                string folderPath = Path.GetDirectoryName(scriptPath);
                string[] files = File.ReadAllLines(scriptPath);

                foreach (string item in files)
                {
                    // Lines shorter than two characters become an empty name and match neither
                    // extension.
                    string fileName = item.Length >= 2 ? item.Remove(0, 2) : "";
                    if (Path.GetExtension(fileName) == ".sql" && !string.IsNullOrEmpty(fileName))
                    {
                        ExecuteSQLScript(Path.Combine(folderPath, fileName), dbName, "", FolderTypes.Programmability, "");
                    }
                    if (Path.GetExtension(fileName) == ".bcp")
                    {
                        var errors = new List<SQLServerInjectionException>();
                        if (!string.IsNullOrEmpty(fileName))
                        {
                            // The target table is the text between the first [ and the first ],
                            // always in schema dbo: a remaining name Data[Orders].bcp loads
                            // dbo.Orders. A name without both brackets makes Substring throw,
                            // which ends the whole run.
                            string tableName = fileName.Substring(fileName.IndexOf('[') + 1, fileName.IndexOf(']') - (fileName.IndexOf('[') + 1));
                            InsertBCPToTable(dbName, new ObjectName("dbo", tableName), ref errors, Path.Combine(folderPath, fileName));
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region InsertBCPToTable
        /// <summary>
        /// Parses delimited text into a DataTable shaped like the target table and bulk-writes it
        /// through the connection. Text comes from filePath when given, otherwise from bcp. Each
        /// failure is logged and added to errors with a stage code: 1 column setup, 2 value
        /// conversion, 3 row add, 4 anything else. Processing continues unless the connection is no
        /// longer Open. Returns rows minus errors, or 0 when there is no text or processing stops
        /// early.
        /// </summary>
        public int InsertBCPToTable(string dbName, ObjectName tableName, ref List<SQLServerInjectionException> errors, string filePath = "", string bcp = "")
        {
            try
            {
                var shema = GetTableShema(dbName, tableName);
                DataTable tb = new DataTable(tableName.FullNameSQL);

                foreach (DataRow row in shema.Rows)
                {
                    try
                    {
                        // A schema row whose DataType is DBNull becomes a byte[] column.
                        DataColumn col = new DataColumn((string)row["ColumnName"]);
                        col.AllowDBNull = (bool)row["AllowDBNull"];
                        col.DataType = row["DataType"] != System.DBNull.Value ?
                                            (Type)row["DataType"] : typeof(Byte[]);

                        // Writable columns are kept, and so are identity columns, even though the
                        // schema reports them read-only. Other read-only columns, such as computed
                        // ones, are left out, so the file's fields must follow this reduced column
                        // list in order.
                        if (!(bool)row["IsReadOnly"] || (bool)row["IsIdentity"])
                            tb.Columns.Add(col);
                    }
                    catch (Exception e)
                    {
                        errors.Add(new SQLServerInjectionException(e.Message, 1));
                        Logger.WriteError(e, dbName, FolderTypes.Tables, tableName.FullName);
                    }
                }

                if (!string.IsNullOrEmpty(filePath))
                    bcp = File.ReadAllText(filePath);

                if (!string.IsNullOrEmpty(bcp))
                {
                    // Trailing NUL characters are trimmed so they do not become part of the last
                    // row.
                    bcp = bcp.TrimEnd('\0');
                    // Rows end with the row terminator and fields are split by the field
                    // separator; the loop bound drops the piece after the final terminator.
                    // Example: "1\t*\t&\t^A\t^\t&\t*" splits into "1\t*\t&\t^A" and an empty tail,
                    // and the first part yields the values 1 and A.
                    var rows = bcp.Split(new string[] { "\t^\t&\t*"}, StringSplitOptions.None);

                    for (int i = 0; i < rows.Length-1; i++)
                    {
                        var values = rows[i].Split(new string[] { "\t*\t&\t^"}, StringSplitOptions.None);
                        object[] rowObj = new object[values.Length];

                        // Field j is converted for column j, so a field beyond the column count
                        // throws and is recorded under code 2.
                        for (int j = 0; j < values.Length; j++)
                        {
                            try
                            {
                                // The null marker counts as NULL only for nullable columns;
                                // otherwise it is converted like any other text.
                                if (values[j] == "\t^N^\t" && tb.Columns[j].AllowDBNull)
                                {
                                    rowObj[j] = null;
                                    continue;
                                }

                                switch (tb.Columns[j].DataType.FullName)
                                {
                                    case "System.Boolean":
                                        // Booleans are stored as 0 or 1 text, so they pass through
                                        // an integer first: 1 becomes true.
                                        rowObj[j] = Convert.ToBoolean(Convert.ToInt32(values[j]));
                                        break;
                                    case "System.Guid":
                                        rowObj[j] = values[j];
                                        break;
                                    case "Microsoft.SqlServer.Types.SqlGeometry":
                                    case "Microsoft.SqlServer.Types.SqlHierarchyId":
                                        // The column type becomes byte[] on the first such value,
                                        // so later rows match the System.Byte[] case. A decoding
                                        // failure here is ignored and leaves the field null.
                                        try
                                        {
                                            tb.Columns[j].DataType = typeof(Byte[]);
                                            rowObj[j] = StringToByteArray(values[j]);
                                        }
                                        catch (Exception)
                                        {

                                        }
                                        break;
                                    case "Microsoft.SqlServer.Types.SqlGeography":
                                        // Same switch to byte[] as above, but a decoding failure
                                        // here is recorded under code 2.
                                        tb.Columns[j].DataType = typeof(Byte[]);
                                        rowObj[j] = StringToByteArray(values[j]);;
                                        break;
                                    case "System.Byte[]":
                                        rowObj[j] = StringToByteArray(values[j]);
                                        break;
                                    case "System.DateTimeOffset":
                                        // Parsing with en-US fixes date, time and decimal formats
                                        // regardless of the machine's culture; the default case
                                        // uses the same culture, so 1.5 parses as one and a half
                                        // everywhere.
                                        rowObj[j] = DateTimeOffset.Parse(values[j], new CultureInfo("en-US"));
                                        break;
                                    case "System.TimeSpan":
                                        rowObj[j] = TimeSpan.Parse(values[j]);
                                        break;
                                    case "System.Single":
                                        rowObj[j] = Double.Parse(values[j], new CultureInfo("en-US"));
                                        break;
                                    default:
                                        rowObj[j] = Convert.ChangeType(values[j], tb.Columns[j].DataType, new CultureInfo("en-US"));
                                        break;
                                }

                            }
                            catch (Exception e)
                            {
                                errors.Add(new SQLServerInjectionException(e.Message, 2));
                                Logger.WriteError(e, dbName, FolderTypes.Tables, tableName.FullName);
                                // A failure while disconnected returns 0 at once, and the rows
                                // gathered so far are not sent.
                                if (State != ConnectionState.Open)
                                    return 0;
                            }
                        }
                        try
                        {
                            // Rows.Add applies the column types and null rules, so mismatches
                            // surface here under code 3.
                            tb.Rows.Add(rowObj);
                        }
                        catch (Exception e)
                        {
                            errors.Add(new SQLServerInjectionException(e.Message, 3));
                            Logger.WriteError(e, dbName, FolderTypes.Tables, tableName.FullName);
                            if (State != ConnectionState.Open)
                                return 0;
                        }
                    }

                    // Bulk writing happens once, after all rows are parsed; the connection
                    // receives the same errors list by reference.
                    ActiveConnection.WriteBulcDataToServer(tb, dbName, ref errors);
                    // errors may already hold entries from the caller and from every stage, and
                    // all of them are subtracted: 10 rows with 2 recorded errors return 8.
                    return tb.Rows.Count - errors.Count;
                }
            }
            catch (Exception e)
            {
                errors.Add(new SQLServerInjectionException(e.Message, 4));
                Logger.WriteError(e, dbName, FolderTypes.Tables, tableName.FullName);
            }

            return 0;
        }
        #endregion

        #region GetTableShema
        /// <summary>
        /// Returns a table's column schema by reading one row with KeyInfo, which adds key and
        /// base-table details to the schema used by InsertBCPToTable. It then queries IDENT_SEED
        /// and IDENT_INCR, which return NULL for a table without an identity column. On any
        /// failure, the DataTable built so far is returned, which may be empty.
        /// </summary>
        public DataTable GetTableShema(string dbName, ObjectName tableName)
        {
            DataTable shema = new DataTable();

            try
            {
                var reader = ActiveConnection.ExecuteReader(string.Format("USE [{0}] SELECT top 1 * FROM [{1}].[{2}]", QuoteName(dbName), QuoteName(tableName.Schema), QuoteName(tableName.ToString())), CommandBehavior.KeyInfo);
                shema = reader.GetSchemaTable();
                reader.Close();

                // if table has Identity field
                reader = ActiveConnection.ExecuteReader(string.Format("USE [{0}] SELECT IDENT_SEED(N'{1}') AS Seed, IDENT_INCR(N'{1}') AS IncrementStep", QuoteName(dbName), tableName.QuotedFullName), CommandBehavior.Default);
                // A SELECT without FROM returns exactly one row, so Read is expected to succeed.
                reader.Read();
                object seed = reader["Seed"];
                object incrementStep = reader["IncrementStep"];

                // When the table has an identity column and the schema DataTable has no key yet,
                // that DataTable's own first column is made its key and carries the identity seed
                // and step.
                if (seed != System.DBNull.Value && incrementStep != System.DBNull.Value && shema.PrimaryKey.Length == 0)
                {
                    shema.PrimaryKey = new DataColumn[1] { shema.Columns[0] };
                    shema.PrimaryKey[0].AutoIncrementSeed = Convert.ToInt64(seed);
                    shema.PrimaryKey[0].AutoIncrementStep = Convert.ToInt64(incrementStep);
                }
                reader.Close();

                return shema;
            }
            catch (Exception)
            {
                return shema;
            }
        }
        #endregion

        #region ObjectIsExsists
        public bool ObjectIsExsists(string dbName, ObjectName tableName)
        {
            try
            {
                // Searches objects and user types together, so a type name counts as existing just
                // like a table or view name. The object name is compared lowercased on both sides,
                // while the schema is compared as given. ExecuteScalar yields null when no row
                // matches, and any error, such as a missing database, gives false.
                object scalar = ActiveConnection.ExecuteScalar(string.Format("USE [{0}] Select * from (SELECT i.name as ObjectName,s.name as SchemaName FROM sys.all_objects i left join sys.schemas s on i.schema_id = s.schema_id UNION SELECT t.name as ObjectName,s1.name as SchemaName FROM  sys.types t left join sys.schemas s1 on t.schema_id = s1.schema_id) z  WHERE z.SchemaName = N'{1}' and LOWER(z.ObjectName) = N'{2}'", QuoteName(dbName), tableName.QuotedSchema, tableName.QuotedName.ToLower()));
                if (scalar != null)
                    return true;
                else
                    return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion

        #region ExecuteSQLScript
        /// <summary>
        /// Runs a T-SQL script batch by batch. Text from filePath replaces sql, and an empty script
        /// returns at once. GO is a client-side separator the server does not accept, so the text
        /// is split on GO followed by a newline, space or tab, and empty pieces are dropped.
        /// Example: CREATE TABLE t(a int), CRLF, GO, CRLF, INSERT t VALUES(1) runs as two batches.
        /// </summary>
        public void ExecuteSQLScript(string filePath, string dbName = "", string sql = "", FolderTypes folder = FolderTypes.Programmability, string fullItemName = "")
        {
            try
            {
                if (!string.IsNullOrEmpty(filePath))
                    sql = File.ReadAllText(filePath);

                if (string.IsNullOrEmpty(sql))
                    return;

                var separetedSql = new List<string>();

                // The database switch goes first as its own batch; the name is double-quoted and
                // any double quote inside it is doubled.
                if (!string.IsNullOrEmpty(dbName))
                    separetedSql.Add(string.Format("USE \"{0}\"", dbName.Replace("\"", "\"\"")));

                separetedSql.AddRange(sql.Split(new string[] { "GO\r\n", "\nGO\n\n", "GO \n", "GO\t", "\nGO\n", "GO\n\n" }, StringSplitOptions.RemoveEmptyEntries));

                foreach (var subSql in separetedSql)
                {
                    try
                    {
                        ActiveConnection.ExecuteScalar(subSql);
                    }
                    catch (SqlException sqlEx)
                    {
                        // Server errors 2714, 2760 and 8111 are skipped, and the next batch still
                        // runs. Any other SqlException is logged and rethrown as
                        // SQLServerInjectionException carrying the server error number, which
                        // stops the remaining batches.
                        if (sqlEx.Number != 2714 && sqlEx.Number != 2760 && sqlEx.Number != 8111)
                        {
                            Logger.WriteError(sqlEx, dbName, folder, fullItemName);
                            throw new SQLServerInjectionException(sqlEx.Message, sqlEx.Number);
                        }
                    }

                }
            }
            catch (Exception e)
            {
                // Catches everything, including the wrapped exception and file read errors, logs
                // it with the folder and item name, and rethrows it unchanged.
                Logger.WriteError(e, dbName, folder, fullItemName);
                throw;
            }
        }
        #endregion

        #region GetItemScript
        /// <summary>
        /// Returns a script for one object id. User types and foreign keys are assembled from
        /// catalog rows, and every other type uses OBJECT_DEFINITION. A non-empty script that does
        /// not already end in GO gets a line break and GO appended. Failures are logged and
        /// rethrown.
        /// </summary>
        public string GetItemScript(string dbName, ulong itemID, ObjectTypes type)
        {
            string script;
            try
            {
                script = "";
                switch (type)
                {
                    case ObjectTypes.TYPE_USERTYPE:
                        // The base type name comes from the systypes row with the same xtype whose
                        // xusertype equals that xtype. Example: a nullable type Money2 in dbo on
                        // decimal with prec 18 and scale 2 yields CREATE TYPE [dbo].[Money2] FROM
                        // decimal(18,2) NULL.
                        SqlDataReader reader = ActiveConnection.ExecuteReader(string.Format(@"USE [{0}] SELECT name, SCHEMA_NAME(s1.uid) as schemaname, (SELECT name FROM sys.systypes s2 where s2.xtype = s2.xusertype and s2.xtype = s1.xtype) AS typename, prec, scale, allownulls FROM sys.systypes s1 WHERE s1.xusertype = '{1}'", QuoteName(dbName), itemID), CommandBehavior.Default);
                        // No row means the id is not a user type, and the script stays empty.
                        if (reader.Read())
                        {
                            // A null scale is passed to TypeSuffix as 0.
                            script = string.Format(@"CREATE TYPE [{0}].[{1}] 
	 FROM {2}{3} {4}", reader["schemaname"], reader["name"], reader["typename"], TypeSuffix(reader["typename"].ToString(), Convert.ToInt32(reader["prec"]), reader["scale"] == System.DBNull.Value ? 0 : Convert.ToInt32(reader["scale"])), (bool)reader["allownulls"] ? "NULL" : "NOT NULL");
                        }
                        reader.Close();
                        break;
                    case ObjectTypes.TYPE_FOREIGNKEY:
                        reader = ActiveConnection.ExecuteReader(string.Format(@"USE [{0}] SELECT 
                                                        f.name AS foreign_key_name
                                                       ,SCHEMA_NAME(f.schema_id) as schemaname
                                                       ,OBJECT_NAME(f.parent_object_id) AS table_name
                                                       ,COL_NAME(fc.parent_object_id, fc.parent_column_id) AS constraint_column_name
                                                       ,OBJECT_NAME (f.referenced_object_id) AS referenced_object
                                                       ,OBJECT_SCHEMA_NAME(f.referenced_object_id) as referenced_object_schema
                                                       ,COL_NAME(fc.referenced_object_id, fc.referenced_column_id) AS referenced_column_name
                                                       ,is_disabled
                                                       ,delete_referential_action_desc
                                                       ,update_referential_action_desc
                                                    FROM sys.foreign_keys AS f
                                                    INNER JOIN sys.foreign_key_columns AS fc 
                                                       ON f.object_id = fc.constraint_object_id 
                                                    WHERE f.object_id ={1}", QuoteName(dbName), itemID), CommandBehavior.Default);
                        string titem = "";
                        string tschema = "";
                        string fkName = "";
                        string tableColumns = "";
                        string forColumns = "";
                        string forItem = "";
                        string forItemSchema="";
                        string deleteAction = "NO ACTION";
                        string updateAction = "NO ACTION";
                        bool isDisabled = false;
                        // The query returns one row per column pair of the key, so the column
                        // lists grow on each row while the name, table, referenced table and
                        // actions are overwritten with the same values. With no rows, the script
                        // is built from the empty defaults.
                        while (reader.Read())
                        {
                            tschema = reader["schemaname"].ToString();
                            titem = reader["table_name"].ToString();
                            fkName = reader["foreign_key_name"].ToString();
                            tableColumns += string.Format(@"
		[{0}],", reader["constraint_column_name"]);
                            forColumns += string.Format(@"
		[{0}],", reader["referenced_column_name"]);
                            forItem = reader["referenced_object"].ToString();
                            forItemSchema = reader["referenced_object_schema"].ToString();
                            // The catalog gives actions such as SET_NULL, and replacing the
                            // underscore gives the keyword SET NULL.
                            deleteAction = reader["delete_referential_action_desc"].ToString().Replace('_', ' ');
                            updateAction = reader["update_referential_action_desc"].ToString().Replace('_', ' ');
                            isDisabled = (bool)reader["is_disabled"];
                        }
                        // Each column was added with a leading line break and a trailing comma, so
                        // only the last comma needs trimming: columns a and b give [a], and [b] on
                        // separate lines.
                        tableColumns = tableColumns.TrimEnd(',');
                        forColumns = forColumns.TrimEnd(',');

                        reader.Close();

                        // WITH NOCHECK adds the key without checking existing rows. A disabled key
                        // gets a second ALTER TABLE that disables it again, so the script
                        // reproduces the stored state.
                        script = string.Format(@"ALTER TABLE [{0}].[{1}] WITH NOCHECK ADD CONSTRAINT [{2}]
	FOREIGN KEY
	({3}
	) REFERENCES [{4}].[{5}]
	({6}
	)
	ON DELETE {7}
	ON UPDATE {8}{9}", tschema, titem, fkName, tableColumns, forItemSchema, forItem, forColumns, deleteAction, updateAction, isDisabled ? string.Format("\r\nALTER TABLE [{0}].[{1}] NOCHECK CONSTRAINT [{2}]", tschema, titem, fkName) : "");
                        break;
                    default:
                        // OBJECT_DEFINITION gives the stored source text of the module with that
                        // id.
                        script = ActiveConnection.ExecuteScalar(string.Format(@"USE [{0}] SELECT OBJECT_DEFINITION('{1}')", QuoteName(dbName), itemID)).ToString();
                        break;
                }
                if (!string.IsNullOrEmpty(script) && !script.EndsWith("GO"))
                    script += "\r\nGO";
            }
            catch (Exception ex)
            {
                Logger.WriteError(ex);
                throw;
            }

            return script;
        }
        #endregion

        #region GetTableIndexes
        /// <summary>
        /// Returns one IndexInfo per index on a table, with its column names. Rows are merged while
        /// consecutive rows share an index_id, and a new id starts a new entry. Example: rows (1,
        /// PK_T, a), (1, PK_T, b) and (2, IX_T, c) give PK_T with a and b, and IX_T with c.
        /// </summary>
        internal List<IndexInfo> GetTableIndexes(string dbName, ulong tableId)
        {
            var indexes = new List<IndexInfo>();
            var reader = ActiveConnection.ExecuteReader(string.Format(@"USE [{0}] select ic.index_id, i.name as indexName, c.name as columnName, i.type_desc, i.is_unique, i.is_primary_key, i.is_unique_constraint
                                                    from sys.index_columns ic join sys.columns c 
                                                    on ic.column_id=c.column_id and ic.object_id=c.object_id 
                                                    join sys.indexes i
                                                    on ic.object_id=i.object_id and ic.index_id = i.index_id
                                                    where ic.object_id = {1}", QuoteName(dbName), tableId), CommandBehavior.Default);
            // Starts at 0, the index id of a heap; heaps have no index_columns rows, so the first
            // row read starts a new entry.
            int tIndex = 0;
            IndexInfo index = new IndexInfo();
            while (reader.Read())
            {
                if (tIndex == (int)reader["index_id"] )
                {
                    index.ColumnsList.Add((string)reader["columnName"]);
                }
                else
                {
                    index = new IndexInfo()
                    {
                        Id = (int)reader["index_id"],
                        Name = (string)reader["indexName"],
                        TypeName = (string)reader["type_desc"],
                        IsPrimaryKey = (bool)reader["is_primary_key"],
                        IsUnique = (bool)reader["is_unique"],
                        IsUniqueConstraint = (bool)reader["is_unique_constraint"]
                    };

                    index.ColumnsList.Add((string)reader["columnName"]);

                    indexes.Add(index);
                    tIndex = index.Id;
                }
            }
            reader.Close();

            return indexes;
        }
        #endregion

        #region GetTableComputedColumns
        /// <summary>
        /// Returns a table's computed columns, with the column id in Id and the computing
        /// expression in Definition.
        /// </summary>
        internal List<ConstraintInfo> GetTableComputedColumns(string dbName, ulong tableId)
        {
            var constraints = new List<ConstraintInfo>();
            var reader = ActiveConnection.ExecuteReader(string.Format("USE [{0}] SELECT column_id, name, definition FROM sys.computed_columns WHERE object_id = {1}", QuoteName(dbName), tableId), CommandBehavior.Default);
            while (reader.Read())
            {
                var cc = new ConstraintInfo
                {
                    Id = (int)reader["column_id"],
                    ColumnName = (string)reader["name"],
                    Definition = (string)reader["definition"],
                };

                constraints.Add(cc);
            }
            reader.Close();
            return constraints;
        }
        #endregion

        #region GetTableConstraints
        /// <summary>
        /// Collects default constraints in the first pass and check constraints in the second, in
        /// that order. Defaults always belong to a column, hence the inner join. Checks use a left
        /// join because a table-level check has no column, and its DBNull column name becomes empty
        /// text. Id holds the parent table id.
        /// </summary>
        internal List<ConstraintInfo> GetTableConstraints(string dbName, ulong tableId)
        {
            var constraints = new List<ConstraintInfo>();
            for (int i = 0; i < 2; i++)
            {
                var reader = ActiveConnection.ExecuteReader(string.Format((
                    i == 0
                    ? @"USE [{0}] SELECT dc.parent_object_id, dc.name, dc.type_desc, dc.definition, c.name as columnName
                                                            FROM sys.default_constraints dc join sys.columns c
                                                        ON dc.parent_object_id = c.object_id and dc.parent_column_id = c.column_id
                                                        WHERE dc.parent_object_id = {1}"
                    : @"USE [{0}] SELECT cc.parent_object_id, cc.name, cc.type_desc, cc.definition, c.name as columnName
                                                        FROM sys.check_constraints cc left join sys.columns c
                                                        ON cc.parent_object_id = c.object_id and cc.parent_column_id = c.column_id
                                                        WHERE cc.parent_object_id = {1}")
                                                        , QuoteName(dbName), tableId), System.Data.CommandBehavior.Default);
                while (reader.Read())
                {
                    var sr = new ConstraintInfo
                    {
                        Id = (int)reader["parent_object_id"],
                        Name = (string)reader["name"],
                        TypeName = (string)reader["type_desc"],
                        Definition = (string)reader["definition"],
                        ColumnName = reader["columnName"].ToString()
                    };

                    constraints.Add(sr);
                }
                reader.Close();
            }
            return constraints;
        }
        #endregion

        #region GetTableUserTypes
        /// <summary>
        /// Returns each column whose type is a user-defined type, with the table id, the type name
        /// and the column name.
        /// </summary>
        internal List<ConstraintInfo> GetTableUserTypes(string dbName, ulong tableId)
        {
            var userTypes = new List<ConstraintInfo>();
            var reader = ActiveConnection.ExecuteReader(string.Format(@"USE [{0}] select ctu.object_id, c.name as ColumnName, t.name as UserTypeName, SCHEMA_NAME(t.schema_id) as SchemaName from sys.column_type_usages ctu inner join sys.columns c on c.object_id = ctu.object_id and c.column_id = ctu.column_id inner join sys.types t on c.user_type_id=t.user_type_id WHERE ctu.object_id={1}", QuoteName(dbName), tableId), CommandBehavior.Default);
            while (reader.Read())
            {
                var ut = new ConstraintInfo
                {
                    Id = (int)reader["object_id"],
                    TypeName = (string)reader["UserTypeName"],
                    ColumnName = reader["ColumnName"].ToString()
                };

                userTypes.Add(ut);
            }
            reader.Close();

            return userTypes;
        }
        #endregion

        #region GetTableRowGuidColumn
        internal string GetTableRowGuidColumn(string dbName, ulong tableId)
        {
            // Returns the ROWGUIDCOL column name, or null when the table has none; a table has at
            // most one.
            var reader = ActiveConnection.ExecuteReader(string.Format("USE [{0}] select name from sys.columns where object_id = {1} and is_rowguidcol = 1", QuoteName(dbName), tableId), CommandBehavior.Default);
            string name = reader.Read() ? reader["name"].ToString() : null;
            reader.Close();
            return name;
        }
        #endregion

        #region GetTableCollations
        /// <summary>
        /// Returns a name and collation pair for each column that has a collation, which only
        /// character-type columns do.
        /// </summary>
        internal List<ConstraintInfo> GetTableCollations(string dbName, ulong tableId)
        {
            var collations = new List<ConstraintInfo>();
            var reader = ActiveConnection.ExecuteReader(string.Format("USE [{0}] select name,collation_name from sys.columns where object_id = {1} and  collation_name is not null", QuoteName(dbName), tableId), CommandBehavior.Default);
            while (reader.Read())
            {
                var sr = new ConstraintInfo
                {
                    Definition = (string)reader["collation_name"],
                    ColumnName = reader["name"].ToString()
                };

                collations.Add(sr);
            }
            reader.Close();

            return collations;
        }
        #endregion
        #endregion
     
        #region ToString
        /// <summary>
        /// Shows the connection's text form, so a manager displays as its connection.
        /// </summary>
        public override string ToString()
        {
            return ActiveConnection.ToString();
        }
        #endregion
    }
}
