// Stand-in for Microsoft SQL Server: runs parsed statements against the in-memory catalog.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    internal sealed class Col
    {
        public string Name;
        public SqlType Type;
        public bool Nullable = true, Identity, ReadOnly;
        public string Table;

        public Col Copy(string name = null)
        {
            var c = (Col)MemberwiseClone();
            c.Name = name ?? Name;
            return c;
        }
    }

    internal sealed class Relation
    {
        public readonly List<Col> Cols = new List<Col>();
        public List<object[]> Rows = new List<object[]>();
    }

    internal interface IOutput
    {
        void Result(Relation r, bool withRows);
        void Done(long? count);
        void DatabaseChanged(string oldName, string newName);
    }

    internal sealed class Session
    {
        public Database Db;
        public string LoginDb;
        public string User;
        public bool FmtOnly;
        public Table IdentityInsert;
        public List<Tuple<Table, object[]>> Undo;   // open transaction, else null
        public long TranId;
        public Stmt Bulk;
        public int Spid;
    }

    internal sealed class Engine
    {
        const string ObjectCols = "name sysname, object_id int, principal_id int, schema_id int, parent_object_id int, type char(2), type_desc nvarchar(60), create_date datetime, modify_date datetime, is_ms_shipped bit";
        const string ColumnCols = "object_id int, name sysname, column_id int, system_type_id tinyint, user_type_id int, max_length smallint, precision tinyint, scale tinyint, collation_name sysname, is_nullable bit, is_identity bit, is_computed bit, is_rowguidcol bit";

        static readonly Dictionary<string, string> Views = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["databases"] = "name sysname, database_id int, source_database_id int, create_date datetime, compatibility_level tinyint, collation_name sysname, state tinyint, state_desc nvarchar(60), is_distributor bit",
            ["schemas"] = "name sysname, schema_id int, principal_id int",
            ["objects"] = ObjectCols,
            ["all_objects"] = ObjectCols,
            ["tables"] = ObjectCols + ", is_filetable bit, is_memory_optimized bit",
            ["views"] = ObjectCols,
            ["procedures"] = ObjectCols,
            ["default_constraints"] = ObjectCols + ", parent_column_id int, definition nvarchar(max), is_system_named bit",
            ["check_constraints"] = ObjectCols + ", is_disabled bit, parent_column_id int, definition nvarchar(max), is_system_named bit",
            ["foreign_keys"] = ObjectCols + ", referenced_object_id int, is_disabled bit, delete_referential_action_desc nvarchar(60), update_referential_action_desc nvarchar(60)",
            ["foreign_key_columns"] = "constraint_object_id int, constraint_column_id int, parent_object_id int, parent_column_id int, referenced_object_id int, referenced_column_id int",
            ["columns"] = ColumnCols,
            ["computed_columns"] = ColumnCols + ", definition nvarchar(max), is_persisted bit",
            ["types"] = "name sysname, system_type_id tinyint, user_type_id int, schema_id int, principal_id int, max_length smallint, precision tinyint, scale tinyint, collation_name sysname, is_nullable bit, is_user_defined bit",
            ["systypes"] = "name sysname, xtype tinyint, status tinyint, xusertype smallint, length smallint, xprec tinyint, xscale tinyint, uid smallint, allownulls bit, prec smallint, scale tinyint, collation sysname",
            ["indexes"] = "object_id int, name sysname, index_id int, type tinyint, type_desc nvarchar(60), is_unique bit, is_primary_key bit, is_unique_constraint bit",
            ["index_columns"] = "object_id int, index_id int, index_column_id int, column_id int, key_ordinal tinyint, is_descending_key bit, is_included_column bit",
            ["column_type_usages"] = "object_id int, column_id int, user_type_id int",
            ["sysindexes"] = "id int, indid smallint, name sysname, rows int, rowcnt bigint",
        };

        readonly Server _server;
        readonly Session _s;

        public Engine(Server server, Session session)
        {
            _server = server;
            _s = session;
        }

        Database Db => _s.Db;

        public void Execute(string sql, IOutput o)
        {
            foreach (var stmt in new Parser(sql).ParseBatch())
            {
                Run(stmt, o);
            }
        }

        void Run(Stmt s, IOutput o)
        {
            switch (s.Kind)
            {
                case "SELECT":
                    o.Result(Query(s.Query, null), !_s.FmtOnly);
                    return;
                case "USE":
                    var db = _server.Find(s.Name[0]);
                    if (db == null)
                    {
                        throw new SqlError(911, 16, string.Format("Database '{0}' does not exist. Make sure that the name is entered correctly.", s.Name[0]));
                    }
                    var old = Db.Name;
                    _s.Db = db;
                    o.DatabaseChanged(old, db.Name);
                    break;
                case "SET":
                    if (s.Option == "FMTONLY")
                    {
                        _s.FmtOnly = s.On;
                    }
                    else if (s.Option == "IDENTITY_INSERT")
                    {
                        var t = TableByName(s.Name);
                        if (t.Identity == null)
                        {
                            throw new SqlError(8106, 16, string.Format("Table '{0}' does not have the identity property. Cannot perform SET operation.", FullName(t)));
                        }
                        _s.IdentityInsert = s.On ? t : null;
                    }
                    break;
                case "INSERT":
                    if (!_s.FmtOnly)
                    {
                        o.Done(Insert(s));
                        return;
                    }
                    break;
                case "BULK":
                    TableByName(s.Name);
                    _s.Bulk = s;
                    break;
                case "EXEC":
                    o.Result(Exec(s), !_s.FmtOnly);
                    return;
                case "CREATE DATABASE":
                    if (_server.Find(s.Name[0]) != null)
                    {
                        throw new SqlError(1801, 16, string.Format("Database '{0}' already exists. Choose a different database name.", s.Name[0]));
                    }
                    _server.AddDatabase(s.Name[0]);
                    break;
                case "CREATE SCHEMA":
                    if (Db.SchemaId(s.Name[0]) != null)
                    {
                        throw Exists(s.Name[0]);
                    }
                    Db.Schemas.Add(Math.Max(5, Db.Schemas.Keys.Where(k => k < 16384).Max() + 1), s.Name[0]);
                    break;
                case "CREATE TYPE":
                    CreateType(s);
                    break;
                case "CREATE TABLE":
                    CreateTable(s);
                    break;
                case "CREATE INDEX":
                    CreateIndex(s);
                    break;
                case "ALTER TABLE":
                    AlterTable(s);
                    break;
                default:
                    CreateModule(s);
                    break;
            }
            o.Done(null);
        }

        static SqlError Exists(string name, bool constraint = false)
        {
            var e = new SqlError(2714, 16, string.Format("There is already an object named '{0}' in the database.", name));
            return constraint ? Chain(e) : e;
        }

        static SqlError Chain(SqlError e)
        {
            e.Next = new SqlError(1750, 16, "Could not create constraint or index. See previous errors.");
            return e;
        }

        string FullName(SqlObject o)
        {
            return Db.SchemaName(o.SchemaId) + "." + o.Name;
        }

        // ---------- names ----------

        Database DbOf(string[] name)
        {
            if (name.Length < 3 || name[name.Length - 3] == "")
            {
                return Db;
            }
            var db = _server.Find(name[name.Length - 3]);
            if (db == null)
            {
                throw new SqlError(911, 16, string.Format("Database '{0}' does not exist. Make sure that the name is entered correctly.", name[name.Length - 3]));
            }
            return db;
        }

        internal static string SchemaOf(string[] name)
        {
            return name.Length > 1 && name[name.Length - 2] != "" ? name[name.Length - 2] : "dbo";
        }

        SqlObject ObjectByName(string[] name)
        {
            return DbOf(name).Find(SchemaOf(name), name[name.Length - 1]);
        }

        Table TableByName(string[] name, int number = 208)
        {
            var t = ObjectByName(name) as Table;
            if (t == null)
            {
                throw number == 208 ? new SqlError(208, 16, string.Format("Invalid object name '{0}'.", string.Join(".", name)))
                    : new SqlError(number, 16, string.Format("Cannot find the object \"{0}\" because it does not exist or you do not have permissions.", string.Join(".", name)));
            }
            return t;
        }

        int SchemaForCreate(string[] name)
        {
            var sid = DbOf(name).SchemaId(SchemaOf(name));
            if (sid == null)
            {
                throw new SqlError(2760, 16, string.Format("The specified schema name \"{0}\" either does not exist or you do not have permission to use it.", SchemaOf(name)));
            }
            if (DbOf(name).Find(SchemaOf(name), name[name.Length - 1]) != null)
            {
                throw Exists(name[name.Length - 1]);
            }
            return sid.Value;
        }

        SqlType ResolveType(TypeSpec t)
        {
            var type = t.Schema == null || t.Schema.Equals("sys", StringComparison.OrdinalIgnoreCase) ? SqlType.Create(t.Name, t.A, t.B) : null;
            type = type ?? Db.FindType(t.Schema, t.Name);
            if (type == null)
            {
                throw new SqlError(2715, 16, string.Format("Column, parameter, or variable #1: Cannot find data type {0}.", t.Name));
            }
            return type;
        }

        // ---------- DDL ----------

        void CreateType(Stmt s)
        {
            int sid = Db.SchemaId(SchemaOf(s.Name)) ?? throw new SqlError(2760, 16, string.Format("The specified schema name \"{0}\" either does not exist or you do not have permission to use it.", SchemaOf(s.Name)));
            if (Db.FindType(SchemaOf(s.Name), s.Name.Last()) != null)
            {
                throw new SqlError(219, 16, string.Format("The type '{0}' already exists, or you do not have permission to create it.", s.Name.Last()));
            }
            Db.UserTypes.Add(ResolveType(s.Type).Alias(s.Name.Last(), 257 + Db.UserTypes.Count, sid, s.Nullable));
        }

        void CreateTable(Stmt s)
        {
            var t = new Table { Name = s.Name.Last(), SchemaId = SchemaForCreate(s.Name), Type = "U", Id = _server.NextObjectId() };
            var pk = s.Constraints.Concat(s.ColumnDefs.SelectMany(c => c.Constraints)).FirstOrDefault(k => k.Kind == "PK");
            foreach (var d in s.ColumnDefs)
            {
                var c = new Column { Id = t.Columns.Count + 1, Name = d.Name, Identity = d.Identity, Seed = d.Seed, Increment = d.Increment, Collation = d.Collation, RowGuid = d.RowGuid };
                if (d.Computed != null)
                {
                    c.Computed = d.Computed;
                    c.ComputedExpr = Parser.ParseExpression(d.Computed);
                }
                else
                {
                    c.Type = ResolveType(d.Type);
                }
                bool inPk = pk != null && (pk.Columns.Count == 0 ? d.Constraints.Contains(pk) : pk.Columns.Any(n => n.Equals(d.Name, StringComparison.OrdinalIgnoreCase)));
                c.ExplicitNull = d.Nullable == true;
                c.Nullable = d.Nullable ?? (!d.Identity && !inPk && (c.Type == null || c.Type.Nullable));
                t.Columns.Add(c);
            }
            Db.Objects.Add(t);
            try
            {
                foreach (var d in s.ColumnDefs)
                {
                    foreach (var k in d.Constraints)
                    {
                        AddConstraint(t, k, d.Name, true);
                    }
                }
                foreach (var k in s.Constraints)
                {
                    AddConstraint(t, k, null, true);
                }
            }
            catch (SqlError)
            {
                Db.Objects.RemoveAll(o => o == t || o.ParentId == t.Id);
                throw;
            }
        }

        Column ColumnOf(Table t, string name)
        {
            return t.Column(name) ?? throw new SqlError(1911, 16, string.Format("Column name '{0}' does not exist in the target table or view.", name));
        }

        void AddConstraint(Table t, ConstraintDef k, string column, bool creating)
        {
            var prefix = k.Kind == "D" ? "DF" : k.Kind == "C" ? "CK" : k.Kind;
            var c = new Constraint { Id = _server.NextObjectId(), SchemaId = t.SchemaId, ParentId = t.Id, Type = k.Kind, Definition = Normalize(k.Definition), OnDelete = k.OnDelete, OnUpdate = k.OnUpdate };
            c.Name = k.Name ?? string.Format("{0}__{1}__{2:X8}", prefix, t.Name.Length > 9 ? t.Name.Substring(0, 9) : t.Name, c.Id);
            if (Db.Find(Db.SchemaName(t.SchemaId), c.Name) != null)
            {
                throw Exists(c.Name, true);
            }
            var cols = (k.Columns.Count > 0 ? k.Columns : new List<string> { column }).Where(n => n != null).Select(n => ColumnOf(t, n)).ToList();
            c.Columns.AddRange(cols.Select(x => x.Id));
            switch (k.Kind)
            {
                case "PK":
                case "UQ":
                    if (k.Kind == "PK" && t.Indexes.Any(i => i.PrimaryKey))
                    {
                        throw Chain(new SqlError(1779, 16, string.Format("Table '{0}' already has a primary key defined on it.", t.Name)));
                    }
                    if (k.Kind == "PK" && cols.Any(x => creating ? x.ExplicitNull : x.Nullable))
                    {
                        throw Chain(new SqlError(8111, 16, string.Format("Cannot define PRIMARY KEY constraint on nullable column in table '{0}'.", t.Name)));
                    }
                    bool clustered = k.Clustered ?? (k.Kind == "PK" && !t.Indexes.Any(i => i.Id == 1));
                    AddIndex(t, c.Name, clustered ? "CLUSTERED" : "NONCLUSTERED", true, k.Kind == "PK", cols);
                    break;
                case "C":
                    c.Expr = Parser.ParseExpression(k.Definition);
                    c.ColumnId = column != null ? cols[0].Id : 0;
                    break;
                case "D":
                    if (cols.Count != 1)
                    {
                        throw new SqlError(102, 15, "Incorrect syntax near 'DEFAULT'.");
                    }
                    if (cols[0].Default != null)
                    {
                        throw Chain(new SqlError(1781, 16, "Column already has a DEFAULT bound to it."));
                    }
                    c.Expr = Parser.ParseExpression(k.Definition);
                    c.ColumnId = cols[0].Id;
                    cols[0].Default = c;
                    break;
                default:
                    var rt = ObjectByName(k.RefTable) as Table;
                    if (rt == null)
                    {
                        throw Chain(new SqlError(1767, 16, string.Format("Foreign key '{0}' references invalid table '{1}'.", c.Name, string.Join(".", k.RefTable))));
                    }
                    c.RefObjectId = rt.Id;
                    if (k.RefColumns.Count > 0)
                    {
                        c.RefColumns.AddRange(k.RefColumns.Select(n => ColumnOf(rt, n).Id));
                    }
                    else
                    {
                        c.RefColumns.AddRange(rt.Indexes.FirstOrDefault(i => i.PrimaryKey)?.Columns ?? new List<int>());
                    }
                    if (c.RefColumns.Count != c.Columns.Count)
                    {
                        throw Chain(new SqlError(1770, 16, string.Format("Foreign key '{0}' references invalid column in referenced table '{1}'.", c.Name, rt.Name)));
                    }
                    break;
            }
            Db.Objects.Add(c);
        }

        // SQL Server keeps a definition as "((0))" or "([a]>(0))" however many parentheses it came with
        static string Normalize(string definition)
        {
            if (definition == null)
            {
                return null;
            }
            var d = definition.Trim();
            while (d.StartsWith("(") && d.EndsWith(")") && Parser.Balanced(d.Substring(1, d.Length - 2)))
            {
                d = d.Substring(1, d.Length - 2).Trim();
            }
            decimal n;
            return decimal.TryParse(d, NumberStyles.Float, CultureInfo.InvariantCulture, out n) ? "((" + d + "))" : "(" + d + ")";
        }

        void AddIndex(Table t, string name, string typeDesc, bool unique, bool pk, List<Column> cols, bool constraint = true)
        {
            if (t.Indexes.Any(i => string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase)))
            {
                throw new SqlError(1913, 16, string.Format("The operation failed because an index or statistics with name '{0}' already exists on table '{1}'.", name, FullName(t)));
            }
            if (typeDesc == "CLUSTERED" && t.Indexes.Any(i => i.Id == 1))
            {
                throw new SqlError(1902, 16, string.Format("Cannot create more than one clustered index on table '{0}'. Drop the existing clustered index '{1}' before creating another.", FullName(t), t.Indexes.First(i => i.Id == 1).Name));
            }
            var ix = new Index { Name = name, TypeDesc = typeDesc, Unique = unique, PrimaryKey = pk, UniqueConstraint = unique && !pk && constraint };
            ix.Id = typeDesc == "CLUSTERED" ? 1 : Math.Max(1, t.Indexes.Select(i => i.Id).DefaultIfEmpty(1).Max()) + 1;
            ix.Columns.AddRange(cols.Select(c => c.Id));
            t.Indexes.Add(ix);
        }

        void CreateIndex(Stmt s)
        {
            var t = TableByName(s.Table, 1088);
            AddIndex(t, s.Name[0], s.IndexType, s.Unique, false, s.Columns.Select(n => ColumnOf(t, n)).ToList(), false);
        }

        void AlterTable(Stmt s)
        {
            var t = TableByName(s.Name, 4902);
            if (s.Option != null)
            {
                foreach (var c in Db.Objects.OfType<Constraint>().Where(c => c.ParentId == t.Id && (c.Type == "C" || c.Type == "F")))
                {
                    if (s.Columns[0].Equals("ALL", StringComparison.OrdinalIgnoreCase) || c.Name.Equals(s.Columns[0], StringComparison.OrdinalIgnoreCase))
                    {
                        c.Disabled = s.Option == "NOCHECK";
                    }
                }
                return;
            }
            foreach (var k in s.Constraints)
            {
                AddConstraint(t, k, null, false);
            }
        }

        void CreateModule(Stmt s)
        {
            int sid = SchemaForCreate(s.Name);
            SqlObject o = s.ModuleType == "V" ? new View { Query = s.Query } : new SqlObject();
            o.Id = _server.NextObjectId();
            o.Name = s.Name.Last();
            o.SchemaId = sid;
            o.Type = s.ModuleType;
            o.Definition = s.Text;
            if (s.Table != null)
            {
                var t = TableByName(s.Table, 8197);
                o.ParentId = t.Id;
                o.SchemaId = t.SchemaId;
            }
            Db.Objects.Add(o);
        }

        // ---------- DML ----------

        long Insert(Stmt s)
        {
            var t = TableByName(s.Name);
            var cols = s.Columns.Count > 0 ? s.Columns.Select(n => t.Column(n) ?? throw new SqlError(207, 16, string.Format("Invalid column name '{0}'.", n))).ToList()
                : t.Columns.Where(c => c.Computed == null && (!c.Identity || _s.IdentityInsert == t)).ToList();
            var rows = s.Values.Select(v => v.Select(e => Eval(e, null)).ToArray()).ToList();
            var inserted = new List<object[]>();
            try
            {
                foreach (var r in rows)
                {
                    if (r.Length != cols.Count)
                    {
                        throw r.Length > cols.Count ? new SqlError(110, 15, "There are fewer columns in the INSERT statement than values specified in the VALUES clause. The number of values in the VALUES clause must match the number of columns specified in the INSERT statement.")
                            : new SqlError(109, 15, "There are more columns in the INSERT statement than values specified in the VALUES clause. The number of values in the VALUES clause must match the number of columns specified in the INSERT statement.");
                    }
                    InsertRow(t, cols, r, _s.IdentityInsert == t, true, inserted);
                }
            }
            catch (SqlError)
            {
                Unwind(t, inserted);
                throw;
            }
            return inserted.Count;
        }

        void Unwind(Table t, List<object[]> inserted)
        {
            t.Rows.RemoveAll(r => inserted.Contains(r));
            _s.Undo?.RemoveAll(u => inserted.Contains(u.Item2));
        }

        public long BulkInsert(List<string> names, List<object[]> rows)
        {
            var bulk = _s.Bulk;
            _s.Bulk = null;
            if (bulk == null)
            {
                throw new SqlError(4801, 16, "Insert bulk has not been initialized correctly.");
            }
            var t = TableByName(bulk.Name);
            var cols = names.Select(n => ColumnOf(t, n)).ToList();
            var inserted = new List<object[]>();
            try
            {
                foreach (var r in rows)
                {
                    InsertRow(t, cols, r, true, bulk.Options.Contains("KEEP_NULLS"), inserted);
                }
            }
            catch (SqlError)
            {
                Unwind(t, inserted);
                throw;
            }
            return inserted.Count;
        }

        void InsertRow(Table t, List<Column> cols, object[] values, bool keepIdentity, bool keepNulls, List<object[]> inserted)
        {
            var row = new object[t.Columns.Count];
            var given = new bool[row.Length];
            for (int i = 0; i < cols.Count; i++)
            {
                var c = cols[i];
                if (c.Computed != null)
                {
                    throw new SqlError(271, 16, string.Format("The column \"{0}\" cannot be modified because it is either a computed column or is the result of a UNION operator.", c.Name));
                }
                if (c.Identity && !keepIdentity)
                {
                    throw new SqlError(544, 16, string.Format("Cannot insert explicit value for identity column in table '{0}' when IDENTITY_INSERT is set to OFF.", t.Name));
                }
                row[c.Id - 1] = c.Type.Coerce(values[i]);
                given[c.Id - 1] = row[c.Id - 1] != null || keepNulls || c.Default == null;
            }
            foreach (var c in t.Columns)
            {
                if (c.Identity)
                {
                    if (!given[c.Id - 1])
                    {
                        t.IdentityCurrent = t.IdentityCurrent == null ? c.Seed : t.IdentityCurrent + c.Increment;
                        row[c.Id - 1] = c.Type.Coerce(t.IdentityCurrent);
                    }
                    else if (row[c.Id - 1] != null)
                    {
                        var v = Convert.ToDecimal(row[c.Id - 1]);
                        t.IdentityCurrent = t.IdentityCurrent == null || (c.Increment > 0 ? v > t.IdentityCurrent : v < t.IdentityCurrent) ? v : t.IdentityCurrent;
                    }
                }
                else if (!given[c.Id - 1] && c.Default != null)
                {
                    row[c.Id - 1] = c.Type.Coerce(Eval(c.Default.Expr, null));
                }
                if (row[c.Id - 1] == null && !c.Nullable && c.Computed == null)
                {
                    throw new SqlError(515, 16, string.Format("Cannot insert the value NULL into column '{0}', table '{1}.{2}'; column does not allow nulls. INSERT fails.", c.Name, Db.Name, FullName(t)));
                }
            }
            foreach (var ix in t.Indexes.Where(i => i.Unique))
            {
                var key = Key(row, ix.Columns);
                if (t.Rows.Any(r => Key(r, ix.Columns) == key))
                {
                    var shown = string.Join(", ", ix.Columns.Select(id => Convert.ToString(row[id - 1], CultureInfo.InvariantCulture) ?? "<NULL>"));
                    throw ix.PrimaryKey || ix.UniqueConstraint
                        ? new SqlError(2627, 14, string.Format("Violation of {0} constraint '{1}'. Cannot insert duplicate key in object '{2}'. The duplicate key value is ({3}).", ix.PrimaryKey ? "PRIMARY KEY" : "UNIQUE KEY", ix.Name, FullName(t), shown))
                        : new SqlError(2601, 14, string.Format("Cannot insert duplicate key row in object '{0}' with unique index '{1}'. The duplicate key value is ({2}).", FullName(t), ix.Name, shown));
                }
            }
            t.Rows.Add(row);
            inserted.Add(row);
            _s.Undo?.Add(Tuple.Create(t, row));
        }

        static string Key(object[] row, List<int> columns)
        {
            return string.Join("\u0001", columns.Select(id => KeyPart(row[id - 1])));
        }

        static string KeyPart(object v)
        {
            return v == null ? "\u0002" : v is byte[] ? BitConverter.ToString((byte[])v) : v is string ? ((string)v).TrimEnd().ToUpperInvariant() : Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        public void Rollback()
        {
            if (_s.Undo != null)
            {
                foreach (var u in _s.Undo)
                {
                    u.Item1.Rows.Remove(u.Item2);
                }
            }
            _s.Undo = null;
        }

        Relation Exec(Stmt s)
        {
            var name = s.Name.Last();
            if (!name.StartsWith("sp_tablecollations", StringComparison.OrdinalIgnoreCase) || s.Args.Count != 1)
            {
                throw new SqlError(2812, 16, string.Format("Could not find stored procedure '{0}'.", name));
            }
            var r = Describe("colid int, name sysname, tds_collation_100 binary(5), collation_100 sysname");
            var t = Db.FindByText(Convert.ToString(Eval(s.Args[0], null))) as Table;
            foreach (var c in t?.Columns ?? new List<Column>())
            {
                bool chars = c.Type != null && (c.Type.IsChar || (c.Type.IsNChar && c.Type.Name != "xml"));
                r.Rows.Add(new object[] { c.Id, c.Name, chars ? SqlType.Collation : null, chars ? c.Collation ?? SqlType.CollationName : null });
            }
            return r;
        }

        // ---------- catalog ----------

        static Relation Describe(string columns)
        {
            var r = new Relation();
            foreach (var part in columns.Split(','))
            {
                var bits = part.Trim().Split(' ');
                var m = Regex.Match(bits[1], @"^(\w+)(?:\((\w+)\))?$");
                int? len = m.Groups[2].Success ? (m.Groups[2].Value == "max" ? -1 : int.Parse(m.Groups[2].Value)) : (int?)null;
                r.Cols.Add(new Col { Name = bits[0], Type = SqlType.Create(m.Groups[1].Value, len) });
            }
            return r;
        }

        object[] ObjectRow(SqlObject o, params object[] more)
        {
            return new object[] { o.Name, o.Id, null, o.SchemaId, o.ParentId, o.Type, o.TypeDesc, o.Created, o.Created, false }.Concat(more).ToArray();
        }

        object[] ColumnRow(Table t, Column c, params object[] more)
        {
            var type = c.Type ?? SqlType.Create("int");
            bool chars = type.IsChar || (type.IsNChar && type.Name != "xml");
            return new object[] { t.Id, c.Name, c.Id, type.SystemTypeId, type.UserTypeId, type.MaxLength, type.Precision, type.Scale, chars ? c.Collation ?? SqlType.CollationName : null, c.Nullable, c.Identity, c.Computed != null, c.RowGuid }.Concat(more).ToArray();
        }

        Relation CatalogView(Database db, string name)
        {
            var r = Describe(Views[name]);
            var tables = db.Tables.ToList();
            var constraints = db.Objects.OfType<Constraint>().ToList();
            IEnumerable<object[]> rows;
            switch (name.ToLowerInvariant())
            {
                case "databases":
                    rows = _server.Databases.Select(d => new object[] { d.Name, d.Id, null, DateTime.Today, 130, SqlType.CollationName, 0, "ONLINE", false });
                    break;
                case "schemas":
                    rows = db.Schemas.Select(s => new object[] { s.Value, s.Key, 1 });
                    break;
                case "objects":
                case "all_objects":
                    rows = db.Objects.Select(o => ObjectRow(o));
                    break;
                case "tables":
                    rows = tables.Select(o => ObjectRow(o, false, false));
                    break;
                case "views":
                case "procedures":
                    rows = db.Objects.Where(o => o.Type == (name.ToLowerInvariant() == "views" ? "V" : "P")).Select(o => ObjectRow(o));
                    break;
                case "default_constraints":
                    rows = constraints.Where(k => k.Type == "D").Select(k => ObjectRow(k, k.ColumnId, k.Definition, false));
                    break;
                case "check_constraints":
                    rows = constraints.Where(k => k.Type == "C").Select(k => ObjectRow(k, k.Disabled, k.ColumnId, k.Definition, false));
                    break;
                case "foreign_keys":
                    rows = constraints.Where(k => k.Type == "F").Select(k => ObjectRow(k, k.RefObjectId, k.Disabled, k.OnDelete, k.OnUpdate));
                    break;
                case "foreign_key_columns":
                    rows = constraints.Where(k => k.Type == "F").SelectMany(k => k.Columns.Select((c, i) => new object[] { k.Id, i + 1, k.ParentId, c, k.RefObjectId, k.RefColumns[i] }));
                    break;
                case "columns":
                    rows = tables.SelectMany(t => t.Columns.Select(c => ColumnRow(t, c)));
                    break;
                case "computed_columns":
                    rows = tables.SelectMany(t => t.Columns.Where(c => c.Computed != null).Select(c => ColumnRow(t, c, c.Computed, false)));
                    break;
                case "types":
                    rows = SqlType.AllBuiltins().Concat(db.UserTypes).Select(y => new object[] { y.DisplayName, y.SystemTypeId, y.UserTypeId, y.SchemaId, null, y.MaxLength, y.Precision, y.Scale,
                        y.IsChar || y.IsNChar ? SqlType.CollationName : null, y.Nullable, y.UserTypeId > 256 });
                    break;
                case "systypes":
                    rows = SqlType.AllBuiltins().Concat(db.UserTypes).Select(y => new object[] { y.DisplayName, y.SystemTypeId, 0, y.UserTypeId, y.MaxLength, y.Precision, y.Scale, y.SchemaId, y.Nullable,
                        y.CatalogPrecision, y.Scale, y.IsChar || y.IsNChar ? SqlType.CollationName : null });
                    break;
                case "indexes":
                    rows = tables.SelectMany(t => (t.Indexes.Any(i => i.Id == 1) ? new object[0][] : new[] { new object[] { t.Id, null, 0, 0, "HEAP", false, false, false } })
                        .Concat(t.Indexes.Select(i => new object[] { t.Id, i.Name, i.Id, i.TypeDesc == "CLUSTERED" ? 1 : i.TypeDesc == "XML" ? 3 : 2, i.TypeDesc, i.Unique, i.PrimaryKey, i.UniqueConstraint })));
                    break;
                case "index_columns":
                    rows = tables.SelectMany(t => t.Indexes.SelectMany(i => i.Columns.Select((c, n) => new object[] { t.Id, i.Id, n + 1, c, n + 1, false, false })));
                    break;
                case "column_type_usages":
                    rows = tables.SelectMany(t => t.Columns.Where(c => c.Type != null && c.Type.UserTypeId > 256).Select(c => new object[] { t.Id, c.Id, c.Type.UserTypeId }));
                    break;
                default:
                    rows = tables.SelectMany(t => t.Indexes.Where(i => i.Id > 1).Select(i => new object[] { t.Id, i.Id, i.Name, t.Rows.Count, (long)t.Rows.Count })
                        .Concat(new[] { new object[] { t.Id, t.Indexes.Any(i => i.Id == 1) ? 1 : 0, t.Indexes.FirstOrDefault(i => i.Id == 1)?.Name ?? t.Name, t.Rows.Count, (long)t.Rows.Count } }));
                    break;
            }
            r.Rows = rows.Select(row => row.Select((v, i) => r.Cols[i].Type.Coerce(v)).ToArray()).ToList();
            return r;
        }

        Relation TableRelation(Table t)
        {
            var r = new Relation();
            foreach (var c in t.Columns)
            {
                r.Cols.Add(new Col { Name = c.Name, Type = c.Type, Nullable = c.Nullable, Identity = c.Identity, ReadOnly = c.Identity || c.Computed != null, Table = FullName(t) });
            }
            var computed = t.Columns.Where(c => c.Computed != null).ToList();
            var clustered = t.Indexes.FirstOrDefault(i => i.Id == 1);
            var stored = clustered == null ? t.Rows : t.Rows.OrderBy(row => row, Comparer<object[]>.Create((x, y) =>
                clustered.Columns.Select(id => Compare(x[id - 1], y[id - 1]) ?? (x[id - 1] == null ? (y[id - 1] == null ? 0 : -1) : 1)).FirstOrDefault(n => n != 0))).ToList();
            if (computed.Count > 0)
            {
                foreach (var c in computed)
                {
                    r.Cols[c.Id - 1].Type = Describe(c.ComputedExpr, new Frame { Items = { new Binding { Alias = t.Name, Rel = r } } }).Type;
                }
                r.Rows = stored.Select(row =>
                {
                    var copy = (object[])row.Clone();
                    var f = new Frame { Items = { new Binding { Alias = t.Name, Rel = r, Row = copy } } };
                    foreach (var c in computed)
                    {
                        copy[c.Id - 1] = Eval(c.ComputedExpr, f);
                    }
                    return copy;
                }).ToList();
                return r;
            }
            r.Rows = stored.ToList();
            return r;
        }

        Relation Open(Source src, Frame outer)
        {
            if (src.Sub != null)
            {
                return Query(src.Sub, outer);
            }
            var name = src.Name;
            var db = DbOf(name);
            var last = name.Last();
            var schema = name.Length > 1 ? name[name.Length - 2] : "";
            if (Views.ContainsKey(last) && (schema.Equals("sys", StringComparison.OrdinalIgnoreCase) || ((schema == "" || schema.Equals("dbo", StringComparison.OrdinalIgnoreCase)) && last.StartsWith("sys", StringComparison.OrdinalIgnoreCase))))
            {
                return CatalogView(db, last);
            }
            var o = db.Find(SchemaOf(name), last);
            if (o is Table)
            {
                return TableRelation((Table)o);
            }
            var view = o as View;
            if (view == null)
            {
                throw new SqlError(208, 16, string.Format("Invalid object name '{0}'.", string.Join(".", name)));
            }
            if (view.Query == null)
            {
                throw new SqlError(4413, 16, string.Format("Could not use view '{0}': the stand-in server does not evaluate its query.", view.Name));
            }
            var saved = _s.Db;
            _s.Db = db;
            try
            {
                return Query(view.Query, null);
            }
            finally
            {
                _s.Db = saved;
            }
        }

        // ---------- SELECT ----------

        sealed class Binding
        {
            public string Alias;
            public Relation Rel;
            public object[] Row;
        }

        sealed class Frame
        {
            public List<Binding> Items = new List<Binding>();
            public Frame Outer;
            public long RowNumber;
            public List<object[][]> Group;
        }

        sealed class Slot : Expr
        {
            public int Binding, Index;
        }

        Frame MakeFrame(List<Source> from, List<Relation> rels, object[][] combo, Frame outer, int count)
        {
            var f = new Frame { Outer = outer };
            for (int i = 0; i < count; i++)
            {
                f.Items.Add(new Binding { Alias = from[i].Alias ?? from[i].Name?.Last(), Rel = rels[i], Row = combo?[i] });
            }
            return f;
        }

        Relation Query(Select q, Frame outer)
        {
            var rels = q.From.Select(s => Open(s, outer)).ToList();
            var combos = new List<object[][]> { new object[0][] };
            for (int i = 0; i < rels.Count; i++)
            {
                var next = new List<object[][]>();
                foreach (var combo in combos)
                {
                    bool matched = false;
                    foreach (var row in rels[i].Rows)
                    {
                        var c = combo.Concat(new[] { row }).ToArray();
                        if (q.From[i].On == null || Truth(Eval(q.From[i].On, MakeFrame(q.From, rels, c, outer, i + 1))))
                        {
                            next.Add(c);
                            matched = true;
                        }
                    }
                    if (!matched && q.From[i].Join == "LEFT")
                    {
                        next.Add(combo.Concat(new object[][] { null }).ToArray());
                    }
                }
                combos = next;
            }
            if (q.Where != null)
            {
                combos = combos.Where(c => Truth(Eval(q.Where, MakeFrame(q.From, rels, c, outer, rels.Count)))).ToList();
            }
            var proto = MakeFrame(q.From, rels, null, outer, rels.Count);
            var result = new Relation();
            var exprs = new List<Expr>();
            foreach (var item in q.Items)
            {
                if (item.Star)
                {
                    for (int b = 0; b < proto.Items.Count; b++)
                    {
                        if (item.StarQual == null || string.Equals(item.StarQual, proto.Items[b].Alias, StringComparison.OrdinalIgnoreCase))
                        {
                            for (int k = 0; k < rels[b].Cols.Count; k++)
                            {
                                var copy = rels[b].Cols[k].Copy();
                                copy.Nullable |= q.From[b].Join == "LEFT";
                                result.Cols.Add(copy);
                                exprs.Add(new Slot { Binding = b, Index = k });
                            }
                        }
                    }
                    continue;
                }
                var col = Describe(item.E, proto).Copy(item.Alias ?? (item.E as ColRef)?.Name ?? "");
                col.Nullable |= !(item.E is Lit) && !(item.E is ColRef && !LeftJoined((ColRef)item.E, q, proto)) && !IsAggregate(item.E);
                result.Cols.Add(col);
                exprs.Add(item.E);
            }
            if (exprs.Any(IsAggregate))
            {
                var f = MakeFrame(q.From, rels, combos.FirstOrDefault(), outer, rels.Count);
                f.Group = combos;
                result.Rows.Add(exprs.Select(e => Eval(e, f)).ToArray());
            }
            else
            {
                long n = 0;
                foreach (var combo in combos)
                {
                    var f = MakeFrame(q.From, rels, combo, outer, rels.Count);
                    f.RowNumber = ++n;
                    result.Rows.Add(exprs.Select(e => Eval(e, f)).ToArray());
                }
            }
            if (q.Top != null)
            {
                result.Rows = result.Rows.Take(Convert.ToInt32(Eval(q.Top, outer))).ToList();
            }
            if (q.Union != null)
            {
                var other = Query(q.Union, outer);
                if (other.Cols.Count != result.Cols.Count)
                {
                    throw new SqlError(205, 16, "All queries combined using a UNION, INTERSECT or EXCEPT operator must have an equal number of expressions in their target lists.");
                }
                result.Rows.AddRange(other.Rows);
                if (!q.UnionAll)
                {
                    result.Rows = result.Rows.GroupBy(r => string.Join("\u0001", r.Select(KeyPart))).Select(g => g.First()).ToList();
                }
            }
            return result;
        }

        static bool LeftJoined(ColRef r, Select q, Frame proto)
        {
            for (int i = 0; i < proto.Items.Count; i++)
            {
                if ((r.Qual == null ? proto.Items[i].Rel.Cols.Exists(c => string.Equals(c.Name, r.Name, StringComparison.OrdinalIgnoreCase)) : string.Equals(r.Qual, proto.Items[i].Alias, StringComparison.OrdinalIgnoreCase)))
                {
                    return q.From[i].Join == "LEFT";
                }
            }
            return false;
        }

        static bool IsAggregate(Expr e)
        {
            var c = e as Call;
            return c != null && c.Name == "COUNT";
        }

        static bool Truth(object v)
        {
            return v is bool && (bool)v;
        }

        Col Lookup(ColRef r, Frame f, out object value)
        {
            for (var frame = f; frame != null; frame = frame.Outer)
            {
                foreach (var b in frame.Items)
                {
                    if (r.Qual != null && !string.Equals(r.Qual, b.Alias, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    int i = b.Rel.Cols.FindIndex(c => string.Equals(c.Name, r.Name, StringComparison.OrdinalIgnoreCase));
                    if (i >= 0)
                    {
                        value = b.Row?[i];
                        return b.Rel.Cols[i];
                    }
                }
            }
            throw r.Qual == null ? new SqlError(207, 16, string.Format("Invalid column name '{0}'.", r.Name))
                : new SqlError(4104, 16, string.Format("The multi-part identifier \"{0}.{1}\" could not be bound.", r.Qual, r.Name));
        }

        Col Describe(Expr e, Frame f)
        {
            object unused;
            if (e is ColRef)
            {
                return Lookup((ColRef)e, f, out unused);
            }
            if (e is Slot)
            {
                return f.Items[((Slot)e).Binding].Rel.Cols[((Slot)e).Index];
            }
            if (e is SubQuery)
            {
                return Query(((SubQuery)e).Query, f).Cols[0];
            }
            if (e is Unary && ((Unary)e).Op == "-")
            {
                return Describe(((Unary)e).E, f);
            }
            if (e is Lit)
            {
                var lit = (Lit)e;
                var t = SqlType.Of(lit.Value);
                return new Col { Type = lit.Ansi ? SqlType.Create("varchar", Math.Max(1, ((string)lit.Value).Length)) : t, Nullable = lit.Value == null };
            }
            if (e is Bin && "+-*/%".Contains(((Bin)e).Op))
            {
                var l = Describe(((Bin)e).L, f);
                var r = Describe(((Bin)e).R, f);
                return l.Type.IsChar || l.Type.IsNChar || r.Type.IsChar || r.Type.IsNChar ? new Col { Type = SqlType.Create("nvarchar", 4000) } : r.Type.Name == "decimal" || r.Type.Name == "numeric" || r.Type.Name == "float" ? r.Copy("") : l.Copy("");
            }
            if (e is Variable)
            {
                return new Col { Type = SqlType.Create("int") };
            }
            var call = e as Call;
            if (call == null)
            {
                return new Col { Type = SqlType.Create("bit") };
            }
            switch (call.Name)
            {
                case "CAST":
                case "CONVERT":
                    return new Col { Type = ResolveType(call.Type) };
                case "ISNULL":
                case "LOWER":
                    return Describe(call.Args[0], f).Copy("");
                case "ROW_NUMBER":
                    return new Col { Type = SqlType.Create("bigint") };
                case "OBJECT_NAME":
                case "SCHEMA_NAME":
                case "OBJECT_SCHEMA_NAME":
                case "COL_NAME":
                    return new Col { Type = SqlType.Create("sysname") };
                case "OBJECT_DEFINITION":
                    return new Col { Type = SqlType.Create("nvarchar", -1) };
                case "IDENT_SEED":
                case "IDENT_INCR":
                    return new Col { Type = SqlType.Create("numeric", 38, 0) };
                case "GETDATE":
                    return new Col { Type = SqlType.Create("datetime") };
                case "NEWID":
                    return new Col { Type = SqlType.Create("uniqueidentifier") };
                default:
                    return new Col { Type = SqlType.Create("int") };
            }
        }

        object Eval(Expr e, Frame f)
        {
            if (e is Lit)
            {
                return ((Lit)e).Value;
            }
            if (e is ColRef)
            {
                object v;
                Lookup((ColRef)e, f, out v);
                return v;
            }
            if (e is Slot)
            {
                return f.Items[((Slot)e).Binding].Row?[((Slot)e).Index];
            }
            if (e is Variable)
            {
                switch (((Variable)e).Name)
                {
                    case "@@TRANCOUNT":
                        return _s.Undo == null ? 0 : 1;
                    default:
                        throw new SqlError(137, 15, string.Format("Must declare the scalar variable \"{0}\".", ((Variable)e).Name));
                }
            }
            if (e is SubQuery)
            {
                var r = Query(((SubQuery)e).Query, f);
                if (r.Rows.Count > 1)
                {
                    throw new SqlError(512, 16, "Subquery returned more than 1 value. This is not permitted when the subquery follows =, !=, <, <= , >, >= or when the subquery is used as an expression.");
                }
                return r.Rows.Count == 0 ? null : r.Rows[0][0];
            }
            if (e is Unary)
            {
                var u = (Unary)e;
                var v = Eval(u.E, f);
                if (u.Op == "NOT")
                {
                    return v == null ? null : (object)!(bool)v;
                }
                return v == null ? null : v is int ? -(int)v : v is long ? -(long)v : v is double ? -(double)v : (object)(-Convert.ToDecimal(v));
            }
            if (e is Bin)
            {
                return Binary((Bin)e, f);
            }
            if (e is Test)
            {
                return TestExpr((Test)e, f);
            }
            return Function((Call)e, f);
        }

        object Binary(Bin b, Frame f)
        {
            if (b.Op == "AND" || b.Op == "OR")
            {
                var l = Eval(b.L, f) as bool?;
                if (l == (b.Op == "OR"))
                {
                    return l;
                }
                var r = Eval(b.R, f) as bool?;
                return b.Op == "AND" ? (l == false || r == false ? false : l == null || r == null ? (bool?)null : true) : (r == true ? true : l == null || r == null ? (bool?)null : false);
            }
            var a = Eval(b.L, f);
            var c = Eval(b.R, f);
            if (b.Op.Length == 1 && "+-*/%".Contains(b.Op))
            {
                if (a == null || c == null)
                {
                    return null;
                }
                if (b.Op == "+" && (a is string || c is string))
                {
                    return Convert.ToString(a, CultureInfo.InvariantCulture) + Convert.ToString(c, CultureInfo.InvariantCulture);
                }
                if (b.Op == "+" && a is DateTime)
                {
                    return ((DateTime)a).AddDays(Convert.ToDouble(c));
                }
                if (a is double || c is double || a is float || c is float)
                {
                    double x = Convert.ToDouble(a), y = Convert.ToDouble(c);
                    return b.Op == "+" ? x + y : b.Op == "-" ? x - y : b.Op == "*" ? x * y : b.Op == "/" ? x / y : x % y;
                }
                bool integral = !(a is decimal) && !(c is decimal);
                decimal p = Convert.ToDecimal(a), q = Convert.ToDecimal(c);
                if ((b.Op == "/" || b.Op == "%") && q == 0)
                {
                    throw new SqlError(8134, 16, "Divide by zero error encountered.");
                }
                decimal res = b.Op == "+" ? p + q : b.Op == "-" ? p - q : b.Op == "*" ? p * q : b.Op == "/" ? (integral ? Math.Truncate(p / q) : p / q) : p % q;
                if (!integral)
                {
                    return res;
                }
                return a is long || c is long ? (object)(long)res : (int)res;
            }
            var cmp = Compare(a, c);
            if (cmp == null)
            {
                return null;
            }
            switch (b.Op)
            {
                case "=": return cmp == 0;
                case "<>": return cmp != 0;
                case "<": return cmp < 0;
                case ">": return cmp > 0;
                case "<=": return cmp <= 0;
                default: return cmp >= 0;
            }
        }

        object TestExpr(Test t, Frame f)
        {
            var v = Eval(t.E, f);
            bool? result;
            if (t.Op == "ISNULL")
            {
                result = v == null;
            }
            else
            {
                var items = t.Items.Select(i => Eval(i, f)).ToList();
                result = v == null ? null : items.Any(i => Compare(v, i) == 0) ? true : items.Any(i => i == null) ? (bool?)null : false;
            }
            return t.Negate ? !result : result;
        }

        static int? Compare(object a, object b)
        {
            if (a == null || b == null)
            {
                return null;
            }
            var inv = CultureInfo.InvariantCulture;
            try
            {
                if (a is string && b is string)
                {
                    return string.Compare(((string)a).TrimEnd(), ((string)b).TrimEnd(), StringComparison.OrdinalIgnoreCase);
                }
                if (a is string || b is string)
                {
                    var other = a is string ? b : a;
                    var s = (string)(a is string ? a : b);
                    object conv = other is DateTime ? DateTime.Parse(s, inv) : other is Guid ? Guid.Parse(s) : other is bool ? (object)(decimal.Parse(s, inv) != 0)
                        : other is byte[] ? SqlType.Ansi.GetBytes(s) : (object)decimal.Parse(s, NumberStyles.Float, inv);
                    int? r = Compare(a is string ? conv : a, a is string ? b : conv);
                    return r;
                }
                if (a is bool || b is bool)
                {
                    return Convert.ToDecimal(a).CompareTo(Convert.ToDecimal(b));
                }
                if (a is byte[] && b is byte[])
                {
                    return BitConverter.ToString((byte[])a).CompareTo(BitConverter.ToString((byte[])b));
                }
                if (a is double || b is double || a is float || b is float)
                {
                    return Convert.ToDouble(a).CompareTo(Convert.ToDouble(b));
                }
                if (a is IConvertible && b is IConvertible && !(a is DateTime) && !(b is DateTime))
                {
                    return Convert.ToDecimal(a, inv).CompareTo(Convert.ToDecimal(b, inv));
                }
                return ((IComparable)a).CompareTo(b);
            }
            catch (Exception ex) when (!(ex is SqlError))
            {
                throw SqlType.ConversionError(a is string ? a : b, SqlType.Of(a is string ? b : a));
            }
        }

        object Function(Call c, Frame f)
        {
            Func<int, object> arg = i => i < c.Args.Count ? Eval(c.Args[i], f) : null;
            Func<int, SqlObject> obj = i => arg(i) == null ? null : Db.Find(Convert.ToInt32(arg(i)));
            Func<int, Table> table = i => arg(i) == null ? null : Db.FindByText(Convert.ToString(arg(i))) as Table;
            switch (c.Name)
            {
                case "COUNT":
                    var group = f.Group ?? new List<object[][]>();
                    return c.Star ? group.Count : group.Count(g => Eval(c.Args[0], WithCombo(f, g)) != null);
                case "ROW_NUMBER":
                    return f.RowNumber;
                case "CAST":
                case "CONVERT":
                    return ResolveType(c.Type).Coerce(arg(0));
                case "ISNULL":
                    return arg(0) ?? arg(1);
                case "LOWER":
                    return (arg(0) as string)?.ToLowerInvariant() ?? arg(0);
                case "HAS_DBACCESS":
                    return arg(0) == null ? null : _server.Find(Convert.ToString(arg(0))) != null ? (object)1 : null;
                case "OBJECT_ID":
                    return arg(0) == null ? null : Db.FindByText(Convert.ToString(arg(0)))?.Id;
                case "OBJECT_NAME":
                    return obj(0)?.Name;
                case "OBJECT_SCHEMA_NAME":
                    return obj(0) == null ? null : Db.SchemaName(obj(0).SchemaId);
                case "SCHEMA_NAME":
                    return c.Args.Count == 0 ? "dbo" : arg(0) == null ? null : Db.SchemaName(Convert.ToInt32(arg(0)));
                case "COL_NAME":
                    return (obj(0) as Table)?.Columns.FirstOrDefault(x => x.Id == Convert.ToInt32(arg(1)))?.Name;
                case "OBJECT_DEFINITION":
                    return obj(0)?.Definition;
                case "IDENT_SEED":
                    return table(0)?.Identity?.Seed;
                case "IDENT_INCR":
                    return table(0)?.Identity?.Increment;
                case "GETDATE":
                    return DateTime.Now;
                case "NEWID":
                    return Guid.NewGuid();
                default:
                    throw new SqlError(195, 15, string.Format("'{0}' is not a recognized built-in function name.", c.Name));
            }
        }

        Frame WithCombo(Frame f, object[][] combo)
        {
            var g = new Frame { Outer = f.Outer };
            for (int i = 0; i < f.Items.Count; i++)
            {
                g.Items.Add(new Binding { Alias = f.Items[i].Alias, Rel = f.Items[i].Rel, Row = combo[i] });
            }
            return g;
        }
    }
}
