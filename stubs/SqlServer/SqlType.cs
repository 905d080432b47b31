// Stand-in for Microsoft SQL Server: the data types, their TDS type codes and value conversion.
using System;
using System.Globalization;
using System.Text;

namespace SqlServerStandIn
{
    internal sealed class SqlType
    {
        // name, system_type_id, fixed length (bytes, 0 = sized), default precision, default scale, TDS type
        static readonly object[][] Builtins =
        {
            new object[] { "bit", 104, 1, 1, 0, 0x68 }, new object[] { "tinyint", 48, 1, 3, 0, 0x26 },
            new object[] { "smallint", 52, 2, 5, 0, 0x26 }, new object[] { "int", 56, 4, 10, 0, 0x26 },
            new object[] { "bigint", 127, 8, 19, 0, 0x26 }, new object[] { "decimal", 106, 17, 18, 0, 0x6A },
            new object[] { "numeric", 108, 17, 18, 0, 0x6C }, new object[] { "money", 60, 8, 19, 4, 0x6E },
            new object[] { "smallmoney", 122, 4, 10, 4, 0x6E }, new object[] { "float", 62, 8, 53, 0, 0x6D },
            new object[] { "real", 59, 4, 24, 0, 0x6D }, new object[] { "datetime", 61, 8, 23, 3, 0x6F },
            new object[] { "smalldatetime", 58, 4, 16, 0, 0x6F }, new object[] { "date", 40, 3, 10, 0, 0x28 },
            new object[] { "time", 41, 5, 16, 7, 0x29 }, new object[] { "datetime2", 42, 8, 27, 7, 0x2A },
            new object[] { "datetimeoffset", 43, 10, 34, 7, 0x2B }, new object[] { "char", 175, 0, 0, 0, 0xAF },
            new object[] { "varchar", 167, 0, 0, 0, 0xA7 }, new object[] { "text", 35, 16, 0, 0, 0x23 },
            new object[] { "nchar", 239, 0, 0, 0, 0xEF }, new object[] { "nvarchar", 231, 0, 0, 0, 0xE7 },
            new object[] { "ntext", 99, 16, 0, 0, 0x63 }, new object[] { "binary", 173, 0, 0, 0, 0xAD },
            new object[] { "varbinary", 165, 0, 0, 0, 0xA5 }, new object[] { "image", 34, 16, 0, 0, 0x22 },
            new object[] { "uniqueidentifier", 36, 16, 0, 0, 0x24 }, new object[] { "xml", 241, -1, 0, 0, 0xF1 },
        };

        public static readonly Encoding Ansi = Encoding.GetEncoding(1252);
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        public const string CollationName = "SQL_Latin1_General_CP1_CI_AS";

        public string Name;          // base type name
        public byte SystemTypeId;
        public int UserTypeId;
        public string UserName;      // alias type name (sysname, user types), else null
        public int SchemaId = 4;     // sys
        public int MaxLength;        // bytes, -1 = max
        public byte Precision;
        public byte Scale;
        public bool Nullable = true; // for alias types
        public byte Tds;

        public bool IsChar => Name == "char" || Name == "varchar" || Name == "text";
        public bool IsNChar => Name == "nchar" || Name == "nvarchar" || Name == "ntext" || Name == "xml";
        public bool IsBinary => Name == "binary" || Name == "varbinary" || Name == "image";
        public bool IsText => Tds == 0x23 || Tds == 0x63 || Tds == 0x22;
        public bool IsPlp => MaxLength == -1;
        public string DisplayName => UserName ?? Name;

        public static SqlType Create(string name, int? a = null, int? b = null)
        {
            name = name.ToLowerInvariant();
            if (name == "sysname")
            {
                var s = Create("nvarchar", 128);
                s.UserName = "sysname";
                s.UserTypeId = 256;
                s.Nullable = false;
                return s;
            }
            if (name == "rowversion" || name == "timestamp" || name == "sql_variant")
            {
                return null;
            }
            foreach (var d in Builtins)
            {
                if ((string)d[0] != name)
                {
                    continue;
                }
                var t = new SqlType { Name = name, SystemTypeId = (byte)(int)d[1], MaxLength = (int)d[2], Precision = (byte)(int)d[3], Scale = (byte)(int)d[4], Tds = (byte)(int)d[5] };
                t.UserTypeId = t.SystemTypeId;
                if (t.MaxLength == 0)
                {
                    int n = a ?? 1;
                    t.MaxLength = n == -1 ? -1 : (t.IsNChar ? n * 2 : n);
                }
                else if (name == "decimal" || name == "numeric")
                {
                    t.Precision = (byte)(a ?? 18);
                    t.Scale = (byte)(b ?? 0);
                    t.MaxLength = t.Precision <= 9 ? 5 : t.Precision <= 19 ? 9 : t.Precision <= 28 ? 13 : 17;
                }
                else if (name == "time" || name == "datetime2" || name == "datetimeoffset")
                {
                    t.Scale = (byte)(a ?? 7);
                    t.MaxLength = TimeLength(t.Scale) + (name == "time" ? 0 : name == "datetime2" ? 3 : 5);
                }
                else if (name == "float" && a != null)
                {
                    t = Create(a <= 24 ? "real" : "float");
                }
                return t;
            }
            return null;
        }

        public static int TimeLength(int scale)
        {
            return scale <= 2 ? 3 : scale <= 4 ? 4 : 5;
        }

        public SqlType Alias(string userName, int userTypeId, int schemaId, bool nullable)
        {
            var t = (SqlType)MemberwiseClone();
            t.UserName = userName;
            t.UserTypeId = userTypeId;
            t.SchemaId = schemaId;
            t.Nullable = nullable;
            return t;
        }

        public static SqlType[] AllBuiltins()
        {
            var list = new SqlType[Builtins.Length + 1];
            for (int i = 0; i < Builtins.Length; i++)
            {
                var name = (string)Builtins[i][0];
                list[i] = Create(name, name.EndsWith("char") || name.EndsWith("binary") ? 8000 / (name.StartsWith("n") ? 2 : 1) : (int?)null);
            }
            list[Builtins.Length] = Create("sysname");
            return list;
        }

        // precision as sys.types / sys.systypes show it: characters for string types
        public int CatalogPrecision => IsChar || IsNChar || IsBinary ? (IsNChar && MaxLength > 0 ? MaxLength / 2 : MaxLength) : Precision;

        public static Exception ConversionError(object v, SqlType t)
        {
            string kind = v is string ? "varchar" : v == null ? "NULL" : v.GetType().Name;
            return new SqlError(245, 16, string.Format("Conversion failed when converting the {0} value '{1}' to data type {2}.", kind, v, t.Name));
        }

        // Converts a value to this type's stored CLR form (int, long, decimal, string, byte[], DateTime ...).
        public object Coerce(object v)
        {
            if (v == null || v is DBNull)
            {
                return null;
            }
            var inv = CultureInfo.InvariantCulture;
            try
            {
                switch (Name)
                {
                    case "bit":
                        if (v is string)
                        {
                            var s = ((string)v).Trim();
                            return s.Equals("true", StringComparison.OrdinalIgnoreCase) || (!s.Equals("false", StringComparison.OrdinalIgnoreCase) && decimal.Parse(s, inv) != 0);
                        }
                        return Convert.ToDecimal(v, inv) != 0;
                    case "tinyint":
                        return Convert.ToByte(Integral(v), inv);
                    case "smallint":
                        return Convert.ToInt16(Integral(v), inv);
                    case "int":
                        return Convert.ToInt32(Integral(v), inv);
                    case "bigint":
                        return Convert.ToInt64(Integral(v), inv);
                    case "decimal":
                    case "numeric":
                    case "money":
                    case "smallmoney":
                        var d = v is string ? decimal.Parse(((string)v).Trim(), NumberStyles.Float, inv) : Convert.ToDecimal(v, inv);
                        return Math.Round(d, Scale, MidpointRounding.AwayFromZero);
                    case "float":
                        return v is string ? double.Parse((string)v, NumberStyles.Float, inv) : Convert.ToDouble(v, inv);
                    case "real":
                        return v is string ? float.Parse((string)v, NumberStyles.Float, inv) : Convert.ToSingle(v, inv);
                    case "datetime":
                    case "smalldatetime":
                    case "date":
                    case "datetime2":
                        var dt = v is DateTimeOffset ? ((DateTimeOffset)v).DateTime : v is string ? DateTime.Parse((string)v, inv) : Convert.ToDateTime(v, inv);
                        if (Name == "date")
                        {
                            return dt.Date;
                        }
                        if (Name == "datetime")
                        {
                            long t300 = (long)Math.Round(dt.TimeOfDay.Ticks * 3 / 100000.0);
                            return dt.Date.AddTicks(t300 * 100000 / 3);
                        }
                        if (Name == "smalldatetime")
                        {
                            return dt.Date.AddMinutes(Math.Round(dt.TimeOfDay.TotalMinutes));
                        }
                        return dt;
                    case "time":
                        return v is TimeSpan ? v : v is DateTime ? ((DateTime)v).TimeOfDay : TimeSpan.Parse(v.ToString(), inv);
                    case "datetimeoffset":
                        return v is DateTimeOffset ? v : v is DateTime ? new DateTimeOffset((DateTime)v, TimeSpan.Zero) : DateTimeOffset.Parse(v.ToString(), inv);
                    case "uniqueidentifier":
                        return v is Guid ? v : v is byte[] ? new Guid((byte[])v) : Guid.Parse(v.ToString().Trim());
                    default:
                        break;
                }
                if (IsBinary)
                {
                    var bytes = v is byte[] ? (byte[])v : v is Guid ? ((Guid)v).ToByteArray() : v is string ? Ansi.GetBytes((string)v) : BitConverter.GetBytes(Convert.ToInt64(v));
                    if (MaxLength > 0 && !IsText && bytes.Length > MaxLength)
                    {
                        throw Truncated();
                    }
                    if (Name == "binary" && bytes.Length < MaxLength)
                    {
                        Array.Resize(ref bytes, MaxLength);
                    }
                    return bytes;
                }
                string str = v is string ? (string)v : v is DateTime ? ((DateTime)v).ToString("yyyy-MM-dd HH:mm:ss.fff", inv)
                    : v is bool ? ((bool)v ? "1" : "0") : v is byte[] ? Ansi.GetString((byte[])v) : Convert.ToString(v, inv);
                int chars = IsNChar ? MaxLength / 2 : MaxLength;
                if (MaxLength > 0 && !IsText && str.Length > chars)
                {
                    throw Truncated();
                }
                if ((Name == "char" || Name == "nchar") && str.Length < chars)
                {
                    str = str.PadRight(chars);
                }
                return str;
            }
            catch (SqlError)
            {
                throw;
            }
            catch (Exception)
            {
                throw ConversionError(v, this);
            }
        }

        static object Integral(object v)
        {
            if (v is string)
            {
                return long.Parse(((string)v).Trim(), NumberStyles.AllowLeadingSign | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite, CultureInfo.InvariantCulture);
            }
            if (v is decimal || v is double || v is float)
            {
                return Math.Truncate(Convert.ToDecimal(v));
            }
            return v is bool ? ((bool)v ? 1 : 0) : v;
        }

        public static SqlError Truncated()
        {
            return new SqlError(8152, 16, "String or binary data would be truncated.");
        }

        // Type of a literal or a computed value.
        public static SqlType Of(object v)
        {
            if (v is string)
            {
                return Create("nvarchar", Math.Max(1, Math.Min(((string)v).Length, 4000)));
            }
            if (v is long)
            {
                return Create("bigint");
            }
            if (v is decimal)
            {
                return Create("numeric", 38, (decimal.GetBits((decimal)v)[3] >> 16) & 0xFF);
            }
            if (v is byte[])
            {
                return Create("varbinary", Math.Max(1, Math.Min(((byte[])v).Length, 8000)));
            }
            if (v is bool)
            {
                return Create("bit");
            }
            if (v is double)
            {
                return Create("float");
            }
            if (v is DateTime)
            {
                return Create("datetime");
            }
            if (v is Guid)
            {
                return Create("uniqueidentifier");
            }
            return Create("int");
        }
    }

    internal sealed class SqlError : Exception
    {
        public readonly int Number;
        public readonly byte Class;
        public SqlError Next;

        public SqlError(int number, byte cls, string message, SqlError next = null) : base(message)
        {
            Number = number;
            Class = cls;
            Next = next;
        }
    }
}
