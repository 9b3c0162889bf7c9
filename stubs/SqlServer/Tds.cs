// Stand-in for Microsoft SQL Server: the TDS 7.4 side (PRELOGIN, LOGIN7, SQL batch, RPC, attention)
// that the managed System.Data.SqlClient of Mono sends. One thread per connection; the statements
// run on SQLite through Engine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
    static class Program
    {
        static void Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: mono SqlServer.exe <port> <datadir> <schema.sql>");
                Environment.Exit(2);
            }
            Db.DataDir = Path.GetFullPath(args[1]);
            Db.SchemaFile = Path.GetFullPath(args[2]);
            Directory.CreateDirectory(Db.DataDir);
            Fn.Register();
            var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + args[0]);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => new Session(client).Run()) { IsBackground = true }.Start();
            }
        }
    }

    /// <summary>An RPC parameter as the client sent it.</summary>
    class Param
    {
        public string Name;
        public bool Output;
        public TT Type;
        public object Value;   // SQLite form: long, double, string, byte[] or DBNull
    }

    class Session : IOut
    {
        static int nextSpid = 51;
        readonly TcpClient tcp;
        Stream net;
        readonly MemoryStream buf = new MemoryStream();
        readonly BinaryWriter w;
        int packetSize = 4096, spid;
        byte packetId;
        long lastDone = -1;
        Engine engine;

        public Session(TcpClient c)
        {
            tcp = c;
            w = new BinaryWriter(buf, Encoding.Unicode);
            spid = Interlocked.Increment(ref nextSpid);
        }

        public void Run()
        {
            try
            {
                using (tcp)
                {
                    net = tcp.GetStream();
                    byte type;
                    byte[] m;
                    while ((m = Read(out type)) != null)
                    {
                        lastDone = -1;
                        switch (type)
                        {
                            case 0x12: PreLogin(); break;
                            case 0x10: Login(m); break;
                            case 0x01: Batch(m); break;
                            case 0x03: Rpc(m); break;
                            // An attention message is answered at once with a DONE carrying the
                            // attention-acknowledge bit (0x20), and nothing is cancelled. Run
                            // finishes and flushes each request before it reads the next message,
                            // so the request has already ended. SQL Server, in contrast, stops the
                            // request that is still running when an attention arrives.
                            case 0x06: Done(0xFD, 0x20, 0, 0); break;
                            default: Fail(new SqlErr(0, "TDS message type " + type + " is not supported.")); Done(0xFD, 2, 0, 0); break;
                        }
                        Flush();
                    }
                }
            }
            catch (IOException) { }
            catch (Exception e) { Console.Error.WriteLine(e); }
            finally { if (engine != null) engine.Close(); }
        }

        byte[] Read(out byte type)
        {
            var msg = new MemoryStream();
            var h = new byte[8];
            type = 0;
            while (true)
            {
                if (!ReadFull(h)) return null;
                type = h[0];
                var p = new byte[((h[2] << 8) | h[3]) - 8];
                if (!ReadFull(p)) return null;
                msg.Write(p, 0, p.Length);
                if ((h[1] & 1) != 0) return msg.ToArray();
            }
        }

        bool ReadFull(byte[] b)
        {
            for (int n = 0, r; n < b.Length; n += r)
                if ((r = net.Read(b, n, b.Length - n)) <= 0) return false;
            return true;
        }

        void Flush()
        {
            if (buf.Length == 0) return;
            byte[] data = buf.ToArray();
            int max = packetSize - 8, pos = 0;
            do
            {
                int n = Math.Min(max, data.Length - pos);
                var p = new byte[n + 8];
                p[0] = 4;
                p[1] = (byte)(pos + n >= data.Length ? 1 : 0);
                p[2] = (byte)((n + 8) >> 8); p[3] = (byte)(n + 8);
                p[4] = (byte)(spid >> 8); p[5] = (byte)spid;
                p[6] = ++packetId;
                Buffer.BlockCopy(data, pos, p, 8, n);
                net.Write(p, 0, p.Length);
                pos += n;
            } while (pos < data.Length);
            buf.SetLength(0);
        }

        // ---- login ----

        void PreLogin()
        {
            // VERSION, ENCRYPTION (not supported), INSTOPT, THREADID (empty), MARS (off)
            byte[][] opts = { new byte[] { 15, 0, 0x0F, 0xA0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
            byte[] ids = { 0, 1, 2, 3, 4 };
            int off = opts.Length * 5 + 1;
            for (int i = 0; i < opts.Length; i++)
            {
                w.Write(ids[i]); w.Write((byte)(off >> 8)); w.Write((byte)off); w.Write((byte)0); w.Write((byte)opts[i].Length);
                off += opts[i].Length;
            }
            w.Write((byte)0xFF);
            foreach (var o in opts) w.Write(o);
        }

        void Login(byte[] m)
        {
            int size = BitConverter.ToInt32(m, 8);
            int ib = BitConverter.ToUInt16(m, 68), cch = BitConverter.ToUInt16(m, 70);
            // The user name and password in LOGIN7 are never read, so any login that names an
            // openable database succeeds. SQL Server checks the credentials and refuses a bad
            // login with error 18456.
            string database = cch > 0 ? Encoding.Unicode.GetString(m, ib, cch * 2) : "master";
            try
            {
                engine = new Engine(Db.Get(database), this);
            }
            catch (Exception e)
            {
                Error(new SqlErr(4060, "Cannot open database \"" + database + "\" requested by the login. " + e.Message, 11));
                Done(0xFD, 2, 0, 0);
                return;
            }
            EnvChange(1, database, "master");
            int at = Begin(0xE3);                      // collation
            w.Write((byte)7); w.Write((byte)5); w.Write(Collation); w.Write((byte)0);
            End(at);
            at = Begin(0xAD);                          // LOGINACK
            w.Write((byte)1); w.Write(new byte[] { 0x74, 0, 0, 4 });
            BVarChar("Microsoft SQL Server");
            w.Write(new byte[] { 15, 0, 0x0F, 0xA0 });
            End(at);
            if (size >= 512 && size <= 32767)
            {
                EnvChange(4, size.ToString(), "4096");
            }
            Done(0xFD, 0, 0, 0);
            Flush();
            if (size >= 512 && size <= 32767) packetSize = size;
        }

        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        void EnvChange(byte type, string nv, string ov)
        {
            int at = Begin(0xE3);
            w.Write(type); BVarChar(nv); BVarChar(ov);
            End(at);
        }

        // ---- requests ----

        void Batch(byte[] m)
        {
            int h = BitConverter.ToInt32(m, 0);
            try
            {
                engine.RunBatch(Encoding.Unicode.GetString(m, h, m.Length - h));
                Final(0xFD);
            }
            catch (Exception e)
            {
                Fail(e);
                Done(0xFD, 2, 0, 0);
            }
        }

        /// <summary>Sends an error to the client; a fault of the stand-in itself is also logged.</summary>
        void Fail(Exception e)
        {
            if (!(e is SqlErr)) Console.Error.WriteLine(e);
            Error(e as SqlErr ?? new SqlErr(50000, "SQL stand-in: " + e.Message));
        }

        void Rpc(byte[] m)
        {
            int p = BitConverter.ToInt32(m, 0);
            string name;
            int len = BitConverter.ToUInt16(m, p); p += 2;
            if (len == 0xFFFF)
            {
                int id = BitConverter.ToUInt16(m, p); p += 2;
                // Of the numbered procedures, only id 10 gets a name (sp_executesql); any other id
                // becomes "#" plus the number and goes to engine.Call under that name. SQL Server
                // gives meaning to the other ids in the TDS range, such as sp_prepare or
                // sp_execute.
                name = id == 10 ? "sp_executesql" : "#" + id;
            }
            else
            {
                name = Encoding.Unicode.GetString(m, p, len * 2); p += len * 2;
            }
            p += 2;
            try
            {
                var ps = new List<Param>();
                while (p < m.Length)
                {
                    var a = new Param();
                    int n = m[p++];
                    a.Name = Encoding.Unicode.GetString(m, p, n * 2); p += n * 2;
                    a.Output = (m[p++] & 1) != 0;
                    a.Value = ReadValue(m, ref p, out a.Type);
                    ps.Add(a);
                }
                int status = engine.Call(name, ps);
                w.Write((byte)0x79); w.Write(status);
                for (int i = 0; i < ps.Count; i++)
                {
                    if (!ps[i].Output) continue;
                    w.Write((byte)0xAC); w.Write((ushort)i); BVarChar(ps[i].Name); w.Write((byte)1);
                    w.Write(0); w.Write((ushort)1);
                    TypeInfo(ps[i].Type);
                    Value(ps[i].Type, V.ToNet(ps[i].Value, ps[i].Type));
                }
                Done(0xFE, 0, 0, 0);
            }
            catch (Exception e)
            {
                Fail(e);
                Done(0xFE, 2, 0, 0);
            }
        }

        /// <summary>Reads one RPC parameter value of the types the client sends (INTN, BITN, FLTN, DATETIMN, (n)(var)char/binary, ntext).</summary>
        static object ReadValue(byte[] m, ref int p, out TT tt)
        {
            byte t = m[p++];
            int len;
            switch (t)
            {
                case 0x26: case 0x68: case 0x6D: case 0x6F:
                    {
                        int max = m[p++];
                        len = m[p++];
                        p += len;
                        tt = t == 0x68 ? TT.Bit : t == 0x6D ? TT.Float : t == 0x6F ? TT.DateTime : max == 8 ? TT.BigInt : TT.Int;
                        int s = p - len;
                        if (len == 0) return DBNull.Value;
                        if (t == 0x6D) return len == 4 ? BitConverter.ToSingle(m, s) : BitConverter.ToDouble(m, s);
                        if (t == 0x6F)
                            return V.Fmt(new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(m, s)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(m, s + 4) * 10 / 3.0)));
                        return len == 1 ? m[s] : len == 2 ? BitConverter.ToInt16(m, s) : len == 4 ? BitConverter.ToInt32(m, s) : BitConverter.ToInt64(m, s);
                    }
                case 0xA5: case 0xAD: case 0xA7: case 0xAF: case 0xE7: case 0xEF:
                    {
                        int max = BitConverter.ToUInt16(m, p);
                        p += 2;
                        bool chars = t == 0xA7 || t == 0xAF || t == 0xE7 || t == 0xEF;
                        if (chars) p += 5;
                        tt = chars ? TT.NVarChar : TT.VarBinary;
                        var data = new MemoryStream();
                        if (max == 0xFFFF)
                        {
                            ulong total = BitConverter.ToUInt64(m, p);
                            p += 8;
                            if (total == ulong.MaxValue) return DBNull.Value;
                            for (int c; (c = BitConverter.ToInt32(m, p)) != 0; p += c) { p += 4; data.Write(m, p, c); }
                            p += 4;
                        }
                        else
                        {
                            len = BitConverter.ToUInt16(m, p);
                            p += 2;
                            if (len == 0xFFFF) return DBNull.Value;
                            data.Write(m, p, len);
                            p += len;
                        }
                        return Text(t, data.ToArray());
                    }
                case 0x63:
                    p += 9;
                    tt = TT.NVarChar;
                    len = BitConverter.ToInt32(m, p);
                    p += 4;
                    if (len == -1) return DBNull.Value;
                    p += len;
                    return V.NormText(Encoding.Unicode.GetString(m, p - len, len));
            }
            throw new SqlErr(0, "Parameter type 0x" + t.ToString("X2") + " is not supported by the stand-in.");
        }

        static object Text(byte t, byte[] data)
        {
            if (t == 0xE7 || t == 0xEF) return V.NormText(Encoding.Unicode.GetString(data));
            if (t == 0xA7 || t == 0xAF) return V.NormText(Encoding.GetEncoding(28591).GetString(data));
            return data;
        }

        // ---- tokens ----

        int Begin(byte token)
        {
            w.Write(token);
            w.Write((ushort)0);
            return (int)buf.Position;
        }

        void End(int at)
        {
            long now = buf.Position;
            buf.Position = at - 2;
            w.Write((ushort)(now - at));
            buf.Position = now;
        }

        void BVarChar(string s)
        {
            w.Write((byte)s.Length);
            w.Write(Encoding.Unicode.GetBytes(s));
        }

        void Done(byte token, ushort status, ushort cmd, long count)
        {
            w.Write(token);
            lastDone = buf.Position;
            w.Write(status); w.Write(cmd); w.Write(count);
        }

        /// <summary>Ends a reply: the last DONE loses its MORE bit, or a final DONE is added.</summary>
        void Final(byte token)
        {
            if (lastDone < 0) { Done(token, 0, 0, 0); return; }
            long now = buf.Position;
            buf.Position = lastDone;
            var b = new byte[2];
            buf.Read(b, 0, 2);
            buf.Position = lastDone;
            w.Write((ushort)(BitConverter.ToUInt16(b, 0) & ~1));
            buf.Position = now;
        }

        public void Done(bool inProc, ushort cmd, long count)
        {
            Done(inProc ? (byte)0xFF : (byte)0xFD, (ushort)(count >= 0 ? 0x11 : 0x01), cmd, Math.Max(count, 0));
        }

        public void Error(SqlErr e)
        {
            int at = Begin(0xAA);
            w.Write(e.Number); w.Write((byte)1); w.Write(e.Class);
            w.Write((ushort)e.Message.Length); w.Write(Encoding.Unicode.GetBytes(e.Message));
            BVarChar("standin"); BVarChar(e.Proc ?? ""); w.Write(1);
            End(at);
        }

        public void Rows(Result r)
        {
            w.Write((byte)0x81); w.Write((ushort)r.Types.Length);
            for (int i = 0; i < r.Types.Length; i++)
            {
                w.Write(0); w.Write((ushort)1);
                TypeInfo(r.Types[i]);
                BVarChar(r.Names[i]);
            }
            foreach (object[] row in r.Rows)
            {
                w.Write((byte)0xD1);
                for (int i = 0; i < row.Length; i++) Value(r.Types[i], row[i]);
            }
        }

        void TypeInfo(TT t)
        {
            switch (t)
            {
                case TT.Int: w.Write((byte)0x26); w.Write((byte)4); break;
                case TT.BigInt: w.Write((byte)0x26); w.Write((byte)8); break;
                case TT.Bit: w.Write((byte)0x68); w.Write((byte)1); break;
                case TT.Float: w.Write((byte)0x6D); w.Write((byte)8); break;
                case TT.DateTime: w.Write((byte)0x6F); w.Write((byte)8); break;
                case TT.VarBinary: w.Write((byte)0xA5); w.Write((ushort)0xFFFF); break;
                default: w.Write((byte)0xE7); w.Write((ushort)0xFFFF); w.Write(Collation); break;
            }
        }

        /// <summary>Writes one value (already converted by V.ToNet to the column's .NET type).</summary>
        void Value(TT t, object v)
        {
            if (v == null)
            {
                if (t == TT.NVarChar || t == TT.VarBinary) w.Write(ulong.MaxValue); else w.Write((byte)0);
                return;
            }
            switch (t)
            {
                case TT.Int: w.Write((byte)4); w.Write((int)v); break;
                case TT.BigInt: w.Write((byte)8); w.Write((long)v); break;
                case TT.Bit: w.Write((byte)1); w.Write((bool)v ? (byte)1 : (byte)0); break;
                case TT.Float: w.Write((byte)8); w.Write((double)v); break;
                case TT.DateTime:
                    {
                        var d = (DateTime)v;
                        var day = new DateTime(1900, 1, 1);
                        w.Write((byte)8);
                        w.Write((int)(d.Date - day).TotalDays);
                        w.Write((uint)Math.Round((d - d.Date).TotalMilliseconds * 0.3));
                        break;
                    }
                default:
                    {
                        byte[] b = v as byte[] ?? Encoding.Unicode.GetBytes((string)v);
                        w.Write((ulong)b.Length);
                        if (b.Length > 0) { w.Write(b.Length); w.Write(b); }
                        w.Write(0);
                        break;
                    }
            }
        }
    }
}
