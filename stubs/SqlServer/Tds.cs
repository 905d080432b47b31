// Stand-in for Microsoft SQL Server: the TDS 7.x wire protocol (packets, tokens, typed values).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn
{
    internal sealed class TdsWriter
    {
        readonly MemoryStream _ms = new MemoryStream();
        int _lastDone = -1;

        public int Length => (int)_ms.Length;

        public void Byte(int v) => _ms.WriteByte((byte)v);

        public void Short(int v)
        {
            Byte(v);
            Byte(v >> 8);
        }

        public void Int(int v)
        {
            Short(v);
            Short(v >> 16);
        }

        public void Long(long v)
        {
            Int((int)v);
            Int((int)(v >> 32));
        }

        public void Bytes(byte[] b) => _ms.Write(b, 0, b.Length);

        public void BVarChar(string s)
        {
            Byte(s.Length);
            Bytes(Encoding.Unicode.GetBytes(s));
        }

        public void UsVarChar(string s)
        {
            Short(s.Length);
            Bytes(Encoding.Unicode.GetBytes(s));
        }

        public void Done(int status, long count, int command = 0)
        {
            Byte(0xFD);
            _lastDone = Length;
            Short(status);
            Short(command);
            Long(count);
        }

        public void Message(int token, int number, int cls, string text)
        {
            Byte(token);
            Short(4 + 1 + 1 + 2 + text.Length * 2 + 1 + 1 + 4);
            Int(number);
            Byte(1);
            Byte(cls);
            UsVarChar(text);
            BVarChar("");
            BVarChar("");
            Int(1);
        }

        public void EnvChange(int type, string newValue, string oldValue)
        {
            Byte(0xE3);
            Short(3 + (newValue.Length + oldValue.Length) * 2);
            Byte(type);
            BVarChar(newValue);
            BVarChar(oldValue);
        }

        public void EnvChange(int type, byte[] newValue, byte[] oldValue)
        {
            Byte(0xE3);
            Short(3 + newValue.Length + oldValue.Length);
            Byte(type);
            Byte(newValue.Length);
            Bytes(newValue);
            Byte(oldValue.Length);
            Bytes(oldValue);
        }

        public byte[] Take()
        {
            var b = _ms.ToArray();
            _ms.SetLength(0);
            _lastDone = -1;
            return b;
        }

        // Ends a response: the last DONE loses its DONE_MORE bit, or a DONE is added.
        public byte[] Finish()
        {
            if (_lastDone < 0)
            {
                Done(0, 0);
            }
            var b = _ms.ToArray();
            b[_lastDone] &= 0xFE;
            _ms.SetLength(0);
            _lastDone = -1;
            return b;
        }
    }

    internal sealed class TdsReader
    {
        readonly byte[] _b;
        public int Pos;

        public TdsReader(byte[] b)
        {
            _b = b;
        }

        public bool More => Pos < _b.Length;

        public int Byte() => _b[Pos++];

        public int UShort() => Byte() | (Byte() << 8);

        public int Int() => UShort() | (UShort() << 16);

        public long Long() => (uint)Int() | ((long)Int() << 32);

        public byte[] Bytes(int n)
        {
            var r = new byte[n];
            Array.Copy(_b, Pos, r, 0, n);
            Pos += n;
            return r;
        }

        public string Chars(int n) => Encoding.Unicode.GetString(Bytes(n * 2));
    }

    internal static class TdsValues
    {
        static readonly DateTime Base1900 = new DateTime(1900, 1, 1);

        public static void WriteColumns(TdsWriter w, List<Col> cols)
        {
            w.Byte(0x81);
            w.Short(cols.Count);
            foreach (var c in cols)
            {
                var t = c.Type;
                w.Int(0);
                w.Byte((c.Nullable ? 0x01 : 0) | (c.ReadOnly ? 0 : 0x08) | (c.Identity ? 0x10 : 0));
                w.Byte(0);
                if (!c.Nullable && Fixed(t) != 0)
                {
                    w.Byte(Fixed(t));
                    w.BVarChar(c.Name ?? "");
                    continue;
                }
                w.Byte(t.Tds);
                switch (t.Tds)
                {
                    case 0x28:
                        break;
                    case 0x29:
                    case 0x2A:
                    case 0x2B:
                        w.Byte(t.Scale);
                        break;
                    case 0x6A:
                    case 0x6C:
                        w.Byte(17);
                        w.Byte(t.Precision);
                        w.Byte(t.Scale);
                        break;
                    case 0xF1:
                        w.Byte(0);
                        break;
                    case 0x23:
                    case 0x63:
                    case 0x22:
                        w.Int(t.Tds == 0x63 ? 0x7FFFFFFE : 0x7FFFFFFF);
                        if (t.Tds != 0x22)
                        {
                            w.Bytes(SqlType.Collation);
                        }
                        var parts = (c.Table ?? "").Split('.');
                        w.Byte(parts.Length);
                        foreach (var p in parts)
                        {
                            w.UsVarChar(p);
                        }
                        break;
                    default:
                        if (t.IsChar || t.IsNChar || t.IsBinary)
                        {
                            w.Short(t.MaxLength == -1 ? 0xFFFF : t.MaxLength);
                            if (!t.IsBinary)
                            {
                                w.Bytes(SqlType.Collation);
                            }
                        }
                        else
                        {
                            w.Byte(t.MaxLength);
                        }
                        break;
                }
                w.BVarChar(c.Name ?? "");
            }
        }

        // NOT NULL int, bit, float, money and datetime columns travel as fixed-length types
        static int Fixed(SqlType t)
        {
            int n = t.MaxLength;
            switch (t.Tds)
            {
                case 0x26: return n == 1 ? 0x30 : n == 2 ? 0x34 : n == 4 ? 0x38 : 0x7F;
                case 0x68: return 0x32;
                case 0x6D: return n == 4 ? 0x3B : 0x3E;
                case 0x6E: return n == 4 ? 0x7A : 0x3C;
                case 0x6F: return n == 4 ? 0x3A : 0x3D;
                default: return 0;
            }
        }

        static void Le(TdsWriter w, long v, int n)
        {
            for (int i = 0; i < n; i++)
            {
                w.Byte((int)(v >> (8 * i)));
            }
        }

        static long Le(TdsReader r, int n)
        {
            long v = 0;
            for (int i = 0; i < n; i++)
            {
                v |= (long)r.Byte() << (8 * i);
            }
            return v;
        }

        static long TimeUnits(TimeSpan t, int scale)
        {
            return t.Ticks / (long)Math.Pow(10, 7 - scale);
        }

        public static void WriteValue(TdsWriter w, SqlType t, object v, bool nullable)
        {
            var inv = CultureInfo.InvariantCulture;
            bool fixedType = !nullable && Fixed(t) != 0;
            if (v == null && fixedType)
            {
                w.Bytes(new byte[t.MaxLength]);
                return;
            }
            if (v == null)
            {
                if (t.IsPlp || t.Tds == 0xF1)
                {
                    w.Long(-1);
                }
                else if ((t.IsChar || t.IsNChar || t.IsBinary) && !t.IsText)
                {
                    w.Short(0xFFFF);
                }
                else
                {
                    w.Byte(0);
                }
                return;
            }
            switch (t.Tds)
            {
                case 0x26:
                    LengthByte(w, t.MaxLength, fixedType);
                    Le(w, v is bool ? ((bool)v ? 1 : 0) : Convert.ToInt64(v, inv), t.MaxLength);
                    return;
                case 0x68:
                    LengthByte(w, 1, fixedType);
                    w.Byte(v is bool ? ((bool)v ? 1 : 0) : Convert.ToDecimal(v, inv) != 0 ? 1 : 0);
                    return;
                case 0x6D:
                    LengthByte(w, t.MaxLength, fixedType);
                    w.Bytes(t.MaxLength == 8 ? BitConverter.GetBytes(Convert.ToDouble(v, inv)) : BitConverter.GetBytes(Convert.ToSingle(v, inv)));
                    return;
                case 0x6E:
                    LengthByte(w, t.MaxLength, fixedType);
                    long money = (long)Math.Round(Convert.ToDecimal(v, inv) * 10000);
                    if (t.MaxLength == 8)
                    {
                        w.Int((int)(money >> 32));
                    }
                    w.Int((int)money);
                    return;
                case 0x6F:
                    var dt = Convert.ToDateTime(v, inv);
                    LengthByte(w, t.MaxLength, fixedType);
                    if (t.MaxLength == 4)
                    {
                        w.Short((dt.Date - Base1900).Days);
                        w.Short((int)dt.TimeOfDay.TotalMinutes);
                        return;
                    }
                    long t300 = (long)Math.Round(dt.TimeOfDay.Ticks * 3 / 100000.0);
                    w.Int((dt.Date - Base1900).Days + (t300 >= 25920000 ? 1 : 0));
                    w.Int((int)(t300 % 25920000));
                    return;
                case 0x24:
                    w.Byte(16);
                    w.Bytes(v is Guid ? ((Guid)v).ToByteArray() : Guid.Parse(v.ToString()).ToByteArray());
                    return;
                case 0x6A:
                case 0x6C:
                    var d = Math.Round(Convert.ToDecimal(v, inv), t.Scale, MidpointRounding.AwayFromZero);
                    var scaled = new BigInteger(decimal.Truncate(Math.Abs(d) * (decimal)Math.Pow(10, t.Scale)));
                    var mag = scaled.ToByteArray();
                    w.Byte(17);
                    w.Byte(d < 0 ? 0 : 1);
                    for (int i = 0; i < 16; i++)
                    {
                        w.Byte(i < mag.Length ? mag[i] : 0);
                    }
                    return;
                case 0x28:
                    w.Byte(3);
                    Le(w, Convert.ToDateTime(v, inv).Date.Ticks / TimeSpan.TicksPerDay, 3);
                    return;
                case 0x29:
                    w.Byte(SqlType.TimeLength(t.Scale));
                    Le(w, TimeUnits(v is TimeSpan ? (TimeSpan)v : Convert.ToDateTime(v, inv).TimeOfDay, t.Scale), SqlType.TimeLength(t.Scale));
                    return;
                case 0x2A:
                case 0x2B:
                    var dto = v is DateTimeOffset ? (DateTimeOffset)v : new DateTimeOffset(Convert.ToDateTime(v, inv), TimeSpan.Zero);
                    var utc = t.Tds == 0x2A ? dto.DateTime : dto.UtcDateTime;
                    w.Byte(t.MaxLength);
                    Le(w, TimeUnits(utc.TimeOfDay, t.Scale), SqlType.TimeLength(t.Scale));
                    Le(w, utc.Date.Ticks / TimeSpan.TicksPerDay, 3);
                    if (t.Tds == 0x2B)
                    {
                        w.Short((int)dto.Offset.TotalMinutes);
                    }
                    return;
            }
            byte[] bytes = t.IsBinary ? (v as byte[] ?? SqlType.Ansi.GetBytes(v.ToString()))
                : (t.IsChar ? SqlType.Ansi : Encoding.Unicode).GetBytes(v is DateTime ? ((DateTime)v).ToString("yyyy-MM-dd HH:mm:ss.fff", inv) : Convert.ToString(v, inv));
            if (t.IsText)
            {
                w.Byte(16);
                w.Bytes(new byte[24]);
                w.Int(bytes.Length);
            }
            else if (t.IsPlp || t.Tds == 0xF1)
            {
                w.Long(bytes.Length);
                if (bytes.Length > 0)
                {
                    w.Int(bytes.Length);
                }
                w.Bytes(bytes);
                w.Int(0);
                return;
            }
            else
            {
                w.Short(bytes.Length);
            }
            w.Bytes(bytes);
        }

        static void LengthByte(TdsWriter w, int n, bool fixedType)
        {
            if (!fixedType)
            {
                w.Byte(n);
            }
        }

        // Reads TYPE_INFO as a client sends it in a bulk load COLMETADATA.
        public static SqlType ReadType(TdsReader r)
        {
            int tds = r.Byte();
            SqlType t;
            switch (tds)
            {
                case 0x30: t = SqlType.Create("tinyint"); break;
                case 0x32: t = SqlType.Create("bit"); break;
                case 0x34: t = SqlType.Create("smallint"); break;
                case 0x38: t = SqlType.Create("int"); break;
                case 0x7F: t = SqlType.Create("bigint"); break;
                case 0x3B: t = SqlType.Create("real"); break;
                case 0x3E: t = SqlType.Create("float"); break;
                case 0x3C: t = SqlType.Create("money"); break;
                case 0x7A: t = SqlType.Create("smallmoney"); break;
                case 0x3D: t = SqlType.Create("datetime"); break;
                case 0x3A: t = SqlType.Create("smalldatetime"); break;
                case 0x28: t = SqlType.Create("date"); break;
                case 0x26:
                    int n = r.Byte();
                    t = SqlType.Create(n == 1 ? "tinyint" : n == 2 ? "smallint" : n == 4 ? "int" : "bigint");
                    break;
                case 0x68: r.Byte(); t = SqlType.Create("bit"); break;
                case 0x6D: t = SqlType.Create(r.Byte() == 4 ? "real" : "float"); break;
                case 0x6E: t = SqlType.Create(r.Byte() == 4 ? "smallmoney" : "money"); break;
                case 0x6F: t = SqlType.Create(r.Byte() == 4 ? "smalldatetime" : "datetime"); break;
                case 0x24: r.Byte(); t = SqlType.Create("uniqueidentifier"); break;
                case 0x29: t = SqlType.Create("time", r.Byte()); break;
                case 0x2A: t = SqlType.Create("datetime2", r.Byte()); break;
                case 0x2B: t = SqlType.Create("datetimeoffset", r.Byte()); break;
                case 0x6A:
                case 0x6C:
                    r.Byte();
                    int p = r.Byte();
                    t = SqlType.Create(tds == 0x6A ? "decimal" : "numeric", p, r.Byte());
                    break;
                case 0xF1:
                    if (r.Byte() == 1)
                    {
                        r.Chars(r.Byte());
                        r.Chars(r.Byte());
                        r.Chars(r.UShort());
                    }
                    t = SqlType.Create("xml");
                    break;
                case 0x23:
                case 0x63:
                case 0x22:
                    r.Int();
                    if (tds != 0x22)
                    {
                        r.Bytes(5);
                    }
                    r.Chars(r.UShort());
                    t = SqlType.Create(tds == 0x23 ? "text" : tds == 0x63 ? "ntext" : "image");
                    break;
                default:
                    int len = r.UShort();
                    t = SqlType.Create(tds == 0xA7 ? "varchar" : tds == 0xAF ? "char" : tds == 0xE7 ? "nvarchar" : tds == 0xEF ? "nchar" : tds == 0xA5 ? "varbinary" : "binary");
                    if (t == null || (tds != 0xA5 && tds != 0xAD && tds != 0xA7 && tds != 0xAF && tds != 0xE7 && tds != 0xEF))
                    {
                        throw new SqlError(4816, 16, string.Format("Invalid column type from bcp client for colid {0}.", tds));
                    }
                    t.MaxLength = len == 0xFFFF ? -1 : len;
                    if (!t.IsBinary)
                    {
                        r.Bytes(5);
                    }
                    break;
            }
            t.Tds = (byte)tds;
            return t;
        }

        static byte[] ReadPlp(TdsReader r)
        {
            long total = r.Long();
            if (total == -1)
            {
                return null;
            }
            var ms = new MemoryStream();
            for (int n = r.Int(); n != 0; n = r.Int())
            {
                ms.Write(r.Bytes(n), 0, n);
            }
            return ms.ToArray();
        }

        public static object ReadValue(TdsReader r, SqlType t)
        {
            int fixedLen = t.Tds == 0x30 || t.Tds == 0x32 ? 1 : t.Tds == 0x34 ? 2 : t.Tds == 0x38 || t.Tds == 0x3B || t.Tds == 0x7A || t.Tds == 0x3A ? 4 : t.Tds == 0x7F || t.Tds == 0x3E || t.Tds == 0x3C || t.Tds == 0x3D ? 8 : 0;
            byte[] bytes;
            if (t.IsPlp || t.Tds == 0xF1)
            {
                bytes = ReadPlp(r);
            }
            else if (t.IsText)
            {
                int ptr = r.Byte();
                if (ptr == 0)
                {
                    return null;
                }
                r.Bytes(ptr + 8);
                bytes = r.Bytes(r.Int());
            }
            else if (t.IsChar || t.IsNChar || t.IsBinary)
            {
                int len = r.UShort();
                bytes = len == 0xFFFF ? null : r.Bytes(len);
            }
            else
            {
                int len = fixedLen > 0 ? fixedLen : r.Byte();
                if (len == 0)
                {
                    return null;
                }
                var vr = new TdsReader(r.Bytes(len));
                switch (t.Name)
                {
                    case "bit": return vr.Byte() != 0;
                    case "tinyint": return (byte)vr.Byte();
                    case "smallint": return (short)Le(vr, 2);
                    case "int": return (int)Le(vr, 4);
                    case "bigint": return Le(vr, 8);
                    case "real": return BitConverter.ToSingle(vr.Bytes(4), 0);
                    case "float": return BitConverter.ToDouble(vr.Bytes(8), 0);
                    case "money": return ((long)vr.Int() << 32 | (uint)vr.Int()) / 10000m;
                    case "smallmoney": return vr.Int() / 10000m;
                    case "datetime": return Base1900.AddDays(vr.Int()).AddTicks((long)(uint)vr.Int() * 100000 / 3);
                    case "smalldatetime": return Base1900.AddDays(vr.UShort()).AddMinutes(vr.UShort());
                    case "uniqueidentifier": return new Guid(vr.Bytes(16));
                    case "date": return new DateTime(Le(vr, 3) * TimeSpan.TicksPerDay);
                    case "time": return new TimeSpan(Le(vr, len) * (long)Math.Pow(10, 7 - t.Scale));
                    case "datetime2":
                    case "datetimeoffset":
                        int tl = SqlType.TimeLength(t.Scale);
                        long units = Le(vr, tl);
                        var value = new DateTime(Le(vr, 3) * TimeSpan.TicksPerDay + units * (long)Math.Pow(10, 7 - t.Scale));
                        return t.Name == "datetime2" ? (object)value : new DateTimeOffset(value, TimeSpan.Zero).ToOffset(TimeSpan.FromMinutes((short)vr.UShort()));
                    default:
                        bool positive = vr.Byte() == 1;
                        var mag = vr.Bytes(len - 1);
                        Array.Resize(ref mag, mag.Length + 1);
                        var d = (decimal)new BigInteger(mag) / (decimal)Math.Pow(10, t.Scale);
                        return positive ? d : -d;
                }
            }
            if (bytes == null)
            {
                return null;
            }
            return t.IsBinary ? bytes : (object)(t.IsChar ? SqlType.Ansi : Encoding.Unicode).GetString(bytes);
        }
    }
}
