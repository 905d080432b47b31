/*
 * Presents SQL Server as a browsable tree of server, database, folder and object nodes, and
 * produces T-SQL text for tables and rows: CREATE TABLE scripts with their indexes and
 * constraints, and one INSERT statement per row. Connect registers a SQLServerManager and gives
 * each node a UI id from a shared counter. The id is stored in _objectIdTable together with the
 * node's database id, type, parent ObjId, name and schema. Later calls such as GetSubLayer,
 * GetDataNode, GetItemsPage, CreateObject and ExportRow turn the UI id back into that entry and
 * follow parent links upward to find the server manager and the database name. Generated scripts
 * are cached in _objectDescriptionTable, so a table or row is scripted once and read back later.
 * Connect must run before any per-node call, and GetSubCnt or GetItemsCnt fill the
 * LoadInfo.TotalCnt that paging and folder previews read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Sql;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using injector.sqlwrapper;
using AsyncClient.DataTypes.Full;

using EnumDefinesViewMode = AsyncClient.DataTypes.Enums.ViewMode;
using EnumListMode = AsyncClient.DataTypes.Enums.ListMode;
using EnumObjectSourcesTypes = AsyncClient.DataTypes.Enums.ObjectSourcesTypes;
using EnumIconID = AsyncClient.DataTypes.Enums.IconID;
using EnumSubView = AsyncClient.DataTypes.Enums.SubView;
using EnumDataState = AsyncClient.DataTypes.Enums.DataState;


namespace injector.sqlwrapper
{
    /// <summary>
    /// Keeps all state in three dictionaries keyed by UI ids; no method locks them, so each call
    /// reads and changes them in place.
    /// </summary>
    public class SQLWrapper : iInjector
    {
        /// <summary>
        /// Maps the root UI id of a server node to its manager; Connect adds one entry per manager
        /// that is not Equals to one already stored.
        /// </summary>
        private readonly Dictionary<ulong, SQLServerManager> _serverManagers = new Dictionary<ulong, SQLServerManager>();
        /// <summary>
        /// UI id to node info; the ParentUIObj chain in each entry is the only link
        /// GetServerByChildId and GetDbNameByChildId use to climb from a row or folder up to its
        /// database and server.
        /// </summary>
        private readonly Dictionary<ulong, ObjInfo> _objectIdTable = new Dictionary<ulong, ObjInfo>();
        /// <summary>
        /// Outer key is a parent UI id (a table's folder for table scripts, a table's UI id for row
        /// INSERTs); inner key is the database object id or row id; the value is the generated
        /// script.
        /// </summary>
        private readonly Dictionary<ulong, Dictionary<ulong, string>> _objectDescriptionTable = new Dictionary<ulong, Dictionary<ulong, string>>();

        /// <summary>
        /// GetNextUiId post-increments, so the first id issued is this start value and ids only
        /// grow; 0 is therefore never issued, which lets GetUIIdByObjId and GetUIIDByObjectName
        /// return 0 to mean not found.
        /// </summary>
        private ulong _currentId = 1152921504606846976; //(ulong)Math.Pow(2, 60);

        private bool IsLocalTimeZone { get; set; }

        /// <summary>
        /// initParams is not read; every dictionary starts empty and is filled by Connect and the
        /// browsing calls.
        /// </summary>
        public SQLWrapper(List<InitParam> initParams = null)
        {
        }

        /// <summary>
        /// sourceName from the parameters becomes the database name filter for the connection.
        /// </summary>
        public ConnectionNodes Connect(ConnectionParameters connect)
        {
            return Connect(connect.domain, connect.username, connect.password, connect.sourceName, connect.bUseDefaultCredentials);
        }

        /// <summary>
        /// Only domain, credentials, databaseName and bDefaultCredential reach the worker overload;
        /// the remaining flags have no effect here.
        /// </summary>
        public ConnectionNodes Connect(string domain, string username, string password, string databaseName, bool bDefaultCredential = false,
            bool bIsPublicFolder = false, bool truncateDomain = true, bool bIsOriginal = false, string sDBVersion = null)
        {
            return Connect(domain, username, password, bDefaultCredential, databaseName);
        }

        /// <summary>
        /// Passes an empty database name, which SQLServerManager.GetDbList receives as its filter.
        /// </summary>
        public ConnectionNodes Connect(string domain, string username, string password, bool bDefaultCredential)
        {
            return Connect(domain, username, password, bDefaultCredential, "");
        }

        /// <summary>
        /// Builds the server node and one child node per database returned for dbName, registering
        /// each in the id table; throws SQLDBNotFoundException when the list is empty, after the
        /// server entry has already been registered.
        /// </summary>
        public ConnectionNodes Connect(string domain, string username, string password, bool bDefaultCredential, string dbName)
        {
            try
            {
                Logger.WriteLine(String.Format("[{0}] ConnectToSQLServer()>>", DateTime.Now));

                // Root UI id of the server node; set either from an existing equal manager or from
                // a fresh table entry.
                ulong nodeProxyKey = 0;
                // When an equal manager is already stored, this new instance still serves this
                // call (database list, Id, event hooks), while later GetServerByChildId lookups
                // return the stored instance.
                SQLServerManager server = new SQLServerManager(domain, username, password, bDefaultCredential, dbName);
                Logger.WriteLine(String.Format("\tdomain = {0}\r\n\tusername = {1}\r\n\tDefaultCredential={2}\r\n\tdbName= {3}", domain, username, bDefaultCredential, dbName));

                // Sentinel parent for the server node: Id and RootId 0 are never issued by the
                // counter, so walks up the parent chain stop here.
                ObjId serverObj = new ObjId { Id = 0, RootId = 0, Type = 0 };

                // ContainsValue compares with SQLServerManager.Equals, so reconnecting to the same
                // server reuses the earlier root id and every node registered under it.
                if (_serverManagers.ContainsValue(server))
                {
                    foreach (var srv in _serverManagers)
                    {
                        if (Equals(srv.Value, server))
                        {
                            nodeProxyKey = srv.Key;
                        }
                    }
                }
                else
                {
                    // The source id passed here is itself drawn from the counter, and
                    // AddobjectToIdTable then draws another one as the key. On the first connect,
                    // for example, objId is the start value and the returned key is start+1.
                    nodeProxyKey = AddobjectToIdTable(GetNextUiId(), serverObj, ObjectTypes.TYPE_ROOT);
                    _serverManagers.Add(nodeProxyKey, server);

                }

                List<ServerInfo> dbList = server.GetDbList(dbName);
                if (dbList.Count == 0)
                {
                    // The message is a localisation token in the @@…@@ form used throughout this
                    // class for display text.
                    throw new SQLDBNotFoundException("@@ConnectForms/SqlServer/Messages/SpecifiedDatabaseNotFound@@");
                }

                NodeInfo nodeConnection = new NodeInfo { ObjectSource = EnumObjectSourcesTypes.OST_EDB3 };
                List<NodeInfo> rootNodes = new List<NodeInfo>();

                // RootId is 0 from serverObj, the value that every server node's children carry as
                // their parent RootId.
                ObjId objectId = new ObjId()
                {
                    Id = nodeProxyKey,
                    Parent = serverObj,
                    RootId = serverObj.Id
                };
                // Giving the manager its node id lets the reconnection handler below tell
                // listeners which server node is reconnecting.
                server.Id = objectId;

                // Relays manager reconnection progress to this class's event; the null check skips
                // the call when nobody has subscribed.
                server.ReconnectionAttempt += delegate(int connectionNumber, int totalConnectionNumber, bool connectionLost)
                           {
                               if (OnReconnectionAttempt != null)
                                   OnReconnectionAttempt(server.Id, connectionNumber, totalConnectionNumber, connectionLost);
                           };

                // Relays the end of a reconnection sequence with its outcome.
                server.OnEndReconnecting += delegate(bool isConnected)
                           {
                               if (OnEndReconnecting != null)
                                   OnEndReconnecting(isConnected);
                           };

                nodeConnection.Description.DataState = EnumDataState.DS_GOOD;
                nodeConnection.Description.obj_id = objectId;
                nodeConnection.Description.Parent = serverObj;
                nodeConnection.Description.RootId = serverObj.Id;
                nodeConnection.Description.Alias = "Server";
                nodeConnection.CountType = EnumSubView.VT_DetailsView;
                nodeConnection.ListMode = EnumListMode.LM_List;
                nodeConnection.IconId = (int)EnumIconID.IconServer;
                nodeConnection.Type = (uint)ObjectTypes.TYPE_ROOT;
                nodeConnection.Name = domain;

                // Database entries are keyed by the server's database id under this server node.
                // Because every server node has RootId 0, the extra parent-Id check GetUIIdByObjId
                // applies to TYPE_DB is what keeps equal database ids on two servers in separate
                // entries.
                foreach (ServerInfo info in dbList)
                {
                    NodeInfo dbNode = new NodeInfo { ObjectSource = EnumObjectSourcesTypes.OST_EDB3 };
                    ObjId dbObjectId = new ObjId()
                    {
                        Id = AddobjectToIdTable(info.Id, objectId, ObjectTypes.TYPE_DB, info.Name),
                        Parent = objectId
                    };
                    dbNode.Description.DataState = EnumDataState.DS_GOOD;
                    dbNode.Description.obj_id = dbObjectId;
                    dbNode.Description.Parent = objectId;
                    // A database node's RootId is its own UI id; folders and objects below it
                    // carry that value as RootId, which GetSubLayerItems uses to find the server
                    // and database.
                    dbNode.Description.RootId = dbObjectId.Id;
                    dbNode.Description.Alias = "DataBase";
                    dbNode.CountType = EnumSubView.VT_DetailsView;
                    dbNode.ListMode = EnumListMode.LM_List;
                    dbNode.IconId = (int)EnumIconID.IconServer;
                    dbNode.Type = (uint)ObjectTypes.TYPE_DB;
                    dbNode.Name = info.Name;
                    rootNodes.Add(dbNode);
                }
                Logger.WriteLine(String.Format("Sending connection nodes. RootNodesCount = {0}", rootNodes.Count));
                return new ConnectionNodes(nodeConnection, rootNodes);
            }
            catch (SQLWException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Logger.WriteError(ex);
                throw;
            }
        }

        /// <summary>
        /// Returns the current value, then advances; see _currentId for the starting value.
        /// </summary>
        private ulong GetNextUiId()
        {
            return _currentId++;
        }

        /// <summary>
        /// Get-or-add: returns the existing UI id when an entry with the same source id and type
        /// (and, for databases, the same parent) exists under the same root, so re-expanding a node
        /// keeps its ids stable; otherwise it allocates a new one.
        /// </summary>
        private ulong AddobjectToIdTable(ulong objId, ObjId parentUiObj, ObjectTypes objType,
            string objName = "", string objSchema = "")
        {
            ulong nodeId = GetUIIdByObjId(objId, parentUiObj, objType);
            if (nodeId == 0)
            {
                return AddobjectToIdTable(GetNextUiId(), objId, parentUiObj, objType, objName, objSchema);
            }
            return nodeId;
        }

        /// <summary>
        /// Dictionary.Add would throw on a duplicate key; keys come from the increasing counter, so
        /// each insert gets a new one.
        /// </summary>
        private ulong AddobjectToIdTable(ulong objUiId, ulong objId,
            ObjId parentUiObj, ObjectTypes objType, string objName, string objSchema)
        {
            // Each entry gets its own ItemLoadInfo, the per-node holder for the TotalCnt and
            // CurrentCnt counters used by counting and paging.
            ObjInfo objInfo = new ObjInfo
                                  {
                                      Id = objId,
                                      ParentUIObj = parentUiObj,
                                      Type = objType,
                                      Name = objName,
                                      Schema = objSchema,
                                      LoadInfo = new ItemLoadInfo()
                                  };
            _objectIdTable.Add(objUiId, objInfo);
            return objUiId;
        }

        /// <summary>
        /// Returns null for an id that was never registered; callers treat null as "return an empty
        /// result".
        /// </summary>
        private ObjInfo GetObjInfoByUiId(ulong uiId)
        {
            return _objectIdTable.ContainsKey(uiId) ? _objectIdTable[uiId] : null;
        }

        /// <summary>
        /// Linear scan returning the first entry that matches source id, type and root; unlike
        /// GetUIIdByObjId it does not also compare the parent Id for databases.
        /// </summary>
        private ObjInfo GetObjInfoByObjId(ulong objId, ObjId parentUIObj, ObjectTypes type)
        {
            foreach (ulong key in _objectIdTable.Keys)
            {
                if (_objectIdTable[key].Id == objId && _objectIdTable[key].Type == type &&
                    _objectIdTable[key].ParentUIObj.RootId == parentUIObj.RootId)
                {
                    return _objectIdTable[key];
                }
            }
            return null;
        }

        /// <summary>
        /// Returns 0 when nothing matches, which is the value AddobjectToIdTable tests to decide
        /// whether to allocate.
        /// </summary>
        private ulong GetUIIdByObjId(ulong objId, ObjId parentUIObj, ObjectTypes type)
        {
            foreach (ulong key in _objectIdTable.Keys)
            {
                if (_objectIdTable[key].Id == objId && _objectIdTable[key].Type == type &&
                    _objectIdTable[key].ParentUIObj.RootId == parentUIObj.RootId &&
                    (type != ObjectTypes.TYPE_DB || _objectIdTable[key].ParentUIObj.Id == parentUIObj.Id))
                {
                    return key;
                }
            }
            return 0;
        }

        /// <summary>
        /// Matches by schema and name instead of source id, so a table can be found from a name
        /// taken out of a script.
        /// </summary>
        private ulong GetUIIDByObjectName(ObjectName objName, ObjId parentUIObj, ObjectTypes type)
        {
            foreach (ulong key in _objectIdTable.Keys)
            {
                if (_objectIdTable[key].Schema == objName.Schema && _objectIdTable[key].Name == objName.Name &&
                    _objectIdTable[key].Type == type && _objectIdTable[key].ParentUIObj.RootId == parentUIObj.RootId)
                {
                    return key;
                }
            }
            return 0;
        }

        /// <summary>
        /// Collects managers whose keys are registered as root entries in the id table; keys
        /// missing from the id table are skipped.
        /// </summary>
        public List<SQLServerManager> GetServersList(ulong uiId = 0)
        {
            List<SQLServerManager> resultList = new List<SQLServerManager>();
            foreach (ulong key in _serverManagers.Keys)
            {
                if (_objectIdTable.ContainsKey(key))
                {
                    if (_objectIdTable[key].Type == ObjectTypes.TYPE_ROOT)
                    {
                        resultList.Add(_serverManagers[key]);
                    }
                    else
                    {
                        resultList.AddRange(GetServersList(_objectIdTable[key].ParentUIObj.Id));
                    }
                }
            }
            return resultList;
        }

        /// <summary>
        /// Climbs parent links until a TYPE_ROOT entry, e.g. row → table → folder → database →
        /// server, one recursive call per level; returns null if any id on the way is not
        /// registered.
        /// </summary>
        public SQLServerManager GetServerByChildId(ulong uiId)
        {
            if (_objectIdTable.ContainsKey(uiId))
            {
                if (_objectIdTable[uiId].Type == ObjectTypes.TYPE_ROOT)
                {
                    // Root entries are created in Connect right before their manager is added, so
                    // this key is present in _serverManagers.
                    return _serverManagers[uiId];
                }
                else
                {
                    return GetServerByChildId(_objectIdTable[uiId].ParentUIObj.Id);
                }
            }
            return null;
        }

        /// <summary>
        /// Same upward walk, stopping at the first TYPE_DB entry and returning its name; starting
        /// from a server node it reaches the sentinel parent 0 and returns null.
        /// </summary>
        private string GetDbNameByChildId(ulong uiId)
        {
            if (_objectIdTable.ContainsKey(uiId))
            {
                if (_objectIdTable[uiId].Type == ObjectTypes.TYPE_DB)
                {
                    return _objectIdTable[uiId].Name;
                }
                else
                {
                    return GetDbNameByChildId(_objectIdTable[uiId].ParentUIObj.Id);
                }
            }
            return null;
        }

        /// <summary>
        /// Lists the objects of one folder from the server and registers each under the given
        /// folder. The server and database are looked up from obj.RootId, so obj must carry the
        /// database UI id as RootId. itemName narrows the list to one object, as CreateObject does.
        /// </summary>
        private List<NodeInfo> GetSubLayerItems(ObjId obj, FolderTypes folder, ObjectName itemName = null)
        {
            List<NodeInfo> result = new List<NodeInfo>();

            SQLServerManager server = GetServerByChildId(obj.RootId);
            if (server == null)
            {
                return result;
            }

            string dbName = GetDbNameByChildId(obj.RootId);
            // The folder enum's numeric value is what the server uses to choose which kind of
            // objects to list.
            List<ServerInfo> list = server.GetItemsList(Convert.ToInt32(folder), dbName, itemName);
            foreach (ServerInfo item in list)
            {
                NodeInfo dbNode = new NodeInfo { ObjectSource = EnumObjectSourcesTypes.OST_EDB3 };
                ObjId objId = new ObjId
                                  {
                                      Id = AddobjectToIdTable(item.Id, obj, item.Type, item.Name, item.Schema),
                                      Parent = obj
                                  };
                dbNode.Description.DataState = EnumDataState.DS_GOOD;
                dbNode.Description.obj_id = objId;
                dbNode.Description.Parent = obj;
                dbNode.Description.RootId = obj.RootId;
                dbNode.Description.Alias = "Folder";
                // Description.Type records the folder kind, while Type below records the object's
                // own type.
                dbNode.Description.Type = (uint)folder;
                dbNode.CountType = item.CountType;
                dbNode.ListMode = item.ListMode;
                dbNode.IconId = (int)item.IconId;
                dbNode.Type = (uint)item.Type;
                dbNode.Name = new ObjectName(item.Schema, item.Name).FullName;
                result.Add(dbNode);
            }
            return result;
        }

        /// <summary>
        /// Builds a CREATE TABLE script from a column-schema DataTable, one row per column,
        /// followed by CREATE INDEX statements and one ALTER TABLE for keys and constraints, then
        /// caches it under parentId and tableID. If a script is already cached for that pair it
        /// returns an empty string instead of the cached text; GetDescriptionById returns stored
        /// scripts.
        /// </summary>
        private string CreateDescriptionForTable(ulong tableID, ulong parentId, DataTable schemaTable,
            List<IndexInfo> indexInfoList, List<ConstraintInfo> constraintInfoList,
            List<ConstraintInfo> computedColumns, List<ConstraintInfo> userTypesList, List<ConstraintInfo> collationsList, string rowGuidColumn)
        {
            if (_objectDescriptionTable.ContainsKey(parentId) && _objectDescriptionTable[parentId].ContainsKey(tableID))
            {
                return "";
            }
            string script = "";
            string keys = "";
            string constraintKeys = "";
            // Identity seed and step default to 1,1 and are taken from the first primary-key
            // column when the DataTable defines a key; the values then apply to whichever column
            // is flagged as identity.
            long identitySeed = 1;
            long identityIncrement = 1;
            if (schemaTable.PrimaryKey.Length > 0)
            {
                identitySeed = schemaTable.PrimaryKey[0].AutoIncrementSeed;
                identityIncrement = schemaTable.PrimaryKey[0].AutoIncrementStep;
            }

            foreach (DataRow row in schemaTable.Rows)
            {
                string identityStr = "";
                string collationStr = "";

                string type = row["DataTypeName"].ToString();
                // A user-defined type listed for this column, matched by column name, replaces the
                // system type name.
                if (userTypesList.Count > 0)
                {
                    ConstraintInfo userType = userTypesList.Find(delegate(ConstraintInfo ut) { return ut.ColumnName == row["ColumnName"].ToString(); });
                    if (userType != null)
                    {
                        type = userType.TypeName;
                    }
                }

                // A collation is emitted only when one is listed for the column; it is cleared
                // again below for columns that use a user-defined type.
                if (collationsList.Count > 0)
                {
                    ConstraintInfo collation = collationsList.Find(delegate(ConstraintInfo ut) { return ut.ColumnName == row["ColumnName"].ToString(); });
                    if (collation != null)
                    {
                        collationStr = String.Format("COLLATE {0}", collation.Definition);
                    }
                }

                // A read-only, non-auto-increment column with a listed definition is written as a
                // computed column, "[Total] AS (expr)", and gets no type, length or nullability.
                if ((bool)row["IsReadOnly"] && !(bool)row["IsAutoIncrement"] && computedColumns.Count > 0)
                {
                    ConstraintInfo cmp = computedColumns.Find(delegate(ConstraintInfo cc) { return cc.ColumnName == (string)row["ColumnName"]; });
                    if (cmp != null)
                    {
                        keys += String.Format("\t\t[{0}] AS {1},\r\n", row["ColumnName"], cmp.Definition);
                        continue;
                    }
                }
                // The row GUID column is written with ROWGUIDCOL and its nullability only,
                // skipping length, identity and collation.
                if ((string)row["DataTypeName"] == "uniqueidentifier" && (string)row["ColumnName"] == rowGuidColumn)
                {
                    keys += String.Format("\t\t[{0}] [{1}] ROWGUIDCOL {2},\r\n", row["ColumnName"], type, (bool)row["AllowDBNull"] ? "NULL" : "NOT NULL");
                    continue;
                }

                string length = "";
                // Length is added only when the type was not replaced by a user-defined one. For
                // example, nvarchar with ColumnSize 50 gives "(50)", a size of Int32.MaxValue
                // gives "(max)", and decimal with precision 18 and scale 2 gives "(18,2)".
                if (type == row["DataTypeName"].ToString())
                {
                    if (((string)row["DataTypeName"]).EndsWith("char") || ((string)row["DataTypeName"]).EndsWith("binary"))// any char type ([n][var]char) and [var]binary too. 
                    {
                        length = String.Format("({0})", (int)row["ColumnSize"] == Int32.MaxValue ? "max" : row["ColumnSize"]);
                    }

                    // For time the fractional-seconds scale is written, e.g. time with
                    // NumericScale 7 becomes "time(7)".
                    if ((string)row["DataTypeName"] == "time")
                    {
                        length = String.Format("({0})", row["NumericScale"]);
                    }
                    if ((string)row["DataTypeName"] == "decimal" || (string)row["DataTypeName"] == "numeric")
                    {
                        length = String.Format("({0},{1})", row["NumericPrecision"], row["NumericScale"]);
                    }
                }
                else
                {
                    collationStr = "";
                }

                // Any type name containing geography or hierarchyid is reduced to just that bare
                // name.
                if (type.Contains("geography"))
                { type = "geography"; }

                if (type.Contains("hierarchyid"))
                { type = "hierarchyid"; }

                // Only a column that is both identity and auto-increment gets the IDENTITY clause
                // with the seed and step found above.
                if ((bool)row["IsIdentity"] && (bool)row["IsAutoIncrement"])
                {
                    identityStr = String.Format("IDENTITY ({0},{1})", identitySeed, identityIncrement);
                }

                // Empty parts leave extra spaces, e.g. "[Id] [int] IDENTITY (1,1)  NOT NULL," for
                // an identity int without collation.
                keys += String.Format("\t\t[{0}] [{1}]{2} {3} {4} {5},\r\n",
                    row["ColumnName"], type, length, identityStr, collationStr, (bool)row["AllowDBNull"] ? "NULL" : "NOT NULL");
            }

            // Drops the comma after the last column; when the schema has no rows, LastIndexOf
            // returns -1 and Remove throws.
            keys = keys.Remove(keys.LastIndexOf(','), 1);

            // Namespace carries the schema and TableName the table name; GetDataNode sets both on
            // the DataTable before calling here.
            script = String.Format("CREATE TABLE [{0}].[{1}] \r\n(\r\n{2})\r\nGO\r\n\r\n",
                schemaTable.Namespace, schemaTable.TableName, keys);

            // Primary keys and unique constraints go into the shared ALTER TABLE list; every other
            // index becomes a separate CREATE INDEX batch ending in GO.
            foreach (IndexInfo item in indexInfoList)
            {
                if (item.IsPrimaryKey || item.IsUniqueConstraint)
                {
                    if (item.IsPrimaryKey)
                    {
                        constraintKeys += String.Format("\r\n\tCONSTRAINT [{0}] PRIMARY KEY  {1}\r\n\t(", item.Name, item.TypeName);
                    }
                    else
                    {
                        constraintKeys += String.Format("\r\n\tCONSTRAINT [{0}] UNIQUE\r\n\t(", item.Name);
                    }

                    foreach (string columnName in item.ColumnsList)
                    {
                        constraintKeys += String.Format("\r\n\t\t[{0}],", columnName);
                    }
                    // Removes the comma after the last key column before closing the column list.
                    constraintKeys = constraintKeys.TrimEnd(',');

                    constraintKeys += "\r\n\t) ON [PRIMARY],";
                }
                else
                {
                    // A unique index gets UNIQUE, and an index whose TypeName is XML is written as
                    // PRIMARY XML.
                    script += String.Format("CREATE {0} {1} INDEX [{2}] ON [{3}].[{4}]\r\n(", item.IsUnique ? "UNIQUE" : "", item.TypeName == "XML" ? "PRIMARY XML" : "",
                        item.Name, schemaTable.Namespace, schemaTable.TableName);
                    foreach (string columnName in item.ColumnsList)
                    {
                        script += String.Format("\r\n\t\t[{0}],", columnName);
                    }
                    script = script.TrimEnd(',');
                    script += "\r\n) ON [PRIMARY]\r\n\r\nGO\r\n\r\n";

                }
            }

            // Only constraints whose Id equals this table's database id are scripted; a
            // CHECK_CONSTRAINT is written as CHECK, and every other type as DEFAULT for its
            // column.
            List<ConstraintInfo> constraintsList = constraintInfoList.FindAll(delegate(ConstraintInfo c)
                                                                                 {
                                                                                     return (ulong)c.Id == tableID;
                                                                                 });

            foreach (ConstraintInfo item in constraintsList)
            {
                if (item.TypeName == "CHECK_CONSTRAINT")
                {
                    constraintKeys += String.Format("\r\n\tCONSTRAINT [{0}] CHECK ({1}),", item.Name, item.Definition);
                }
                else
                {
                    constraintKeys += String.Format("\r\n\tCONSTRAINT [{0}] DEFAULT ({1}) FOR [{2}],", item.Name, item.Definition, item.ColumnName);
                }
            }


            // All keys and constraints are joined into one ALTER TABLE … WITH NOCHECK ADD
            // statement after the trailing comma is trimmed; nothing is added when the list is
            // empty.
            if (!String.IsNullOrEmpty(constraintKeys))
            {
                constraintKeys = constraintKeys.TrimEnd(',');

                script += String.Format("ALTER TABLE [{0}].[{1}] WITH NOCHECK ADD", schemaTable.Namespace, schemaTable.TableName);
                script += constraintKeys;

                script += "\r\n\r\nGO\r\n\r\n";
            }

            // The inner dictionary for a parent is created on first use; the duplicate check at
            // the top keeps the Add below from throwing.
            if (!_objectDescriptionTable.ContainsKey(parentId))
            {
                Dictionary<ulong, string> dict = new Dictionary<ulong, string>();
                _objectDescriptionTable.Add(parentId, dict);
            }
            _objectDescriptionTable[parentId].Add(tableID, script);

            return script;
        }

        /// <summary>
        /// Builds one INSERT statement per row of a fetched page and caches it under the table's UI
        /// id, keyed by row id; a row that already has a script keeps its first one.
        /// </summary>
        private void CreateDescriptionForTableItem(ulong parentId, TableInfo table)
        {
            string sql;
            foreach (RowItemInfo row in table.Rows)
            {
                sql = "";
                string fieldNames = "", fieldValues = "";
                for (int i = 0; i < table.Columns.Count; i++)
                {
                    // Writable columns and auto-increment columns are included; other read-only
                    // columns, such as computed ones, are left out of both the name and value
                    // lists.
                    if (!table.Columns[i].IsReadOnly || table.Columns[i].IsAutoIncrement)
                    {
                        fieldNames += String.Format("[{0}], ", table.Columns[i].Name);
                        // Columns without a type name have their values written as quoted text
                        // with single quotes doubled, whatever the value's runtime type.
                        if (table.Columns[i].Type == null)
                        { //BCP
                            fieldValues += String.Format("'{0}', ", Convert.ToString(row.Fields[i].Value).Replace("'", "''"));
                        }
                        else
                        {
                            if (row.Fields[i].Value is DBNull)
                            {
                                fieldValues += "NULL, ";
                            }
                            else
                            {
                                if (row.Fields[i].Value is String)
                                {
                                    // Strings become Unicode literals with quotes doubled, e.g.
                                    // O'Brien → N'O''Brien'.
                                    fieldValues += String.Format("N'{0}', ", ((String)row.Fields[i].Value).Replace("'", "''"));
                                }
                                else
                                {
                                    if (row.Fields[i].Value is DateTime)
                                    {
                                        // DateTime keeps milliseconds, e.g. '2020-01-31
                                        // 13:05:09.123'.
                                        fieldValues += String.Format("'{0}', ", ((DateTime)(row.Fields[i].Value)).ToString("yyyy-MM-dd HH:mm:ss.fff"));
                                    }
                                    else
                                    {
                                        if (row.Fields[i].Value is Guid)
                                        {
                                            fieldValues += String.Format("'{0}', ", row.Fields[i].Value);
                                        }
                                        else
                                        {
                                            if (row.Fields[i].Value is Decimal)
                                            {
                                                // Invariant culture keeps a period as the decimal
                                                // separator, e.g. 12.5 stays 12.5 on any machine
                                                // culture.
                                                fieldValues += String.Format("{0}, ", ((Decimal)(row.Fields[i].Value)).ToString(CultureInfo.InvariantCulture));
                                            }
                                            else
                                            {
                                                if (row.Fields[i].Value is Byte[])
                                                {
                                                    // Bytes become a hex literal: { 0x0A, 0xFF } gives
                                                    // "0A-FF" from BitConverter and "0x0AFF" once the
                                                    // dashes are removed.
                                                    fieldValues += String.Format("0x{0}, ", BitConverter.ToString((Byte[])(row.Fields[i].Value)).Replace("-", ""));
                                                }
                                                else
                                                {
                                                    if (row.Fields[i].Value is Boolean)
                                                    {
                                                        // Booleans are written as bit values 1 or 0.
                                                        fieldValues += (Boolean)row.Fields[i].Value ? "1, " : "0, ";
                                                    }
                                                    else if (row.Fields[i].Value is DateTimeOffset)
                                                    {
                                                        // DateTimeOffset keeps seven fractional digits and
                                                        // the offset, e.g. '2020-01-31 13:05:09.1230000
                                                        // +02:00'.
                                                        fieldValues += String.Format("'{0}', ", ((DateTimeOffset)row.Fields[i].Value).ToString("yyyy-MM-dd HH:mm:ss.fffffff zzz", CultureInfo.InvariantCulture));
                                                    }
                                                    else if (row.Fields[i].Value is TimeSpan)
                                                    {
                                                        // The "c" format gives [-][d.]hh:mm:ss[.fffffff],
                                                        // e.g. '1.02:03:04' for one day, two hours, three
                                                        // minutes and four seconds.
                                                        fieldValues += String.Format("'{0}', ", ((TimeSpan)row.Fields[i].Value).ToString("c", CultureInfo.InvariantCulture));
                                                    }
                                                    else if (row.Fields[i].Value is Double || row.Fields[i].Value is Single)
                                                    {
                                                        // "R" round-trip formatting keeps enough digits for
                                                        // double and float values to read back to the same
                                                        // number.
                                                        fieldValues += String.Format("{0}, ", ((IFormattable)row.Fields[i].Value).ToString("R", CultureInfo.InvariantCulture));
                                                    }
                                                    else
                                                    {
                                                        // Any other type, such as integers, is written
                                                        // through its invariant-culture string form.
                                                        fieldValues += String.Format(CultureInfo.InvariantCulture, "{0}, ", row.Fields[i].Value);
                                                    }
                                                }
                                            }
                                        }

                                    }
                                }

                            }
                        }
                    }
                }

                // Removes the trailing ", " left by the last column.
                fieldNames = fieldNames.TrimEnd(' ').TrimEnd(',');
                fieldValues = fieldValues.TrimEnd(' ').TrimEnd(',');

                sql = String.Format("INSERT [{0}].[{1}] ({2})\r\n\tVALUES ({3})", table.TableName.Schema, table.TableName.Name,
                    fieldNames, fieldValues);

                if (!_objectDescriptionTable.ContainsKey(parentId))
                {
                    Dictionary<ulong, string> dict = new Dictionary<ulong, string>();
                    _objectDescriptionTable.Add(parentId, dict);
                }
                if (!_objectDescriptionTable[parentId].ContainsKey(row.Id))
                {
                    _objectDescriptionTable[parentId].Add(row.Id, sql);
                }
            }
        }

        /// <summary>
        /// Returns an empty string when nothing is cached; GetDataNode takes that as the signal to
        /// build a table script.
        /// </summary>
        private string GetDescriptionById(ulong objDBId, ulong parentId)
        {
            return _objectDescriptionTable.ContainsKey(parentId) && _objectDescriptionTable[parentId].ContainsKey(objDBId)
                ? _objectDescriptionTable[parentId][objDBId] : "";
        }

        #region Methods

        /// <summary>
        /// Expands a node: a database yields the Programmability, Tables and Views folders; a
        /// folder yields its objects, and Programmability first yields four sub-folders. Any other
        /// type, an unknown id or an exception gives an empty or partial list, with the exception
        /// logged.
        /// </summary>
        public List<NodeInfo> GetSubLayer(ObjId obj)
        {

            List<NodeInfo> result = new List<NodeInfo>();
            try
            {
                ObjInfo objInfo = GetObjInfoByUiId(obj.Id);
                if (objInfo == null)
                {
                    return result;
                }

                switch (objInfo.Type)
                {
                    case ObjectTypes.TYPE_DB:
                        // Enum.GetValues returns the folders in ascending numeric order, so the
                        // nodes appear in that order.
                        foreach (FolderTypes type in Enum.GetValues(typeof(FolderTypes)))
                        {
                            if (type == FolderTypes.Programmability || type == FolderTypes.Tables || type == FolderTypes.Views)
                            {
                                NodeInfo dbNode = new NodeInfo { ObjectSource = EnumObjectSourcesTypes.OST_EDB3 };
                                ObjId folderObj = new ObjId
                                                      {
                                                          Id =
                                                              AddobjectToIdTable(Convert.ToUInt64(type), obj,
                                                                                 ObjectTypes.TYPE_FOLDER, type.ToString()),
                                                          Parent = obj
                                                      };
                                dbNode.Description.DataState = EnumDataState.DS_GOOD;
                                dbNode.Description.obj_id = folderObj;
                                dbNode.Description.Parent = obj;
                                dbNode.Description.RootId = obj.Id;
                                dbNode.Description.Alias = "Tables";
                                dbNode.CountType = EnumSubView.VT_IconView;
                                dbNode.ListMode = EnumListMode.LM_List;
                                dbNode.IconId = (int)EnumIconID.IconFolder;
                                dbNode.Type = (uint)ObjectTypes.TYPE_FOLDER;
                                dbNode.Name = type.ToString();
                                result.Add(dbNode);
                            }
                        }
                        break;
                    case ObjectTypes.TYPE_FOLDER:
                        // Folder entries store their enum value as source id, which converts
                        // straight back to the folder kind.
                        FolderTypes folderType = (FolderTypes)Convert.ToInt32(objInfo.Id);
                        if (folderType == FolderTypes.Programmability)
                        {
                            foreach (FolderTypes type in Enum.GetValues(typeof(FolderTypes)))
                            {
                                if (type == FolderTypes.Functions || type == FolderTypes.Procedures || type == FolderTypes.UserTypes || type == FolderTypes.Rules)
                                {
                                    NodeInfo dbNode = new NodeInfo { ObjectSource = EnumObjectSourcesTypes.OST_EDB3 };
                                    ObjId folderObj = new ObjId
                                    {
                                        Id = AddobjectToIdTable(Convert.ToUInt64(type), obj,
                                                           ObjectTypes.TYPE_FOLDER, type.ToString()),
                                        Parent = obj
                                    };
                                    dbNode.Description.DataState = EnumDataState.DS_GOOD;
                                    dbNode.Description.obj_id = folderObj;
                                    dbNode.Description.Parent = obj;
                                    dbNode.Description.RootId = obj.RootId;
                                    dbNode.Description.Alias = "Tables";
                                    dbNode.CountType = EnumSubView.VT_IconView;
                                    dbNode.ListMode = EnumListMode.LM_List;
                                    dbNode.IconId = (int)EnumIconID.IconFolder;
                                    dbNode.Type = (uint)ObjectTypes.TYPE_FOLDER;
                                    dbNode.Name = type.ToString();
                                    result.Add(dbNode);
                                }
                            }
                        }
                        // Every folder, Programmability included, is also asked for its items from
                        // the server.
                        result.AddRange(GetSubLayerItems(obj, folderType));
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteError(ex);
            }
            return result;
        }

        /// <summary>
        /// Always returns an empty list; row items are delivered by GetItemsFirstPage and
        /// GetItemsNextPage.
        /// </summary>
        public List<ItemInfo> GetItems(ObjId obj)
        {
            List<ItemInfo> result = new List<ItemInfo>();
            return result;
        }

        /// <summary>
        /// Counts children of folder nodes only and stores the number in LoadInfo.TotalCnt, which
        /// GetDataNode shows in the folder preview; every other type returns 0.
        /// </summary>
        public int GetSubCnt(ObjId obj)
        {
            int result = 0;
            try
            {
                ObjInfo objInfo = GetObjInfoByUiId(obj.Id);
                if (objInfo == null)
                {
                    return result;
                }
                switch (objInfo.Type)
                {
                    case ObjectTypes.TYPE_FOLDER:

                        SQLServerManager server = GetServerByChildId(obj.Id);
                        if (server != null)
                        {
                            int total = 0;
                            FolderTypes folderType = (FolderTypes)Convert.ToInt32(objInfo.Id);
                            String dbName = GetDbNameByChildId(obj.Id);
                            if (folderType == FolderTypes.Programmability)
                            {
                                // Fixed at 4, matching the four sub-folders GetSubLayer lists
                                // under Programmability.
                                total = 4;
                            }
                            else
                            {
                                total = server.GetItemsCnt((int)folderType, dbName);
                            }
                            objInfo.LoadInfo.TotalCnt = total;
                            result = total;
                        }
                        break;
                }

            }
            catch (Exception ex)
            {
                Logger.WriteError(ex);
            }
            return result;
        }

        /// <summary>
        /// Counts rows of a table or view and stores the total in LoadInfo.TotalCnt, which
        /// GetItemsPage uses to decide whether a next page exists; folders report 0.
        /// </summary>
        public int GetItemsCnt(ObjId obj)
        {
            int result = 0;
            try
            {
                ObjInfo objInfo = GetObjInfoByUiId(obj.Id);
                if (objInfo == null)
                {
                    return result;
                }
                SQLServerManager server = GetServerByChildId(obj.Id);
                if (server != null)
                {
                    switch (objInfo.Type)
                    {
                        case ObjectTypes.TYPE_FOLDER:
                            result = 0;
                            break;
                        case ObjectTypes.TYPE_TABLE:
                        case ObjectTypes.TYPE_FILETABLE:
                            int total = server.GetTableItemsCnt(GetDbNameByChildId(obj.Id), objInfo.Name, objInfo.Schema);
                            objInfo.LoadInfo.TotalCnt = total;
                            result = total;
                            break;
                        case ObjectTypes.TYPE_VIEW:
                            int totalView = server.GetViewItemsCnt(GetDbNameByChildId(obj.Id), objInfo.Name, objInfo.Schema);
                            objInfo.LoadInfo.TotalCnt = totalView;

                            result = totalView;
                            break;
                        default:
                            return result;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteError(ex);
            }
            return result;
        }

        /// <summary>
        /// Returns the cached INSERT statement for a row node; the script exists only after the
        /// page containing that row was loaded by GetItemsPage. Other types get a view with no text
        /// set.
        /// </summary>
        public DataInfo GetDataItem(ObjId obj)
        {
            DataInfo result = new DataInfo { Description = new ObjectInfo(), Views = new List<Data>(), ObjectSource = EnumObjectSourcesTypes.OST_EDB3 };
            try
            {
                ObjInfo objInfo = GetObjInfoByUiId(obj.Id);
                if (objInfo == null)
                {
                    return result;
                }
                Data data = new Data();
                SQLServerManager server = GetServerByChildId(obj.Id);

                switch (objInfo.Type)
                {
                    case ObjectTypes.TYPE_OBJ:
                        // Rows are cached under their table's UI id, so the lookup uses the parent
                        // Id of the ObjId passed in.
                        data.StringValue = GetDescriptionById(objInfo.Id, obj.Parent.Id);

                        data.Type = EnumDefinesViewMode.VM_TEXT;
                        data.Caption = "@@TabPagesNames/Script@@";
                        break;
                }
                result.Views.Add(data);
            }
            catch (Exception ex)
            {
                Logger.WriteError(ex);
            }
            return result;
        }

        /// <summary>
        /// Builds the preview for a node: HTML info for servers and databases, a folder summary, a
        /// generated CREATE TABLE script for tables (built once and then cached) and a
        /// server-generated script for other objects. On an exception, such as a missing server, it
        /// logs and returns with no view.
        /// </summary>
        public DataInfo GetDataNode(ObjId obj)
        {
            DataInfo result = new DataInfo { Description = new ObjectInfo(), Views = new List<Data>(), ObjectSource = EnumObjectSourcesTypes.OST_EDB3 };
            try
            {
                ObjInfo objInfo = GetObjInfoByUiId(obj.Id);
                if (objInfo == null)
                {
                    return result;
                }
                Data data = new Data();
                SQLServerManager server = GetServerByChildId(obj.Id);

                switch (objInfo.Type)
                {
                    case ObjectTypes.TYPE_ROOT:
                        // The manager is formatted through its ToString, with the version from
                        // SQLVer.
                        data.StringValue = String.Format("@@H3Tag|{0}@@Server Version: {1}", server, server.SQLVer);
                        data.Type = EnumDefinesViewMode.VM_HTML;
                        data.Caption = "@@TabPagesNames/ServerInfo@@";

                        break;

                    case ObjectTypes.TYPE_DB:
                        data.StringValue = String.Format("@@H3Tag|{0}@@Server name: {1}<br>Server Version: {2}",
                            objInfo.Name, server, server.SQLVer);
                        data.Type = EnumDefinesViewMode.VM_HTML;
                        data.Caption = "@@TabPagesNames/DatabaseInfo@@";

                        break;
                    case ObjectTypes.TYPE_FOLDER:

                        String folderInfoString;
                        // TotalCnt is still 0 when GetSubCnt was never called for this folder, so
                        // the "no items" text is shown in that case too.
                        if (objInfo.LoadInfo.TotalCnt == 0)
                        {
                            folderInfoString = String.Format("@@H3Tag|{0}|@@NoItemsMsg@@", objInfo.Name);
                        }
                        else
                        {
                            folderInfoString = String.Format("@@H3Tag|{0}|@@SelectFolderItemsMsg|{1}|@@", objInfo.Name, objInfo.LoadInfo.TotalCnt);
                        }

                        data.StringValue = folderInfoString;
                        data.Type = EnumDefinesViewMode.VM_HTML;
                        data.Caption = "@@FolderInfoPreviewMsg@@";
                        break;
                    case ObjectTypes.TYPE_TABLE:

                        data.StringValue = GetDescriptionById(objInfo.Id, obj.Parent.Id);
                        // On a cache miss, the column schema, indexes, constraints, user types,
                        // computed columns, collations and row GUID column are all fetched before
                        // scripting.
                        if (String.IsNullOrEmpty(data.StringValue))
                        {
                            String dbName = GetDbNameByChildId(obj.Id);
                            DataTable table = server.GetTableShema(dbName, new ObjectName(objInfo.Schema, objInfo.Name));
                            List<IndexInfo> indexInfoList = server.GetTableIndexes(dbName, objInfo.Id);
                            List<ConstraintInfo> constraintInfoList = server.GetTableConstraints(dbName, objInfo.Id);
                            List<ConstraintInfo> userTypesList = server.GetTableUserTypes(dbName, objInfo.Id);
                            List<ConstraintInfo> computedColumns = server.GetTableComputedColumns(dbName, objInfo.Id);
                            List<ConstraintInfo> collationsList = server.GetTableCollations(dbName, objInfo.Id);

                            // Overwriting the DataTable's name and namespace sets the
                            // [schema].[name] pair that CreateDescriptionForTable writes into
                            // every statement.
                            table.TableName = objInfo.Name;
                            table.Namespace = objInfo.Schema;

                            // Caches under the table's registered parent, the folder, while the
                            // lookup above uses the caller's obj.Parent.Id.
                            data.StringValue = CreateDescriptionForTable(objInfo.Id, objInfo.ParentUIObj.Id, table,
                                    indexInfoList, constraintInfoList, computedColumns, userTypesList, collationsList,
                                    server.GetTableRowGuidColumn(dbName, objInfo.Id));
                        }
                        data.Caption = "@@TabPagesNames/Script@@";
                        data.Type = EnumDefinesViewMode.VM_TEXT;
                        break;
                    default:
                        data.Type = EnumDefinesViewMode.VM_TEXT;
                        data.Caption = "@@TabPagesNames/Script@@";
                        // Objects other than tables, such as procedures or views, are scripted by
                        // the server from their database id and type.
                        data.StringValue = server.GetItemScript(GetDbNameByChildId(obj.Id), objInfo.Id, objInfo.Type);
                        break;
                }
                result.Views.Add(data);
            }
            catch (Exception ex)
            {
                Logger.WriteError(ex);
            }
            return result;
        }

        public ItemInfo CreateItemInFolder(ObjId objFolder, string inXml, bool bCheckSid = false, bool bExportToOriginal = false)
        {
            return null;
        }

        public NodeInfo CreateFolder(ObjId objFolder, string folderName, EnumIconID iconId = EnumIconID.IDI_FOLDER)
        {
            return null;
        }

        public bool RenameFolder(ObjId objFolder, string newName)
        {
            return false;
        }

        public bool DeleteFolder(ObjId objFolder)
        {
            return false;
        }

        public bool DeleteItem(ObjId objItem)
        {
            return false;
        }

        public bool IsOriginal(ObjId id, string inXML)
        {
            return false;
        }

        public List<string> GetCasServers()
        {
            throw new NotSupportedException();
        }

        public ConnectionParameters GetConnectionParametersByMailboxGuid(string guid, bool bCheckConnection = true, string username = null, string password = null)
        {
            throw new NotSupportedException();
        }

        public List<string> GetDiagnostics(ConnectionParameters pars)
        {
            throw new NotSupportedException();
        }

        public string GetDiagnosticsForExpert(ConnectionParameters pars)
        {
            throw new NotSupportedException();
        }

        public void SetLocalTimeZone(bool flag)
        {
            IsLocalTimeZone = flag;
        }

        /// <summary>
        /// Returns true when the logger accepted the path and false when setting it threw.
        /// </summary>
        public bool InitLog(string path)
        {
            try
            {
                Logger.SetPath(path);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion Methods

        #region Events

        /// <summary>
        /// Raised from the handlers Connect attaches to each manager, carrying the server node's
        /// ObjId.
        /// </summary>
        public event ReconnectionDeleg OnReconnectionAttempt;
        public event EndReconnectingDeleg OnEndReconnecting;
        public event FolderCreateDelegate OnFolderCreate;
        /// <summary>
        /// Raised once for each row item GetItemsPage builds, before the item is added to the
        /// result.
        /// </summary>
        public event ItemDelegate OnGetItem;
        /// <summary>
        /// Raised once per page with the filled ItemPage after each successful GetItemsPage.
        /// </summary>
        public event ItemPageDelegate OnReadedItemsPage;
        #endregion Events

        /// <summary>
        /// Always starts at row 0 and resets the stored position through GetItemsPage.
        /// </summary>
        public List<ItemInfo> GetItemsFirstPage(ObjId obj, ref ItemPage itemPage)
        {
            return GetItemsPage(obj, ref itemPage, 0);
        }

        /// <summary>
        /// Continues from LoadInfo.CurrentCnt saved by the previous page call, e.g. 100 after a
        /// first page of 100; an unknown id gives an empty list.
        /// </summary>
        public List<ItemInfo> GetItemsNextPage(ObjId obj, ref ItemPage itemPage)
        {
            ObjInfo objInfo = GetObjInfoByUiId(obj.Id);
            if (objInfo == null)
            {
                return new List<ItemInfo>();
            }
            return GetItemsPage(obj, ref itemPage, objInfo.LoadInfo.CurrentCnt);
        }

        /// <summary>
        /// Fetches cnt rows starting at startIndex, caches their INSERT scripts, converts each
        /// field to display text, registers each row as a TYPE_OBJ node under the table, then fills
        /// itemPage and advances the stored position. Exceptions are logged and whatever items were
        /// built are returned.
        /// </summary>
        private List<ItemInfo> GetItemsPage(ObjId obj, ref ItemPage itemPage, int startIndex, int cnt = 100)
        {
            List<ItemInfo> resultItems = new List<ItemInfo>();
            try
            {
                ObjInfo objInfo = GetObjInfoByUiId(obj.Id);
                if (objInfo == null)
                {
                    return resultItems;
                }

                SQLServerManager server = GetServerByChildId(obj.Id);
                if (server == null)
                {
                    return resultItems;
                }


                TableInfo table = server.GetTablePage(GetDbNameByChildId(obj.Id), new ObjectName(objInfo.Schema, objInfo.Name), startIndex, cnt);
                // Scripts are cached under the table's UI id so GetDataItem can later read them
                // with a row's parent id.
                CreateDescriptionForTableItem(obj.Id, table);

                foreach (RowItemInfo item in table.Rows)
                {
                    ItemInfo itemInfo = new ItemInfo { ObjectSource = EnumObjectSourcesTypes.OST_EDB3 };
                    for (int i = 0; i < item.Fields.Count; i++)
                    {
                        Field field = new Field();
                        field.Name = table.Columns[i].Name;
                        // Byte arrays show as a single space when empty, as "<Binary data>" when
                        // longer than 128 bytes, and as a hex literal otherwise, e.g. "0x0AFF".
                        if (item.Fields[i].Value is Byte[])
                        {
                            if ((item.Fields[i].Value as Byte[]).Length > 0)
                            {
                                if ((item.Fields[i].Value as Byte[]).Length > 128)
                                {
                                    field.Text = "<Binary data>";
                                }
                                else
                                {
                                    field.Text = String.Format("0x{0}", BitConverter.ToString((byte[])item.Fields[i].Value).Replace("-", ""));
                                }
                            }
                            else
                            {
                                field.Text = " ";
                            }
                        }
                        // These checks are separate ifs, and a value has only one runtime type, so
                        // at most one of them sets the text; unmatched values fall through to
                        // ToString below.
                        if (item.Fields[i].Value is DBNull)
                        {
                            field.Text = "NULL";
                        }
                        if (item.Fields[i].Value is DateTime)
                        {
                            // DateTime text depends on the column type; a type not listed here
                            // leaves Text empty, so the default ToString below is used.
                            if (table.Columns[i].Type == "date")
                            {
                                field.Text = ((DateTime)(item.Fields[i].Value)).ToString("yyyy-MM-dd");
                            }
                            if (table.Columns[i].Type == "datetime")
                            {
                                field.Text = ((DateTime)(item.Fields[i].Value)).ToString("yyyy-MM-dd HH:mm:ss.fff");
                            }
                            if (table.Columns[i].Type == "datetime2")
                            {
                                field.Text = ((DateTime)(item.Fields[i].Value)).ToString("yyyy-MM-dd HH:mm:ss.fffffff");
                            }
                            if (table.Columns[i].Type == "smalldatetime")
                            {
                                field.Text = ((DateTime)(item.Fields[i].Value)).ToString("yyyy-MM-dd HH:mm:ss");
                            }
                        }
                        if (item.Fields[i].Value is DateTimeOffset)
                        {
                            // FFFFFFF drops trailing zero digits, e.g. .1230000 shows as .123.
                            field.Text = ((DateTimeOffset)(item.Fields[i].Value)).ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF zzz");
                        }
                        if (item.Fields[i].Value is decimal)
                        {
                            // Money columns show at least two and at most seven decimals, e.g. 3 →
                            // "3.00" and 12.5 → "12.50".
                            if (String.IsNullOrEmpty(field.Text) && table.Columns[i].Type.Contains("money"))
                            {
                                field.Text = (((decimal)(item.Fields[i].Value))).ToString("0.00#####");
                            }
                            else
                            {
                                // The mask is built from precision and scale: precision 5, scale 2
                                // gives "#####.00", so 12.5 shows as "12.50" and 0.5 as ".50",
                                // because a leading # drops the zero.
                                string format = "";
                                for (int k = 0; k < table.Columns[i].NumericPrecision; k++)
                                {
                                    format += "#";
                                }
                                if (table.Columns[i].NumericScale > 0)
                                {
                                    format += ".";
                                    for (int k = 0; k < table.Columns[i].NumericScale; k++)
                                    {
                                        format += "0";
                                    }
                                }
                                field.Text = (((decimal)(item.Fields[i].Value))).ToString(format);
                            }
                        }
                        // XML columns that no branch above handled show a placeholder instead of
                        // their content.
                        if (String.IsNullOrEmpty(field.Text) && table.Columns[i].Type == "xml")
                        {
                            field.Text = "<XML data>";
                        }
                        if (String.IsNullOrEmpty(field.Text))
                        {
                            field.Text = item.Fields[i].Value.ToString();
                        }
                        field.Type = 1;
                        itemInfo.Data.Add(field);
                    }

                    // Rows are registered by row id under the table, so loading the same page
                    // again reuses their UI ids.
                    ObjId itemObjId = new ObjId() { Id = AddobjectToIdTable(item.Id, obj, ObjectTypes.TYPE_OBJ), Parent = obj };
                    itemInfo.Name = table.TableName.FullName;
                    itemInfo.Description.DataState = EnumDataState.DS_GOOD;
                    itemInfo.Description.obj_id = itemObjId;
                    itemInfo.Description.Parent = obj;
                    itemInfo.Description.RootId = obj.Id;
                    itemInfo.Description.Alias = "Row";
                    itemInfo.Description.Type = (uint)ObjectTypes.TYPE_OBJ;
                    if (OnGetItem != null)
                    {
                        OnGetItem(itemInfo);
                    }
                    resultItems.Add(itemInfo);
                }


                itemPage.Id = obj;
                // With cnt 100 and TotalCnt 250, startIndex 0 gives HaveNext true and PageNum 1,
                // while startIndex 200 gives HaveNext false (300 < 250 fails) and PageNum 3.
                // HavePrev is true only when startIndex exceeds cnt, e.g. 200 but not 100.
                itemPage.HaveNext = (startIndex + cnt) < objInfo.LoadInfo.TotalCnt;
                itemPage.HavePrev = startIndex > cnt;
                itemPage.ItemsQnt = Convert.ToUInt32(resultItems.Count);
                itemPage.PageNum = Convert.ToUInt32((startIndex + cnt) / cnt);
                // The position advances by cnt whether or not that many rows came back.
                objInfo.LoadInfo.CurrentCnt = startIndex + cnt;

                if (OnReadedItemsPage != null)
                {
                    OnReadedItemsPage(itemPage);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteError(ex);
            }
            return resultItems;
        }

        /// <summary>
        /// Merges SQL Server instances found on the network with local instance names from
        /// SqlUtils, as "SERVER" or "SERVER\INSTANCE", and sorts them. Errors are logged and the
        /// names gathered so far are returned, unsorted if the failure came before the sort.
        /// </summary>
        public static List<String> GetSqlServersList()
        {
            List<String> result = new List<string>();
            try
            {
                SqlDataSourceEnumerator instance = SqlDataSourceEnumerator.Instance;
                DataTable table = instance.GetDataSources();
                foreach (DataRow row in table.Rows)
                {
                    String name;
                    String instance1 = row["InstanceName"].ToString();
                    // A named instance is written as ServerName\InstanceName; the default instance
                    // uses the server name alone.
                    if (instance1 != "")
                    {
                        name = row["ServerName"] + "\\" + row["InstanceName"];
                    }
                    else
                    {
                        name = row["ServerName"].ToString();
                    }
                    result.Add(name);
                }

                {
                    List<string> instances = SqlUtils.GetLocalSqlServerInstanceNames();

                    foreach (String instanceName in instances)
                    {
                        // Local instances are keyed by this machine's name, and names already
                        // found on the network are not added twice.
                        String name = String.Format("{0}\\{1}", Environment.MachineName, instanceName);
                        if (!result.Contains(name))
                        {
                            result.Add(name);
                        }
                        // Once at least one local named instance is listed, the bare machine name
                        // is removed from the list.
                        if (result.Contains(Environment.MachineName))
                        {
                            result.Remove(Environment.MachineName);
                        }
                    }
                    result.Sort();
                }
            }
            catch (Exception ex)
            {
                Logger.WriteError(ex);
            }
            return result;
        }

        /// <summary>
        /// Lists database names using a temporary manager that is never registered, so no nodes or
        /// ids are created. SQLWException propagates; other errors are logged and give an empty or
        /// partial list.
        /// </summary>
        public static List<String> GetSQLServerDBList(string domain, string username, string password, bool bDefaultCredential = false)
        {
            List<string> result = new List<string>();
            try
            {

                SQLServerManager server = new SQLServerManager(domain, username, password, bDefaultCredential, "");
                List<ServerInfo> dbList = server.GetDbList("");
                foreach (ServerInfo info in dbList)
                {
                    result.Add(info.Name);
                }
                result.Sort();
            }
            catch (SQLWException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Logger.WriteError(ex);
            }
            return result;
        }

        /// <summary>
        /// Finds the first GO-separated batch containing a CREATE statement and returns its object
        /// name and bracketed columns, or null when no batch matches. For example, "CREATE TABLE
        /// [dbo].[T] (\r\n[Id] [int] NOT NULL,\r\n[N] [nvarchar](50) NULL)" gives dbo.T with
        /// columns Id:int and N:nvarchar.
        /// </summary>
        private TableInfo GetTableSchemaFromScript(String script)
        {
            List<string> list = new List<string>();
            // Separators include several GO line-ending variants, so scripts with either \r\n or
            // \n line endings are split into batches.
            list.AddRange(script.Split(new string[] { "GO\r\n", "\nGO\n\n", "GO \n", "GO\t", "\nGO\n", "GO\n\n" },
                                StringSplitOptions.RemoveEmptyEntries));
            Regex regex;
            Match match = null;
            foreach (string part in list)
            {
                match = null;
                // Patterns are tried in the order c = 0 (default case, [schema].[name]), then
                // schema.name, then [name], then a bare name; the first success wins.
                for (int c = 0; c < 4; c++)
                {
                    switch (c)
                    {
                        case 1:
                            regex = new Regex(@"CREATE\s\w+\s(.+?)\.(.+?)[\s\(]", RegexOptions.IgnoreCase);
                            break;
                        case 2:
                            // The first group is empty on purpose, so the schema comes back as an
                            // empty string while the name stays in group 2.
                            regex = new Regex(@"CREATE\s\w+\s()\[(.+?)\][\s\(]", RegexOptions.IgnoreCase);
                            break;
                        case 3:
                            regex = new Regex(@"CREATE\s\w+\s()(.+?)[\s\(]", RegexOptions.IgnoreCase);
                            break;
                        default:
                            regex = new Regex(@"CREATE\s\w+\s\[(.+?)\]\.\[(.+?)\]", RegexOptions.IgnoreCase);
                            break;
                    }
                    match = regex.Match(part);
                    if (match.Success)
                    {
                        break;
                    }
                }


                if (match != null && match.Success)
                {

                    TableInfo tableInfo = new TableInfo(new ObjectName(match.Groups[1].Value, match.Groups[2].Value));
                    // Column definitions are cut at commas that end a line; each piece is searched
                    // for its first "[name] [type]" pair, and pieces without one, such as
                    // constraints, add no column.
                    foreach (String st in part.Split(new string[] { ",\r\n", ",\n" }, StringSplitOptions.None))
                    {
                        regex = new Regex(@"\[(.+?)\]\s+\[(.+?)\]");
                        var m1 = regex.Match(st);
                        if (m1.Success)
                        {
                            tableInfo.Columns.Add(new ColumnItemInfo
                                                      {
                                                          Name = m1.Groups[1].Value,
                                                          Type = m1.Groups[2].Value
                                                      });
                        }
                    }
                    return tableInfo;
                }
            }
            return null;
        }

        /// <summary>
        /// Creates an object in a database from a script. When the script's table name differs from
        /// targetName, every reference is renamed to the target and constraint names are prefixed
        /// with it. The script is run with a CREATE SCHEMA batch in front, and the new object's
        /// node is returned with a row count for tables. Unknown ids or a missing server give an
        /// empty NodeInfo; exceptions propagate.
        /// </summary>
        public NodeInfo CreateObject(ObjId databaseId, uint type, string script, string targetName = "")
        {
            try
            {
                FolderTypes localType = (FolderTypes)((int)type);
                ObjectName targetTableName = new ObjectName(targetName);
                ObjInfo objInfo = GetObjInfoByUiId(databaseId.Id);
                if (objInfo == null)
                {
                    return new NodeInfo();
                }

                // Folders are registered with their enum value as source id, so the numeric type
                // finds the folder under this database; folderUiId is 0 when the folder was never
                // expanded.
                ObjInfo folderObjInfo = GetObjInfoByObjId(type, databaseId, ObjectTypes.TYPE_FOLDER);
                ulong folderUiId = GetUIIdByObjId(type, databaseId, ObjectTypes.TYPE_FOLDER);
                SQLServerManager server = GetServerByChildId(databaseId.Id);
                if (server != null)
                {
                    TableInfo tableInfo = GetTableSchemaFromScript(script);
                    if (tableInfo != null && tableInfo.TableName.FullName != targetTableName.FullName)
                    {
                        string pattern = "";
                        // Picks the first of four name forms that occurs in the script; when none
                        // occurs, the pattern left from the last case, the bare name, is used for
                        // the replacement.
                        for (int i = 0; i < 4; i++)
                        {
                            switch (i)
                            {
                                case 0:
                                    pattern = String.Format(@"\[{0}\]\.\[{1}\]([\s\(])", tableInfo.TableName.Schema,
                                                            tableInfo.TableName.Name);
                                    break;
                                case 1:
                                    pattern = String.Format(@"{0}\.{1}([\s\(])", tableInfo.TableName.Schema,
                                                            tableInfo.TableName.Name);
                                    break;
                                case 2:
                                    pattern = String.Format(@"\[{0}\]([\s\(])", tableInfo.TableName.Name);
                                    break;
                                case 3:
                                    pattern = String.Format(@"{0}([\s\(])", tableInfo.TableName.Name);
                                    break;
                            }
                            var regex = new Regex(pattern);
                            if (regex.IsMatch(script))
                            {
                                break;
                            }
                        }
                        // Replaces every occurrence and keeps the captured whitespace or
                        // parenthesis, e.g. "[dbo].[Orders] (" with target sales.Orders2 becomes
                        // "[sales].[Orders2] (".
                        script = Regex.Replace(script, pattern,
                                               delegate(Match m)
                                                   {
                                                       return String.Format("[{0}].[{1}]", targetTableName.Schema,
                                                                            targetTableName.Name) + m.Groups[1].Value;
                                                   });
                        // A plain string replace collapses the doubled [s].[s].[n] to [s].[n],
                        // which the rename produces when the matched name was already preceded by
                        // the target schema.
                        string pattern1 = String.Format("[{0}].[{1}].[{2}]", targetTableName.Schema, targetTableName.Schema,
                                                        targetTableName.Name);
                        script = script.Replace(pattern1, String.Format("[{0}].[{1}]", targetTableName.Schema, targetTableName.Name));

                        // Each constraint name gets the target table name as a prefix, e.g.
                        // [PK_Orders] becomes [Orders2_PK_Orders]. The matches come from the
                        // script as it was before the loop, and the renamed text no longer matches
                        // its own old pattern, so each name is prefixed once.
                        var regex1 = new Regex(@"CONSTRAINT\s+\[(.+?)\]\s", RegexOptions.IgnoreCase);
                        foreach (Match match in regex1.Matches(script))
                        {
                            var regex2 = new Regex(String.Format(@"CONSTRAINT\s+\[{0}\]\s", match.Groups[1].Value));
                            script = regex2.Replace(script, String.Format("CONSTRAINT [{0}_{1}] ", targetTableName.Name, match.Groups[1].Value));
                        }
                    }
                    script = String.Format("CREATE SCHEMA [{0}]\r\nGO\r\n{1}", targetTableName.Schema, script);
                    // The script runs in the database named by the node's registered name.
                    server.ExecuteSQLScript("", objInfo.Name, script, localType, targetTableName.FullName);
                    // GetSubLayerItems reads only RootId to find the server and database, so
                    // RootId must be the database UI id; Id becomes the parent of the returned
                    // node.
                    ObjId folderObj = new ObjId()
                    {
                        Id = folderUiId,
                        RootId = databaseId.Id,
                        SubId = databaseId.SubId,
                        Type = type,
                        Parent = folderObjInfo == null ? null : folderObjInfo.ParentUIObj
                    };
                    List<NodeInfo> nodes = GetSubLayerItems(folderObj, (FolderTypes)((int)type), targetTableName);

                    if (nodes.Count > 0)
                    {
                        if (type == (uint)FolderTypes.Tables)
                        {
                            // For tables, the new node also carries its row count, which
                            // GetItemsCnt stores in TotalCnt.
                            nodes[0].ObjectsCount = GetItemsCnt(nodes[0].Description.obj_id);
                        }
                        return nodes[0];
                    }
                }
                return new NodeInfo();
            }
            catch (Exception)
            {

                throw;
            }
        }

        /// <summary>
        /// Decodes the buffer as UTF-16 BCP text and inserts it into the table node's table;
        /// per-row problems are collected in errors by the manager. The inserted count is added to
        /// TotalCnt so paging sees the new rows; an unknown id or missing server returns 0.
        /// </summary>
        public uint ExportRow(ObjId tableId, Byte[] bcpBuffer, ref List<SQLServerInjectionException> errors)
        {
            ObjInfo objInfo = GetObjInfoByUiId(tableId.Id);
            if (objInfo == null)
            {
                return 0;
            }

            var server = GetServerByChildId(tableId.Id);
            if (server != null)
            {
                String bcp = Encoding.Unicode.GetString(bcpBuffer);
                int count = server.InsertBCPToTable(GetDbNameByChildId(tableId.Id), new ObjectName(objInfo.Schema, objInfo.Name), ref errors, "", bcp);
                objInfo.LoadInfo.TotalCnt +=count;
                return Convert.ToUInt32(count);
            }
            return 0;
        }

        /// <summary>
        /// Inserts UTF-16 BCP text into a table named by tableName or, when that is empty, by the
        /// first CREATE statement in tableScript. If no CREATE statement is found, info is null and
        /// the call throws. When the table is already registered, destinationTableId is set to its
        /// node and its TotalCnt grows by the inserted count; otherwise destinationTableId is left
        /// unchanged.
        /// </summary>
        public uint ExportRowOriginal(ObjId databaseId, Byte[] bcpBuffer, string tableScript,  ref ObjId destinationTableId, ref List<SQLServerInjectionException> errors, string tableName = "")
        {
            int count = 0;
            ObjInfo dbInfo = GetObjInfoByUiId(databaseId.Id);
            if (dbInfo == null)
            {
                return 0;
            }

            SQLServerManager server = GetServerByChildId(databaseId.Id);
            if (server != null)
            {
                String bcp = Encoding.Unicode.GetString(bcpBuffer);
                ObjectName objName;
                if (!String.IsNullOrEmpty(tableName))
                {
                    objName = new ObjectName(tableName);
                }
                else
                {
                    TableInfo info = GetTableSchemaFromScript(tableScript);
                    objName = info.TableName;
                }
                // Looks the table up by schema and name within the root of databaseId, so only
                // tables already listed through GetSubLayerItems are found.
                ulong tableUiId = GetUIIDByObjectName(objName, databaseId, ObjectTypes.TYPE_TABLE);
                if (tableUiId > 0)
                {
                    ObjInfo tableInfo = GetObjInfoByUiId(tableUiId);
                    ObjInfo folderInfo = GetObjInfoByUiId(tableInfo.ParentUIObj.Id);
                    ObjId folderId;

                    // Rebuilds the folder ObjId from the table's registered parent so the returned
                    // table id has a full parent chain: table → folder → database.
                    folderId = new ObjId
                    {
                        Id = tableInfo.ParentUIObj.Id,
                        RootId = databaseId.Id,
                        SubId = databaseId.SubId,
                        Type = (uint)folderInfo.Type,
                        Parent = databaseId
                    };


                    destinationTableId = new ObjId
                    {
                        Id = tableUiId,
                        RootId = databaseId.Id,
                        SubId = databaseId.SubId,
                        Type = (uint)tableInfo.Type,
                        Parent = folderId
                    };


                    count = server.InsertBCPToTable(dbInfo.Name, objName, ref errors, "", bcp); ;
                    tableInfo.LoadInfo.TotalCnt += count;
                }
                else
                {
                    count = server.InsertBCPToTable(dbInfo.Name, objName, ref errors, "", bcp);
                }
                return Convert.ToUInt32(count);
            }
            return 0;
        }

        /// <summary>
        /// An empty name makes TableIsEquals compare against the table named inside the script
        /// itself.
        /// </summary>
        public bool TableIsExists(ObjId databaseId, String script)
        {
            return TableIsEquals(databaseId, "", script);
        }

        /// <summary>
        /// Asks the server whether the name exists in the node's database; any exception, or an
        /// unknown id or server, yields false.
        /// </summary>
        public bool ObjectNameIsExists(ObjId databaseId, string name, uint type)
        {
            try
            {
                ObjInfo dbInfo = GetObjInfoByUiId(databaseId.Id);
                if (dbInfo == null)
                {
                    return false;
                }

                SQLServerManager server = GetServerByChildId(databaseId.Id);

                if (server != null)
                {
                    return server.ObjectIsExsists(dbInfo.Name, new ObjectName(name));
                }
                return false;
            }
            catch (Exception)
            {

                return false;
            }
        }

        /// <summary>
        /// Returns true only when every "[name] [type]" column parsed from the script exists in the
        /// live table with a DataTypeName containing that type, e.g. nvarchar matches nvarchar.
        /// Extra live columns are ignored, a script with no parsed columns gives false, and an
        /// unparseable script or any exception also gives false.
        /// </summary>
        public bool TableIsEquals(ObjId databaseId, String tableName, String script)
        {
            try
            {
                ObjInfo dbInfo = GetObjInfoByUiId(databaseId.Id);
                if (dbInfo == null)
                {
                    return false;
                }
                SQLServerManager server = GetServerByChildId(databaseId.Id);

                if (server != null)
                {
                    DataTable schema;
                    TableInfo tableInfo = GetTableSchemaFromScript(script);
                    // A non-empty tableName overrides the name found in the script when reading
                    // the live schema.
                    if (!String.IsNullOrEmpty(tableName))
                    {
                        schema = server.GetTableShema(dbInfo.Name, new ObjectName(tableName));
                    }
                    else
                    {
                        schema = server.GetTableShema(dbInfo.Name, tableInfo.TableName);
                    }
                    Boolean result = false;
                    foreach (ColumnItemInfo item in tableInfo.Columns)
                    {
                        result = false;
                        foreach (DataRow row in schema.Rows)
                        {
                            if (row["ColumnName"].ToString() == item.Name && row["DataTypeName"].ToString().Contains(item.Type))
                            {
                                result = true;
                                break;
                            }
                        }
                        // The first script column without a live match ends the check with false.
                        if (!result)
                        {
                            return false;
                        }
                    }
                    return result;
                }
                return false;
            }
            catch (Exception)
            {

                return false;
            }
        }
    }
}
