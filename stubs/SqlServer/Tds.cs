// SQL Server stand-in (stubs/): the TDS side. Not SQL Server: a TDS 7.4 server, enough for System.Data.SqlClient:
// PRELOGIN (no encryption), LOGIN7 (any login), SQL batch, RPC sp_executesql with typed parameters, transaction
// manager requests, attention and the reset of pooled connections. Each request is run by the connection's Session.
using System.Buffers.Binary;
using System.Globalization;
using System.Net.Sockets;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn;

public sealed class TdsConnection
{
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };   // Latin1_General_CI_AS; text goes as UTF-16
    static readonly DateTime Epoch1900 = new(1900, 1, 1);
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    const int DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttn = 0x20;
    const byte Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;
    readonly NetworkStream net;
    readonly Session session;
    readonly MemoryStream buf = new();
    readonly BinaryWriter w;
    int packetSize = 4096;
    byte packetId;
    long tranId;
    readonly byte[] tranDesc = new byte[8];

    public TdsConnection(TcpClient client, Session session)
    {
        client.NoDelay = true;
        net = client.GetStream();
        this.session = session;
        w = new BinaryWriter(buf);
    }

    /// <summary>Serves requests until the client closes the connection.</summary>
    public void Run()
    {
        while (true)
        {
            var (type, status, data) = ReadMessage();
            if (data == null) return;
            if ((status & 0x08) != 0)   // RESETCONNECTION of a pooled connection
            {
                session.Reset();
                Env(18, new byte[1], new byte[1]);
            }
            switch (type)
            {
                case 18: PreLogin(); break;
                case 16: Login(data); break;
                case 1: Batch(data); break;
                case 3: Rpc(data); break;
                case 14: TransactionRequest(data); break;
                // An attention message is read only after the reply to the previous request has
                // gone out, so it cancels nothing and is just answered with a DONE carrying the
                // attention bit, whereas SQL Server stops the request still running.
                case 6: DoneToken(Done, DoneAttn, 0, 0); break;
                default: Fail(new SqlError("unsupported TDS message type " + type), null, Done); break;
            }
            Send();
        }
    }

    (int, int, byte[]) ReadMessage()
    {
        var msg = new MemoryStream();
        var head = new byte[8];
        int type = 0, status = -1;
        while (true)
        {
            if (net.ReadAtLeast(head, 8, false) < 8) return (0, 0, null);
            var body = new byte[BinaryPrimitives.ReadUInt16BigEndian(head.AsSpan(2)) - 8];
            if (net.ReadAtLeast(body, body.Length, false) < body.Length) return (0, 0, null);
            if (status < 0) { type = head[0]; status = head[1]; }
            msg.Write(body);
            if ((head[1] & 0x01) != 0) return (type, status, msg.ToArray());
        }
    }

    /// <summary>Sends what was written as one reply message, in packets of the negotiated size.</summary>
    void Send()
    {
        w.Flush();
        if (buf.Length == 0) return;
        var data = buf.ToArray();
        buf.SetLength(0);
        for (int off = 0; off < data.Length;)
        {
            int n = Math.Min(packetSize - 8, data.Length - off);
            var pkt = new byte[n + 8];
            pkt[0] = 4;
            pkt[1] = (byte)(off + n == data.Length ? 1 : 0);
            BinaryPrimitives.WriteUInt16BigEndian(pkt.AsSpan(2), (ushort)pkt.Length);
            pkt[5] = 51;
            pkt[6] = ++packetId;
            Array.Copy(data, off, pkt, 8, n);
            net.Write(pkt);
            off += n;
        }
    }

    /// <summary>
    /// Offers no encryption (2) and no MARS, so the whole session, login included, goes
    /// unencrypted, whereas SQL Server can encrypt the connection.
    /// </summary>
    void PreLogin()
    {
        // VERSION, ENCRYPTION (2 = not supported), INSTOPT, THREADID, MARS (off)
        var opts = new (byte, byte[])[] { (0, new byte[] { 12, 0, 7, 0xD0, 0, 0 }), (1, new byte[] { 2 }), (2, new byte[] { 0 }), (3, Array.Empty<byte>()), (4, new byte[] { 0 }) };
        int off = opts.Length * 5 + 1;
        foreach (var (tok, val) in opts)
        {
            w.Write(tok);
            w.Write(BinaryPrimitives.ReverseEndianness((ushort)off));
            w.Write(BinaryPrimitives.ReverseEndianness((ushort)val.Length));
            off += val.Length;
        }
        w.Write((byte)0xFF);
        foreach (var (_, val) in opts) w.Write(val);
    }

    /// <summary>
    /// Reads only the packet size at offset 8 and the database name; user name and password are
    /// never checked, so any login succeeds and any database name is just echoed back, whereas SQL
    /// Server refuses a wrong login or an unknown database.
    /// </summary>
    void Login(byte[] d)
    {
        int size = BitConverter.ToInt32(d, 8);
        string db = Encoding.Unicode.GetString(d, BitConverter.ToUInt16(d, 68), BitConverter.ToUInt16(d, 70) * 2);
        Env(1, BVar(db == "" ? "master" : db), BVar("master"));
        Env(7, BBytes(Collation), new byte[1]);
        Token(0xAD, t =>   // LOGINACK: SQL interface, TDS 7.4, program name and version
        {
            t.Write((byte)1);
            t.Write(new byte[] { 0x74, 0, 0, 4 });
            t.Write(BVar("SqlServerStandIn"));
            t.Write(new byte[] { 12, 0, 7, 0xD0 });
        });
        int newSize = size == 0 ? 4096 : Math.Clamp(size, 512, 32767);
        Env(4, BVar(newSize.ToString(Inv)), BVar(packetSize.ToString(Inv)));
        DoneToken(Done, 0, 0, 0);
        Send();
        packetSize = newSize;
    }

    void Batch(byte[] d)
    {
        int start = BitConverter.ToInt32(d, 0);   // past ALL_HEADERS
        Execute(Encoding.Unicode.GetString(d, start, d.Length - start), new List<Param>(), false);
    }

    void Rpc(byte[] d)
    {
        string sql;
        var ps = new List<Param>();
        try
        {
            var r = new Reader(d, BitConverter.ToInt32(d, 0));
            int nameLen = r.U16();
            string proc = nameLen == 0xFFFF ? (r.U16() == 10 ? "sp_executesql" : "") : r.Str(nameLen);
            // Any procedure other than sp_executesql gets error 2812, which SQL Server raises only
            // for a procedure that does not exist.
            if (!proc.Split('.').Last().Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
                throw new SqlError("Could not find stored procedure '" + proc + "'.", 2812);
            r.U16();   // option flags
            while (r.More && r.Peek() is not (0x80 or 0xFE or 0xFF)) ps.Add(ReadParam(r));   // only the first RPC of a batch
            sql = ps.Count > 0 ? ps[0].Value as string : null;
            if (sql == null) throw new SqlError("sp_executesql needs a statement", 214);
        }
        catch (Exception e)
        {
            Fail(e, null, DoneProc);
            return;
        }
        // first the statement, then its declaration string; the rest are the named parameters
        Execute(sql, ps.Skip(2).ToList(), true);
    }

    void Execute(string sql, List<Param> ps, bool rpc)
    {
        bool wasTx = session.InTransaction;
        long start = buf.Length;
        try
        {
            var results = session.Execute(sql, ps);
            TranEnv(wasTx, 9);
            for (int i = 0; i < results.Count; i++)
            {
                var r = results[i];
                bool rows = r.Columns is { Count: > 0 };
                if (rows) Rows(r);
                long count = rows ? r.Rows.Count : r.RowCount;
                int status = (rpc || i < results.Count - 1 ? DoneMore : 0) | (count >= 0 ? DoneCount : 0);
                DoneToken(rpc ? DoneInProc : Done, status, rows ? 0xC1 : 0, Math.Max(count, 0));
            }
            if (rpc)
            {
                w.Write((byte)0x79);   // RETURNSTATUS 0
                w.Write(0);
                DoneToken(DoneProc, 0, 0xE0, 0);
            }
            else if (results.Count == 0) DoneToken(Done, 0, 0, 0);
        }
        catch (Exception e)
        {
            w.Flush();
            buf.SetLength(start);
            TranEnv(wasTx, 10);
            Fail(e, sql, rpc ? DoneProc : Done);
        }
    }

    /// <summary>ENVCHANGE for a transaction that a batch began or ended.</summary>
    void TranEnv(bool wasTx, byte endType)
    {
        bool inTx = session.InTransaction;
        if (!wasTx && inTx) BeginEnv();
        else if (wasTx && !inTx) Env(endType, new byte[1], BBytes(tranDesc));
    }

    void BeginEnv()
    {
        BitConverter.TryWriteBytes(tranDesc, ++tranId);
        Env(8, BBytes(tranDesc), new byte[1]);
    }

    void TransactionRequest(byte[] d)
    {
        var r = new Reader(d, BitConverter.ToInt32(d, 0));
        int req = r.U16();
        try
        {
            switch (req)
            {
                case 5:   // TM_BEGIN_XACT
                    session.Begin();
                    BeginEnv();
                    break;
                case 7:   // TM_COMMIT_XACT
                case 8:   // TM_ROLLBACK_XACT
                    var name = r.Bytes(r.U8());
                    // A rollback to a named savepoint fails here, whereas SQL Server rolls back to
                    // that savepoint.
                    if (req == 8 && name.Length > 0) throw new SqlError("savepoints are not supported");
                    bool beginAgain = r.More && (r.U8() & 0x01) != 0;
                    if (req == 7) session.Commit(); else session.Rollback();
                    Env((byte)(req == 7 ? 9 : 10), new byte[1], BBytes(tranDesc));
                    if (beginAgain)
                    {
                        session.Begin();
                        BeginEnv();
                    }
                    break;
                default:
                    throw new SqlError("unsupported transaction manager request " + req);
            }
            DoneToken(Done, 0, 0, 0);
        }
        catch (Exception e)
        {
            Fail(e, null, Done);
        }
    }

    void Rows(Result r)
    {
        var cols = r.Columns;
        // The column type comes from the lengths of the values in this one result, so the same
        // column can be nvarchar(4000) in one result and nvarchar(max) in the next, whereas SQL
        // Server takes it from the column's declared type.
        var max = new bool[cols.Count];   // nvarchar(max) where a value is longer than nvarchar(4000)
        for (int c = 0; c < cols.Count; c++)
            max[c] = cols[c].Type == SqlType.NVarChar && r.Rows.Any(row => row[c] is string s && s.Length > 4000);
        w.Write((byte)0x81);
        w.Write((ushort)cols.Count);
        for (int c = 0; c < cols.Count; c++)
        {
            w.Write(0);            // user type
            w.Write((ushort)1);    // nullable
            TypeInfo(cols[c], max[c]);
            w.Write(BVar(cols[c].Name ?? ""));
        }
        foreach (var row in r.Rows)
        {
            w.Write((byte)0xD1);
            for (int c = 0; c < cols.Count; c++) Value(cols[c], max[c], row[c]);
        }
    }

    void TypeInfo(Column c, bool max)
    {
        switch (c.Type)
        {
            case SqlType.Int: w.Write(new byte[] { 0x26, 4 }); break;
            case SqlType.BigInt: w.Write(new byte[] { 0x26, 8 }); break;
            case SqlType.Decimal: w.Write(new byte[] { 0x6A, (byte)DecLen(c.Precision), c.Precision, c.Scale }); break;
            case SqlType.NVarChar: w.Write((byte)0xE7); w.Write((ushort)(max ? 0xFFFF : 8000)); w.Write(Collation); break;
            case SqlType.DateTime: w.Write(new byte[] { 0x6F, 8 }); break;
            case SqlType.Bit: w.Write(new byte[] { 0x68, 1 }); break;
            case SqlType.Float: w.Write(new byte[] { 0x6D, 8 }); break;
        }
    }

    void Value(Column c, bool max, object v)
    {
        if (v == null || v is DBNull)
        {
            if (c.Type != SqlType.NVarChar) w.Write((byte)0);
            else if (max) w.Write(ulong.MaxValue);
            else w.Write((ushort)0xFFFF);
            return;
        }
        switch (c.Type)
        {
            case SqlType.Int: w.Write((byte)4); w.Write(Convert.ToInt32(v, Inv)); break;
            case SqlType.BigInt: w.Write((byte)8); w.Write(Convert.ToInt64(v, Inv)); break;
            case SqlType.Decimal: Dec(Convert.ToDecimal(v, Inv), c.Precision, c.Scale); break;
            case SqlType.Float: w.Write((byte)8); w.Write(Convert.ToDouble(v, Inv)); break;
            case SqlType.Bit: w.Write((byte)1); w.Write((byte)((v is bool b ? b : Convert.ToDecimal(v, Inv) != 0) ? 1 : 0)); break;
            case SqlType.DateTime:
                var dt = v is DateTime x ? x : DateTime.Parse(Convert.ToString(v, Inv), Inv);
                int days = (dt.Date - Epoch1900).Days;
                long ticks = (dt.TimeOfDay.Ticks * 3 + 50000) / 100000;   // 1/300 s
                if (ticks >= 300L * 86400) { days++; ticks = 0; }
                w.Write((byte)8); w.Write(days); w.Write((uint)ticks);
                break;
            case SqlType.NVarChar:
                var s = Encoding.Unicode.GetBytes(v is DateTime y ? y.ToString("yyyy-MM-dd HH:mm:ss.fff", Inv) : Convert.ToString(v, Inv));
                if (!max) { w.Write((ushort)s.Length); w.Write(s); break; }
                w.Write((ulong)s.Length);   // PLP: total length, one chunk, terminator
                if (s.Length > 0) { w.Write(s.Length); w.Write(s); }
                w.Write(0);
                break;
        }
    }

    static int DecLen(int precision) => precision <= 9 ? 5 : precision <= 19 ? 9 : precision <= 28 ? 13 : 17;

    void Dec(decimal v, byte precision, byte scale)
    {
        var r = Math.Round(v, Math.Min((int)scale, 28), MidpointRounding.AwayFromZero);
        var bits = decimal.GetBits(r);
        var m = ((BigInteger)(uint)bits[2] << 64 | (BigInteger)(uint)bits[1] << 32 | (uint)bits[0])
            * BigInteger.Pow(10, scale - ((bits[3] >> 16) & 0xFF));
        var mag = m.ToByteArray(true);
        int len = Math.Max(DecLen(precision), mag.Length <= 4 ? 5 : mag.Length <= 8 ? 9 : mag.Length <= 12 ? 13 : 17);
        w.Write((byte)len);
        w.Write((byte)(r < 0 ? 0 : 1));
        w.Write(mag);
        w.Write(new byte[len - 1 - mag.Length]);
    }

    void Fail(Exception e, string sql, byte doneToken)
    {
        int number = e is SqlError se ? se.Number : 50000;
        Console.Error.WriteLine("error " + number + ": " + (e is SqlError ? "" : e.GetType().Name + ": ") + e.Message + (sql != null ? " | " + sql : ""));
        Token(0xAA, t =>
        {
            t.Write(number);
            t.Write((byte)1);    // state
            t.Write((byte)16);   // class
            t.Write((ushort)e.Message.Length);
            t.Write(Encoding.Unicode.GetBytes(e.Message));
            t.Write(BVar("127.0.0.1"));
            t.Write(BVar(""));
            t.Write(1);          // line
        });
        DoneToken(doneToken, DoneError, 0, 0);
    }

    void DoneToken(byte token, int status, int curCmd, long count)
    {
        w.Write(token);
        w.Write((ushort)status);
        w.Write((ushort)curCmd);
        w.Write(count);
    }

    void Token(byte token, Action<BinaryWriter> body)
    {
        var m = new MemoryStream();
        var t = new BinaryWriter(m);
        body(t);
        t.Flush();
        w.Write(token);
        w.Write((ushort)m.Length);
        w.Write(m.ToArray());
    }

    void Env(byte type, byte[] newValue, byte[] oldValue) => Token(0xE3, t => { t.Write(type); t.Write(newValue); t.Write(oldValue); });
    static byte[] BVar(string s) => [(byte)s.Length, .. Encoding.Unicode.GetBytes(s)];
    static byte[] BBytes(byte[] b) => [(byte)b.Length, .. b];

    /// <summary>One RPC parameter: name, status, TYPE_INFO, value.</summary>
    static Param ReadParam(Reader r)
    {
        var p = new Param { Name = r.Str(r.U8()) };
        r.U8();   // status flags
        int t = r.U8(), scale = 0;
        bool plp = false;
        // fixed-length types read as their nullable twins, with the value's length given
        int fixedLen = t switch { 0x30 or 0x32 => 1, 0x34 => 2, 0x38 or 0x3B or 0x7A or 0x3A => 4, 0x7F or 0x3E or 0x3C or 0x3D => 8, _ => 0 };
        if (fixedLen > 0) t = t switch { 0x32 => 0x68, 0x3B or 0x3E => 0x6D, 0x7A or 0x3C => 0x6E, 0x3A or 0x3D => 0x6F, _ => 0x26 };
        else if (t == 0x1F) return p;   // NULL type
        else if (t is 0x26 or 0x68 or 0x6D or 0x6E or 0x6F or 0x24) r.U8();
        else if (t is 0x6A or 0x6C or 0x37 or 0x3F) { r.U8(); r.U8(); scale = r.U8(); }
        else if (t is 0x29 or 0x2A or 0x2B) scale = r.U8();
        else if (t is 0xA5 or 0xAD or 0xA7 or 0xAF or 0xE7 or 0xEF) { plp = r.U16() == 0xFFFF; if (t is not (0xA5 or 0xAD)) r.Bytes(5); }
        else if (t is 0x22 or 0x23 or 0x63) { r.I32(); if (t != 0x22) r.Bytes(5); }
        else if (t != 0x28) throw new SqlError("unsupported parameter type 0x" + t.ToString("X2"));

        byte[] b;
        if (fixedLen > 0) b = r.Bytes(fixedLen);
        else if (plp) b = r.Plp();
        else if (t is 0xA5 or 0xAD or 0xA7 or 0xAF or 0xE7 or 0xEF) { int n = r.U16(); b = n == 0xFFFF ? null : r.Bytes(n); }
        else if (t is 0x22 or 0x23 or 0x63) { int n = r.I32(); b = n < 0 ? null : r.Bytes(n); }
        else { int n = r.U8(); b = n == 0 ? null : r.Bytes(n); }

        void Set(SqlType type, object value) { p.Type = type; p.Value = value; }
        switch (t)
        {
            case 0x26: Set(b?.Length == 8 ? SqlType.BigInt : SqlType.Int, b == null ? null : b.Length switch { 1 => (object)(int)b[0], 2 => (int)BitConverter.ToInt16(b), 4 => BitConverter.ToInt32(b), _ => BitConverter.ToInt64(b) }); break;
            case 0x68: Set(SqlType.Bit, b == null ? null : b[0] != 0); break;
            case 0x6D: Set(SqlType.Float, b == null ? null : b.Length == 4 ? BitConverter.ToSingle(b) : BitConverter.ToDouble(b)); break;
            case 0x6E: Set(SqlType.Decimal, b == null ? null : (b.Length == 4 ? BitConverter.ToInt32(b) : (long)BitConverter.ToInt32(b) << 32 | BitConverter.ToUInt32(b, 4)) / 10000m); break;
            case 0x6F:
                Set(SqlType.DateTime, b == null ? null : b.Length == 4
                    ? Epoch1900.AddDays(BitConverter.ToUInt16(b)).AddMinutes(BitConverter.ToUInt16(b, 2))
                    : Epoch1900.AddDays(BitConverter.ToInt32(b)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(b, 4) / 0.3)));
                break;
            case 0x6A or 0x6C or 0x37 or 0x3F:
                if (b == null) { Set(SqlType.Decimal, null); break; }
                var mag = new byte[16];
                Array.Copy(b, 1, mag, 0, b.Length - 1);
                if (BitConverter.ToInt32(mag, 12) != 0 || scale > 28) throw new SqlError("Arithmetic overflow converting a decimal parameter", 8115);
                Set(SqlType.Decimal, new decimal(BitConverter.ToInt32(mag, 0), BitConverter.ToInt32(mag, 4), BitConverter.ToInt32(mag, 8), b[0] == 0, (byte)scale));
                break;
            case 0x24: Set(SqlType.NVarChar, b == null ? null : new Guid(b).ToString()); break;
            case 0x28: Set(SqlType.DateTime, b == null ? null : DateTime.MinValue.AddDays(UInt(b, 0, 3))); break;
            case 0x29 or 0x2A or 0x2B:
                if (b == null) { Set(t == 0x29 ? SqlType.NVarChar : SqlType.DateTime, null); break; }
                int tl = scale <= 2 ? 3 : scale <= 4 ? 4 : 5;
                var time = TimeSpan.FromTicks(UInt(b, 0, tl) * (long)Math.Pow(10, 7 - scale));
                if (t == 0x29) { Set(SqlType.NVarChar, time.ToString("c", Inv)); break; }
                var dt = DateTime.MinValue.AddDays(UInt(b, tl, 3)).Add(time);
                Set(SqlType.DateTime, t == 0x2B ? dt.AddMinutes(BitConverter.ToInt16(b, tl + 3)) : dt);
                break;
            case 0xE7 or 0xEF or 0x63: Set(SqlType.NVarChar, b == null ? null : Encoding.Unicode.GetString(b)); break;
            case 0xA7 or 0xAF or 0x23: Set(SqlType.NVarChar, b == null ? null : Encoding.Latin1.GetString(b)); break;
            default: Set(SqlType.NVarChar, b); break;   // binary: byte[]
        }
        return p;
    }

    static long UInt(byte[] b, int off, int n)
    {
        long v = 0;
        for (int i = n - 1; i >= 0; i--) v = v << 8 | b[off + i];
        return v;
    }

    sealed class Reader(byte[] d, int pos)
    {
        public bool More => pos < d.Length;
        public byte Peek() => d[pos];
        public byte U8() => d[pos++];
        public int U16() { pos += 2; return BitConverter.ToUInt16(d, pos - 2); }
        public int I32() { pos += 4; return BitConverter.ToInt32(d, pos - 4); }
        public byte[] Bytes(int n) { pos += n; return d[(pos - n)..pos]; }
        public string Str(int chars) => Encoding.Unicode.GetString(Bytes(chars * 2));
        public byte[] Plp()
        {
            pos += 8;
            if (BitConverter.ToInt64(d, pos - 8) == -1) return null;
            var m = new MemoryStream();
            for (int n; (n = I32()) != 0;) m.Write(Bytes(n));
            return m.ToArray();
        }
    }
}
