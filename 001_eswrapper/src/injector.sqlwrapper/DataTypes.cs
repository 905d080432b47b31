/*
 * Plain data holders that describe database objects, table contents, columns, indexes and
 * constraints. The only logic is in ObjectName, which splits and rebuilds bracket-quoted
 * "[schema].[name]" strings and escapes names for embedding in SQL text.
 */
using System;
using System.Collections.Generic;
using System.Security;


namespace injector.sqlwrapper
{
    public class ServerInfo
    {
        public UInt64 Id { get; set; }
        public string Name { get; set; }
        public string Schema { get; set; }
        public ObjectTypes Type { get; set; }
        public AsyncClient.DataTypes.Enums.IconID IconId { get; set; }
        public AsyncClient.DataTypes.Enums.ListMode ListMode { get; set; }
        public AsyncClient.DataTypes.Enums.SubView CountType { get; set; }
    }

    public class ObjInfo
    {
        public UInt64 Id { get; set; }
        public AsyncClient.DataTypes.Full.ObjId ParentUIObj { get; set; }
        public string Name { get; set; }
        public string Schema { get; set; }
        public ObjectTypes Type { get; set; }
        public ItemLoadInfo LoadInfo { get; set; }
    }

    /// <summary>
    /// Holds two counts, a total and a current number of loaded items. Nothing here checks that
    /// CurrentCnt stays within TotalCnt.
    /// </summary>
    public class ItemLoadInfo
    {
        public int TotalCnt { get; set; }
        public int CurrentCnt { get; set; }
    }

    public class ObjectName
    {
        public ObjectName(string fullName)
        {
            // For example, "[dbo].[Orders]" splits into "[dbo" and "Orders]", giving Schema "dbo"
            // and Name "Orders". Any input that does not split into exactly two parts leaves both
            // Name and Schema null.
            var parts = fullName.Split(new string[] { "].[" }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 2)
            {
                Name = parts[1].TrimEnd(']');
                Schema = parts[0].TrimStart('[');
            }
        }

        public ObjectName(string schemaName, string objectName)
        {
            // Undoes bracket escaping, so "a]]b" is stored as "a]b". FullNameSQL applies the
            // escaping again.
            Name = objectName.Replace("]]", "]");
            Schema = schemaName.Replace("]]", "]");
        }

        public string Name
        {
            get;
            set;
        }

        public string QuotedName
        {
            get
            {
                // Doubles single quotes for use inside a SQL string literal, so O'Brien becomes
                // O''Brien. Brackets are left unchanged.
                string res = Name.Replace("'", "''");

                return res;
            }
        }

        public string QuotedSchema
        {
            get
            {
                string res = Schema.Replace("'", "''");

                return res;
            }
        }

        /// <summary>
        /// This joins the two quoted parts with a dot and adds no brackets.
        /// </summary>
        public string QuotedFullName
        {
            get { return QuotedSchema + "." + QuotedName; }
        }

        public string Schema
        {
            get;
            set;
        }

        public string FullName
        {
            get { return Schema + "." + Name; }
        }

        public string FullNameSQL
        {
            // Re-escapes "]" as "]]" inside each part. For example, Schema "dbo" and Name "a]b"
            // give "[dbo].[a]]b]".
            get { return "[" + Schema.Replace("]", "]]") + "].[" + Name.Replace("]", "]]") + "]"; }
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public class TableInfo
    {
        /// <summary>
        /// Columns and Rows start as empty lists, so callers can add to them without a null check
        /// unless they replace them.
        /// </summary>
        public TableInfo(ObjectName tableName)
        {
            TableName = tableName;

            Columns = new List<ColumnItemInfo>();
            Rows = new List<RowItemInfo>();
        }

        public ObjectName TableName
        {
            get;
            set;
        }

        public List<ColumnItemInfo> Columns
        {
            get;
            set;
        }

        public List<RowItemInfo> Rows
        {
            get;
            set;
        }
    }

    public class RowItemInfo
    {
        public RowItemInfo()
        {
            // Fields starts empty. Each entry holds one value as an object.
            Fields = new List<FieldItemInfo>();
        }

        public UInt64 Id { get; set; }

        public List<FieldItemInfo> Fields
        {
            get;
            set;
        }
    }

    public class FieldItemInfo
    {
        public object Value
        {
            get;
            set;
        }
    }

    public class ColumnItemInfo
    {
        public string Name
        {
            get;
            set;
        }

        public string Type
        {
            get;
            set;
        }

        public bool IsReadOnly
        {
            get;
            set;
        }

        public bool IsAutoIncrement
        {
            get;
            set;
        }

        public int NumericPrecision
        {
            get;
            set;
        }

        public int NumericScale
        {
            get;
            set;
        }
    }

    public class IndexInfo
    {
        public IndexInfo()
        {
            // ColumnsList starts empty, ready for column names to be appended.
            ColumnsList = new List<string>();
        }

        public int Id { get; set; }

        public string Name { get; set; }

        public string TypeName { get; set; }

        public bool IsUnique { get; set; }

        public bool IsPrimaryKey { get; set; }

        public bool IsUniqueConstraint { get; set; }

        public List<string> ColumnsList { get; set; }
    }

    public class ConstraintInfo
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string TypeName { get; set; }

        public string Definition { get; set; }

        public string ColumnName { get; set; }
    }
}
