// Stand-in for SQL Server used for tries and tests: one client connection. It answers PRELOGIN,
// LOGIN7, SQL batches, RPC (sp_executesql and procedures by name) and ATTENTION, and resets the
// session when a pooled connection is reused.
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Numerics;
using System.Net.Sockets;
using System.Text;
using Npgsql;
using NpgsqlTypes;

namespace SqlServerStandIn;

sealed class Session : ISink
{
    const int Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;

    readonly Settings cfg;
    readonly Tds io;
    NpgsqlConnection pg;
    (int Status, long Count, int Command)? pending;   // the last DONE, sent once it is known whether more follows
    int doneToken = Done;

    Session(Stream stream, Settings cfg) { io = new Tds(stream); this.cfg = cfg; }

    public static void Serve(TcpClient client, Settings cfg)
    {
        using (client)
        {
            var session = new Session(client.GetStream(), cfg);
            try { session.Run(); }
            catch (Exception e) when (e is IOException or SocketException or ObjectDisposedException) { }
            catch (Exception e) { Console.Error.WriteLine("session: " + e); }
            finally { session.pg?.Dispose(); }
        }
    }

    void Run()
    {
        var msg = io.Read();
        if (msg?.Type == 18) { PreLogin(); msg = io.Read(); }
        if (msg?.Type != 16 || !Login(msg.Value.Data)) return;
        // Messages are read ahead so that an ATTENTION can cancel the statement that is running.
        var inbox = new BlockingCollection<(byte Type, byte Status, byte[] Data)?>();
        new Thread(() =>
        {
            (byte, byte, byte[])? m;
            do
            {
                try { m = io.Read(); } catch (Exception) { m = null; }
                if (m?.Item1 == 6) Cancel();
                inbox.Add(m);
            } while (m != null);
        }) { IsBackground = true }.Start();
        while (inbox.Take() is var (type, status, data))
        {
            if ((status & 0x18) != 0 && pg.FullState == System.Data.ConnectionState.Open)
                new NpgsqlCommand("DISCARD ALL", pg).ExecuteNonQuery();
            io.Begin(4);
            switch (type)
            {
                case 1: Batch(data); break;
                case 3: Rpc(data); break;
                case 6: io.Done(Done, 0x20, 0); break;
                default: io.Done(Done, 0, 0); break;
            }
            io.Flush();
        }
    }

    void Cancel()
    {
        try
        {
            using var admin = Program.Open(Program.Master);
            new NpgsqlCommand($"SELECT pg_cancel_backend({pg.ProcessID})", admin).ExecuteNonQuery();
        }
        catch (NpgsqlException) { }
    }

    /// <summary>
    /// Encryption is always declined here, so a client that insists on encryption cannot connect,
    /// unlike SQL Server, which offers TLS.
    /// </summary>
    void PreLogin()
    {
        // VERSION, ENCRYPTION = ENCRYPT_NOT_SUP, INSTOPT, THREADID, MARS off
        byte[] options = { 0, 1, 2, 3, 4 }, sizes = { 6, 1, 1, 4, 1 };
        var head = new List<byte>();
        var body = new List<byte> { 11, 0, 0x08, 0x34, 0, 0, 2, 0, 0, 0, 0, 0, 0 };
        int offset = options.Length * 5 + 1, at = 0;
        for (int i = 0; i < options.Length; i++)
        {
            head.AddRange(new[] { options[i], (byte)((offset + at) >> 8), (byte)(offset + at), (byte)0, sizes[i] });
            at += sizes[i];
        }
        head.Add(0xFF);
        io.Begin(4);
        io.Bytes(head.Concat(body).ToArray());
        io.Flush();
    }

    bool Login(byte[] d)
    {
        string Field(int at, bool password = false)
        {
            int o = BinaryPrimitives.ReadUInt16LittleEndian(d.AsSpan(at)), n = BinaryPrimitives.ReadUInt16LittleEndian(d.AsSpan(at + 2)) * 2;
            var b = d.AsSpan(o, n).ToArray();
            if (password) for (int i = 0; i < b.Length; i++) { int x = b[i] ^ 0xA5; b[i] = (byte)((x << 4 | x >> 4) & 0xFF); }
            return Encoding.Unicode.GetString(b);
        }
        int packet = BinaryPrimitives.ReadInt32LittleEndian(d.AsSpan(8));
        string user = Field(40), password = Field(44, true), catalog = Field(68);
        if (catalog.Length == 0) catalog = "master";
        io.Begin(4);
        if (user != cfg.Login || password != cfg.Password)
            return Refuse(18456, 14, $"Login failed for user '{user}'.");
        try
        {
            pg = Program.Open(Program.Database(catalog));
        }
        catch (PostgresException e) when (e.SqlState == "3D000")
        {
            return Refuse(4060, 11, $"Cannot open database \"{catalog}\" requested by the login. The login failed.");
        }
        if (packet < 512 || packet > 32767) packet = 4096;
        io.EnvChange(1, catalog, "master");
        io.EnvCollation();
        io.EnvChange(4, packet.ToString(), "4096");
        io.LoginAck();
        io.Done(Done, 0, 0);
        io.Flush();
        io.PacketSize = packet;
        return true;
    }

    bool Refuse(int number, int severity, string message)
    {
        io.Error(number, severity, message);
        io.Done(Done, 0x02, 0);
        io.Flush();
        return false;
    }

    static int Headers(byte[] d) => d.Length >= 4 ? BinaryPrimitives.ReadInt32LittleEndian(d) : 0;

    void Batch(byte[] d)
    {
        doneToken = Done;
        int o = Headers(d);
        Execute(() => Translator.Translate(Encoding.Unicode.GetString(d, o, d.Length - o)), null);
        pending ??= (0, 0, 0);
        Flush(false);
    }

    void Rpc(byte[] d)
    {
        int o = Headers(d);
        int nameLength = U16(d, ref o);
        string proc = nameLength == 0xFFFF ? (U16(d, ref o) == 10 ? "sp_executesql" : "?") : Encoding.Unicode.GetString(d, (o += nameLength * 2) - nameLength * 2, nameLength * 2);
        o += 2;   // option flags
        var pars = new List<(string Name, object Value, NpgsqlDbType Type)>();
        while (o < d.Length && d[o] != 0x80 && d[o] != 0xFF)
        {
            int n = d[o++] * 2;
            string name = Encoding.Unicode.GetString(d, o, n);
            o += n;
            bool byDefault = (d[o++] & 0x02) != 0;
            var (value, type) = Param(d, ref o);
            if (!byDefault) pars.Add((name, value, type));
        }
        doneToken = DoneInProc;
        if (Translator.ProcName(proc) == "sp_executesql")
        {
            var args = pars.Skip(2).ToList();
            Execute(() => Translator.Translate((string)pars[0].Value, args.Select(a => a.Name).ToList()), args.Select(a => (a.Value, a.Type)).ToList());
        }
        else Execute(() => Translator.Call(proc, pars.Select(a => a.Name).ToList()), pars.Select(a => (a.Value, a.Type)).ToList());
        bool ok = pending?.Status != 0x02;
        Flush(true);
        // The return status is always 0, unlike SQL Server, which sends the value the procedure
        // returns.
        io.U8(0x79);   // RETURNSTATUS
        io.I32(0);
        io.Done(DoneProc, ok ? 0 : 0x02, 0);
    }

    void Execute(Func<Plan> translate, List<(object, NpgsqlDbType)> args)
    {
        try
        {
            Executor.Run(pg, translate(), args, this);
        }
        catch (Exception e) when (e is not IOException)
        {
            Flush(true);
            var pe = e as PostgresException;
            // Errors missing from this table come back as 50000, not the number SQL Server would
            // raise.
            int number = pe?.SqlState switch
            {
                "42P01" => 208, "42703" => 207, "42883" => 2812, "42P07" or "42710" or "42P04" => 2714, "23505" => 2627, "23502" => 515, "3D000" => 911,
                null => e is NotSupportedException ? 102 : 50000,
                _ => 50000,
            };
            io.Error(number, 16, pe?.MessageText ?? e.Message);
            pending = (0x02, 0, 0);
            if (pg.FullState != System.Data.ConnectionState.Open) throw new IOException("PostgreSQL connection lost", e);
        }
    }

    void Flush(bool more)
    {
        if (pending is var (status, count, command)) io.Done(doneToken, status | (more ? 1 : 0), count, command);
        pending = null;
    }

    public void Count(int rows)
    {
        Flush(true);
        pending = rows >= 0 ? (0x10, rows, 0) : (0, 0, 0);
    }

    public void Result(NpgsqlDataReader r, string[] names)
    {
        Flush(true);
        var cols = new Col[r.FieldCount];
        for (int i = 0; i < cols.Length; i++)
        {
            var t = r.GetFieldType(i);
            // Every decimal column goes out as MONEY, keeping four decimal places, and a date
            // column goes out as DATETIME, where SQL Server would send decimal and date.
            cols[i] = t == typeof(int) ? new Col(Col.IntN, 4) : t == typeof(long) ? new Col(Col.IntN, 8) : t == typeof(short) ? new Col(Col.IntN, 2)
                : t == typeof(bool) ? new Col(Col.BitN, 1) : t == typeof(decimal) ? new Col(Col.MoneyN, 8)
                : t == typeof(DateTime) || t == typeof(DateOnly) ? new Col(Col.DateTimeN, 8) : t == typeof(double) || t == typeof(float) ? new Col(Col.FltN, 8)
                : t == typeof(byte[]) ? new Col(Col.VarBinary, 0xFFFF) : new Col(Col.NVarChar, 0xFFFF);
        }
        io.ColMetadata(cols, names);
        long rows = 0;
        while (r.Read())
        {
            io.U8(0xD1);
            for (int i = 0; i < cols.Length; i++)
                if (r.IsDBNull(i)) io.Null(cols[i]); else io.Value(cols[i], r.GetValue(i));
            rows++;
        }
        pending = (0x10, rows, 0xC1);
    }

    // ---- RPC parameters ----

    static int U16(byte[] d, ref int o) { o += 2; return BinaryPrimitives.ReadUInt16LittleEndian(d.AsSpan(o - 2)); }

    /// <summary>TYPE_INFO and value of one parameter, as a value and a PostgreSQL type.</summary>
    static (object, NpgsqlDbType) Param(byte[] d, ref int o)
    {
        byte type = d[o++];
        switch (type)
        {
            case Col.IntN or Col.BitN or Col.FltN or Col.MoneyN or Col.DateTimeN:   // INTN, BITN, FLTN, MONEYN, DATETIMN
            {
                int max = d[o++], n = d[o++];
                var r = Fixed(type, max, n == 0 ? null : d.AsSpan(o, n).ToArray());
                o += n;
                return r;
            }
            case 0x30 or 0x32 or 0x34 or 0x38 or 0x3B or 0x3C or 0x3D or 0x3E or 0x7A or 0x7F:   // fixed-length types
            {
                int n = type switch { 0x30 or 0x32 => 1, 0x34 => 2, 0x38 or 0x3B or 0x7A => 4, _ => 8 };
                byte general = type switch { 0x30 or 0x34 or 0x38 or 0x7F => Col.IntN, 0x32 => Col.BitN, 0x3B or 0x3E => Col.FltN, 0x3C or 0x7A => Col.MoneyN, _ => Col.DateTimeN };
                var r = Fixed(general, n, d.AsSpan(o, n).ToArray());
                o += n;
                return r;
            }
            case 0x6A or 0x6C:   // DECIMALN, NUMERICN
            {
                o += 2;
                int scale = d[o++], n = d[o++];
                object v = DBNull.Value;
                if (n > 0)
                {
                    var magnitude = new BigInteger(d.AsSpan(o + 1, n - 1), isUnsigned: true);
                    v = (decimal)magnitude / (decimal)BigInteger.Pow(10, scale) * (d[o] == 0 ? -1 : 1);
                }
                o += n;
                return (v, NpgsqlDbType.Numeric);
            }
            case 0x28 or 0x2A:   // DATEN, DATETIME2N
            {
                int scale = type == 0x2A ? d[o++] : 0, n = d[o++];
                object v = DBNull.Value;
                if (n > 0)
                {
                    var b = d.AsSpan(o, n);
                    long time = 0;
                    for (int i = n - 4; i >= 0 && type == 0x2A; i--) time = time * 256 + b[i];
                    int days = b[n - 3] | b[n - 2] << 8 | b[n - 1] << 16;
                    v = DateTime.MinValue.AddDays(days).AddTicks(time * (long)Math.Pow(10, 7 - scale));
                }
                o += n;
                return (v, NpgsqlDbType.Timestamp);
            }
            case 0xE7 or 0xEF or 0xA7 or 0xAF or 0xA5 or 0xAD:   // (N)VARCHAR, (N)CHAR, VARBINARY, BINARY
            {
                bool binary = type is 0xA5 or 0xAD;
                int max = U16(d, ref o);
                if (!binary) o += 5;
                byte[] b;
                if (max == 0xFFFF)
                {
                    ulong total = BinaryPrimitives.ReadUInt64LittleEndian(d.AsSpan(o));
                    o += 8;
                    var data = new MemoryStream();
                    for (int chunk; total != ulong.MaxValue && (chunk = BinaryPrimitives.ReadInt32LittleEndian(d.AsSpan(o))) > 0; o += chunk) data.Write(d, o += 4, chunk);
                    if (total != ulong.MaxValue) o += 4;
                    b = total == ulong.MaxValue ? null : data.ToArray();
                }
                else
                {
                    int n = U16(d, ref o);
                    b = n == 0xFFFF ? null : d.AsSpan(o, n).ToArray();
                    if (b != null) o += n;
                }
                return Text(type, b);
            }
            case 0x63 or 0x23 or 0x22:   // NTEXT, TEXT, IMAGE
            {
                o += 4;
                if (type != 0x22) o += 5;
                int n = BinaryPrimitives.ReadInt32LittleEndian(d.AsSpan(o));
                o += 4;
                byte[] b = n < 0 ? null : d.AsSpan(o, n).ToArray();
                if (n > 0) o += n;
                return Text(type, b);
            }
            default:
                // This throw happens while the RPC is read, outside Execute, so an unsupported
                // type such as uniqueidentifier ends the whole connection; SQL Server accepts such
                // parameters.
                throw new NotSupportedException($"Parameter type 0x{type:X2} is not supported by the stand-in.");
        }
    }

    static (object, NpgsqlDbType) Text(byte type, byte[] b) => type switch
    {
        Col.VarBinary or 0xAD or 0x22 => (b ?? (object)DBNull.Value, NpgsqlDbType.Bytea),
        Col.NVarChar or 0xEF or 0x63 => (b == null ? DBNull.Value : Encoding.Unicode.GetString(b), NpgsqlDbType.Text),
        _ => (b == null ? DBNull.Value : Encoding.Latin1.GetString(b), NpgsqlDbType.Text),
    };

    static (object, NpgsqlDbType) Fixed(byte type, int size, byte[] b)
    {
        object Read(Func<byte[], object> f) => b == null ? DBNull.Value : f(b);
        return type switch
        {
            Col.IntN when size == 1 => (Read(x => (short)x[0]), NpgsqlDbType.Smallint),
            Col.IntN when size == 2 => (Read(x => BitConverter.ToInt16(x)), NpgsqlDbType.Smallint),
            Col.IntN when size == 4 => (Read(x => BitConverter.ToInt32(x)), NpgsqlDbType.Integer),
            Col.IntN => (Read(x => BitConverter.ToInt64(x)), NpgsqlDbType.Bigint),
            Col.BitN => (Read(x => x[0] != 0), NpgsqlDbType.Boolean),
            Col.FltN when size == 4 => (Read(x => (double)BitConverter.ToSingle(x)), NpgsqlDbType.Double),
            Col.FltN => (Read(x => BitConverter.ToDouble(x)), NpgsqlDbType.Double),
            Col.MoneyN when size == 4 => (Read(x => BitConverter.ToInt32(x) / 10000m), NpgsqlDbType.Numeric),
            Col.MoneyN => (Read(x => ((long)BitConverter.ToInt32(x) << 32 | BitConverter.ToUInt32(x, 4)) / 10000m), NpgsqlDbType.Numeric),
            _ when size == 4 => (Read(x => new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(x)).AddMinutes(BitConverter.ToUInt16(x, 2))), NpgsqlDbType.Timestamp),
            _ => (Read(x => new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(x)).AddTicks((long)Math.Round(BitConverter.ToUInt32(x, 4) * (TimeSpan.TicksPerSecond / 300.0)))), NpgsqlDbType.Timestamp),
        };
    }
}
