// Stand-in for Microsoft SQL Server: the in-memory catalog (databases, schemas, objects, columns, indexes, rows).
using System;
using System.Collections.Generic;
using System.Linq;

namespace SqlServerStandIn
{
    internal sealed class Server
    {
        public readonly object Lock = new object();
        public readonly List<Database> Databases = new List<Database>();
        public string SaPassword;
        public bool Trace;
        int _nextObjectId = 245575913;

        public Server()
        {
            foreach (var name in new[] { "master", "tempdb", "model", "msdb" })
            {
                AddDatabase(name);
            }
        }

        public Database AddDatabase(string name)
        {
            var db = new Database(this) { Id = Databases.Count == 0 ? 1 : Databases.Max(d => d.Id) + 1, Name = name };
            Databases.Add(db);
            return db;
        }

        public Database Find(string name)
        {
            return Databases.FirstOrDefault(d => string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public int NextObjectId()
        {
            return _nextObjectId += 7919;
        }
    }

    internal sealed class Database
    {
        public readonly Server Server;
        public int Id;
        public string Name;
        public readonly Dictionary<int, string> Schemas = new Dictionary<int, string> { { 1, "dbo" }, { 2, "guest" }, { 3, "INFORMATION_SCHEMA" }, { 4, "sys" } };
        public readonly List<SqlObject> Objects = new List<SqlObject>();
        public readonly List<SqlType> UserTypes = new List<SqlType>();

        public Database(Server server)
        {
            Server = server;
        }

        public int? SchemaId(string name)
        {
            foreach (var s in Schemas)
            {
                if (string.Equals(s.Value, name ?? "dbo", StringComparison.OrdinalIgnoreCase))
                {
                    return s.Key;
                }
            }
            return null;
        }

        public SqlObject Find(string schema, string name)
        {
            int? sid = SchemaId(schema);
            return Objects.FirstOrDefault(o => o.SchemaId == sid && string.Equals(o.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public SqlObject Find(int id)
        {
            return Objects.FirstOrDefault(o => o.Id == id);
        }

        // OBJECT_ID('[schema].[name]'), 'schema.name', 'name' or 'db.schema.name'
        public SqlObject FindByText(string text)
        {
            var parts = Parser.SplitName(text);
            if (parts == null || parts.Length == 0 || parts.Length > 3)
            {
                return null;
            }
            var db = parts.Length == 3 && parts[0] != "" ? Server.Find(parts[0]) : this;
            return db?.Find(Engine.SchemaOf(parts), parts[parts.Length - 1]);
        }

        public SqlType FindType(string schema, string name)
        {
            int? sid = SchemaId(schema);
            return UserTypes.FirstOrDefault(t => (schema == null || t.SchemaId == sid) && string.Equals(t.UserName, name, StringComparison.OrdinalIgnoreCase));
        }

        public string SchemaName(int id)
        {
            string s;
            return Schemas.TryGetValue(id, out s) ? s : null;
        }

        public IEnumerable<Table> Tables => Objects.OfType<Table>();
    }

    internal class SqlObject
    {
        public int Id;
        public string Name;
        public int SchemaId;
        public string Type;          // U, V, P, FN, TF, IF, TR, D, C, F, PK, UQ, R
        public int ParentId;
        public string Definition;    // module text, or constraint definition
        public DateTime Created = DateTime.Now;

        public string TypeDesc
        {
            get
            {
                switch (Type)
                {
                    case "U": return "USER_TABLE";
                    case "V": return "VIEW";
                    case "P": return "SQL_STORED_PROCEDURE";
                    case "FN": return "SQL_SCALAR_FUNCTION";
                    case "TF": return "SQL_TABLE_VALUED_FUNCTION";
                    case "IF": return "SQL_INLINE_TABLE_VALUED_FUNCTION";
                    case "TR": return "SQL_TRIGGER";
                    case "D": return "DEFAULT_CONSTRAINT";
                    case "C": return "CHECK_CONSTRAINT";
                    case "F": return "FOREIGN_KEY_CONSTRAINT";
                    case "PK": return "PRIMARY_KEY_CONSTRAINT";
                    case "UQ": return "UNIQUE_CONSTRAINT";
                    default: return "RULE";
                }
            }
        }
    }

    internal sealed class View : SqlObject
    {
        public Select Query;
    }

    internal sealed class Table : SqlObject
    {
        public readonly List<Column> Columns = new List<Column>();
        public readonly List<object[]> Rows = new List<object[]>();
        public readonly List<Index> Indexes = new List<Index>();
        public decimal? IdentityCurrent;

        public Column Column(string name)
        {
            return Columns.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public Column Identity => Columns.FirstOrDefault(c => c.Identity);
    }

    internal sealed class Column
    {
        public int Id;
        public string Name;
        public SqlType Type;
        public bool Nullable = true;
        public bool ExplicitNull;
        public bool Identity;
        public decimal Seed = 1, Increment = 1;
        public string Computed;      // definition text of a computed column
        public Expr ComputedExpr;
        public string Collation;
        public bool RowGuid;
        public Constraint Default;
    }

    internal sealed class Index
    {
        public int Id;
        public string Name;
        public string TypeDesc;      // CLUSTERED, NONCLUSTERED, XML
        public bool Unique, PrimaryKey, UniqueConstraint;
        public readonly List<int> Columns = new List<int>();
    }

    internal sealed class Constraint : SqlObject
    {
        public int ColumnId;         // parent_column_id
        public Expr Expr;            // DEFAULT / CHECK expression
        public bool Disabled;
        public int RefObjectId;
        public readonly List<int> Columns = new List<int>();
        public readonly List<int> RefColumns = new List<int>();
        public string OnDelete = "NO_ACTION", OnUpdate = "NO_ACTION";
    }
}
