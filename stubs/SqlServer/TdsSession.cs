// Stand-in for Microsoft SQL Server: one client connection (pre-login, login, batches, transactions, bulk load).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
    internal sealed class TdsSession : IOutput
    {
        static int _spids = 50;
        static long _tranIds;

        readonly Server _server;
        readonly TcpClient _client;
        readonly Stream _stream;
        readonly Session _s = new Session();
        readonly Engine _engine;
        readonly TdsWriter _w = new TdsWriter();
        int _packetSize = 4096;
        byte _packetId;

        public TdsSession(Server server, TcpClient client)
        {
            _server = server;
            _client = client;
            _stream = client.GetStream();
            _s.Spid = Interlocked.Increment(ref _spids);
            _engine = new Engine(server, _s);
        }

        public void Run()
        {
            try
            {
                byte type, status;
                byte[] data;
                while (ReadMessage(out type, out status, out data))
                {
                    lock (_server.Lock)
                    {
                        if ((status & 0x18) != 0 && _s.User != null)
                        {
                            _s.Db = _server.Find(_s.LoginDb) ?? _server.Databases[0];
                            _s.FmtOnly = false;
                            _s.IdentityInsert = null;
                            if ((status & 0x10) == 0)
                            {
                                _engine.Rollback();
                            }
                        }
                        if (!Handle(type, data))
                        {
                            break;
                        }
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("[{0}] connection closed: {1}", _s.Spid, e);
            }
            finally
            {
                lock (_server.Lock)
                {
                    _engine.Rollback();
                }
                _client.Close();
            }
        }

        byte[] ReadExact(int n)
        {
            var b = new byte[n];
            for (int got = 0; got < n;)
            {
                int r = _stream.Read(b, got, n - got);
                if (r <= 0)
                {
                    return null;
                }
                got += r;
            }
            return b;
        }

        bool ReadMessage(out byte type, out byte status, out byte[] data)
        {
            var ms = new MemoryStream();
            type = status = 0;
            data = null;
            for (bool first = true; ; first = false)
            {
                var h = ReadExact(8);
                var body = h == null ? null : ReadExact(((h[2] << 8) | h[3]) - 8);
                if (body == null)
                {
                    return false;
                }
                if (h[0] == 6 || first)
                {
                    type = h[0];
                    status = h[1];
                    ms.SetLength(0);
                }
                ms.Write(body, 0, body.Length);
                if ((h[1] & 1) != 0 || type == 6)
                {
                    data = ms.ToArray();
                    return true;
                }
            }
        }

        void Send()
        {
            Send(_w.Finish());
        }

        void Send(byte[] b)
        {
            int off = 0;
            do
            {
                int n = Math.Min(_packetSize - 8, b.Length - off);
                var h = new byte[] { 4, (byte)(off + n >= b.Length ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), (byte)(_s.Spid >> 8), (byte)_s.Spid, ++_packetId, 0 };
                _stream.Write(h, 0, 8);
                _stream.Write(b, off, n);
                off += n;
            }
            while (off < b.Length);
            _stream.Flush();
        }

        bool Handle(byte type, byte[] data)
        {
            switch (type)
            {
                case 0x12:
                    PreLogin();
                    return true;
                case 0x10:
                    return Login(data);
            }
            if (_s.User == null)
            {
                return false;
            }
            var r = new TdsReader(data);
            try
            {
                switch (type)
                {
                    case 0x01:
                        r.Pos = r.Int();
                        var sql = Encoding.Unicode.GetString(data, r.Pos, data.Length - r.Pos);
                        if (_server.Trace)
                        {
                            Console.Error.WriteLine("[{0}] {1}", _s.Spid, sql);
                        }
                        _engine.Execute(sql, this);
                        break;
                    case 0x07:
                        BulkLoad(r);
                        break;
                    case 0x0E:
                        r.Pos = r.Int();
                        Transaction(r.UShort());
                        break;
                    case 0x06:
                        if (_server.Trace)
                        {
                            Console.Error.WriteLine("[{0}] attention", _s.Spid);
                        }
                        _w.Done(0x20, 0);
                        break;
                    default:
                        throw new SqlError(2812, 16, "Could not find stored procedure: the stand-in server answers SQL batches only.");
                }
            }
            catch (SqlError e)
            {
                Error(e);
            }
            catch (Exception e) when (!(e is IOException))
            {
                Error(new SqlError(50000, 16, "Stand-in server error: " + e.Message));
            }
            Send();
            return true;
        }

        void PreLogin()
        {
            // VERSION 13.0.4001, ENCRYPTION NOT_SUP, INSTOPT ok, THREADID, MARS off
            var options = new[] { new byte[] { 13, 0, 0x0F, 0xA1, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                _w.Byte(i);
                _w.Byte(offset >> 8);
                _w.Byte(offset);
                _w.Byte(0);
                _w.Byte(options[i].Length);
                offset += options[i].Length;
            }
            _w.Byte(0xFF);
            foreach (var o in options)
            {
                _w.Bytes(o);
            }
            Send(_w.Take());
        }

        bool Login(byte[] d)
        {
            var r = new TdsReader(d);
            Func<int, string> field = at =>
            {
                r.Pos = at;
                int off = r.UShort(), len = r.UShort();
                return Encoding.Unicode.GetString(d, off, len * 2);
            };
            r.Pos = 8;
            int packetSize = r.Int();
            bool integrated = (d[25] & 0x80) != 0;
            string user = field(40);
            r.Pos = 44;
            int pOff = r.UShort(), pLen = r.UShort();
            var pw = new byte[pLen * 2];
            for (int i = 0; i < pw.Length; i++)
            {
                int x = d[pOff + i] ^ 0xA5;
                pw[i] = (byte)((x << 4) | (x >> 4));
            }
            string password = Encoding.Unicode.GetString(pw);
            string dbName = field(68);
            dbName = dbName == "" ? "master" : dbName;
            var db = _server.Find(dbName);
            bool ok = false;
            if (integrated)
            {
                _w.Message(0xAA, 18452, 14, "Login failed. The login is from an untrusted domain and cannot be used with Integrated authentication.");
            }
            else if (!user.Equals("sa", StringComparison.OrdinalIgnoreCase) || password != _server.SaPassword)
            {
                _w.Message(0xAA, 18456, 14, string.Format("Login failed for user '{0}'.", user));
            }
            else if (db == null)
            {
                _w.Message(0xAA, 4060, 11, string.Format("Cannot open database \"{0}\" requested by the login. The login failed.", dbName));
                _w.Message(0xAA, 18456, 14, string.Format("Login failed for user '{0}'.", user));
            }
            else
            {
                ok = true;
            }
            if (!ok)
            {
                _w.Done(0x02, 0);
                Send();
                return false;
            }
            _s.User = user;
            _s.Db = db;
            _s.LoginDb = db.Name;
            _w.EnvChange(1, db.Name, "master");
            _w.Message(0xAB, 5701, 0, string.Format("Changed database context to '{0}'.", db.Name));
            _w.EnvChange(7, SqlType.Collation, new byte[0]);
            _w.EnvChange(2, "us_english", "");
            _w.Message(0xAB, 5703, 0, "Changed language setting to us_english.");
            var name = "Microsoft SQL Server";
            _w.Byte(0xAD);
            _w.Short(1 + 4 + 1 + name.Length * 2 + 4);
            _w.Byte(1);
            _w.Bytes(new[] { d[7], d[6], d[5], d[4] });
            _w.BVarChar(name);
            _w.Bytes(new byte[] { 13, 0, 0x0F, 0xA1 });
            _packetSize = Math.Max(512, Math.Min(packetSize == 0 ? 4096 : packetSize, 32767));
            _w.EnvChange(4, _packetSize.ToString(), "4096");
            _w.Done(0, 0);
            Send();
            return true;
        }

        void Transaction(int request)
        {
            var id = BitConverter.GetBytes(_s.TranId);
            switch (request)
            {
                case 5:
                    if (_s.Undo == null)
                    {
                        _s.Undo = new List<Tuple<Table, object[]>>();
                        _s.TranId = Interlocked.Increment(ref _tranIds);
                    }
                    _w.EnvChange(8, BitConverter.GetBytes(_s.TranId), new byte[0]);
                    break;
                case 7:
                case 8:
                    if (_s.Undo == null)
                    {
                        throw new SqlError(request == 7 ? 3902 : 3903, 16, request == 7 ? "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION." : "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
                    }
                    if (request == 8)
                    {
                        _engine.Rollback();
                    }
                    _s.Undo = null;
                    _w.EnvChange(request == 7 ? 9 : 10, new byte[0], id);
                    break;
                default:
                    throw new SqlError(8525, 16, "Distributed transactions are not supported by the stand-in server.");
            }
            _w.Done(0, 0);
        }

        void BulkLoad(TdsReader r)
        {
            var names = new List<string>();
            var types = new List<SqlType>();
            var rows = new List<object[]>();
            while (r.More)
            {
                int token = r.Byte();
                if (token == 0x81)
                {
                    int n = r.UShort();
                    for (int i = 0; i < n; i++)
                    {
                        r.Int();
                        r.UShort();
                        types.Add(TdsValues.ReadType(r));
                        names.Add(r.Chars(r.Byte()));
                    }
                }
                else if (token == 0xD1)
                {
                    rows.Add(types.Select(t => TdsValues.ReadValue(r, t)).ToArray());
                }
                else
                {
                    break;
                }
            }
            _w.Done(0x10, _engine.BulkInsert(names, rows), 0xC3);
        }

        public void Result(Relation rel, bool withRows)
        {
            TdsValues.WriteColumns(_w, rel.Cols);
            if (withRows)
            {
                foreach (var row in rel.Rows)
                {
                    _w.Byte(0xD1);
                    for (int i = 0; i < rel.Cols.Count; i++)
                    {
                        TdsValues.WriteValue(_w, rel.Cols[i].Type, row[i], rel.Cols[i].Nullable);
                    }
                }
            }
            _w.Done(withRows ? 0x11 : 0x01, withRows ? rel.Rows.Count : 0, 0xC1);
        }

        public void Done(long? count)
        {
            _w.Done(count != null ? 0x11 : 0x01, count ?? 0, count != null ? 0xC3 : 0);
        }

        public void DatabaseChanged(string oldName, string newName)
        {
            _w.EnvChange(1, newName, oldName);
            _w.Message(0xAB, 5701, 0, string.Format("Changed database context to '{0}'.", newName));
        }

        void Error(SqlError e)
        {
            for (var x = e; x != null; x = x.Next)
            {
                _w.Message(0xAA, x.Number, x.Class, x.Message);
            }
            _w.Done(0x03, 0);
            if (_server.Trace)
            {
                Console.Error.WriteLine("[{0}] error {1}: {2}", _s.Spid, e.Number, e.Message);
            }
        }
    }
}
