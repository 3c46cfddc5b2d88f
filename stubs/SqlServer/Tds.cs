// Stand-in for SQL Server used for tries and tests: TDS 7.4 packets and the tokens the stand-in
// writes (ENVCHANGE, LOGINACK, COLMETADATA, ROW, DONE, ERROR).
using System.Buffers.Binary;
using System.Text;

namespace SqlServerStandIn;

/// <summary>How a result column travels: a TDS type with its length (0xFFFF = PLP, the MAX types).</summary>
readonly record struct Col(byte Type, ushort Len)
{
    public const byte IntN = 0x26, BitN = 0x68, FltN = 0x6D, MoneyN = 0x6E, DateTimeN = 0x6F, NVarChar = 0xE7, VarBinary = 0xA5;
}

sealed class Tds
{
    // Polish_CI_AS: LCID 0x0415, ignore case, kana and width.
    public static readonly byte[] Collation = { 0x15, 0x04, 0xD0, 0x00, 0x00 };
    static readonly DateTime Epoch = new(1900, 1, 1);

    readonly Stream stream;
    byte[] buf = new byte[4096];
    int len = 8;
    byte type = 4, packetId;
    public int PacketSize = 4096;

    public Tds(Stream stream) { this.stream = stream; }

    /// <summary>One whole message: its type, the status of its first packet, its payload; null at end of stream.</summary>
    public (byte Type, byte Status, byte[] Data)? Read()
    {
        var data = new MemoryStream();
        var head = new byte[8];
        byte msgType = 0, status = 0;
        for (bool first = true; ; first = false)
        {
            if (!Fill(head)) return null;
            if (first) { msgType = head[0]; status = head[1]; }
            var body = new byte[BinaryPrimitives.ReadUInt16BigEndian(head.AsSpan(2)) - 8];
            if (!Fill(body)) return null;
            data.Write(body);
            if ((head[1] & 1) != 0) return (msgType, status, data.ToArray());
        }
    }

    bool Fill(byte[] b)
    {
        for (int o = 0; o < b.Length;)
        {
            int r = stream.Read(b, o, b.Length - o);
            if (r <= 0) return false;
            o += r;
        }
        return true;
    }

    public void Begin(byte messageType) { type = messageType; len = 8; }

    void Send(bool last)
    {
        buf[0] = type;
        buf[1] = (byte)(last ? 1 : 0);
        BinaryPrimitives.WriteUInt16BigEndian(buf.AsSpan(2), (ushort)len);
        // Bytes 4 and 5 carry the SPID; this stub always sends 0, where SQL Server sends the
        // session's process id.
        buf[4] = buf[5] = 0;
        buf[6] = ++packetId;
        buf[7] = 0;
        stream.Write(buf, 0, len);
        len = 8;
    }

    /// <summary>Sends what is buffered as the last packet of the message.</summary>
    public void Flush()
    {
        Send(true);
        stream.Flush();
        if (buf.Length != PacketSize) buf = new byte[PacketSize];
    }

    public void Bytes(ReadOnlySpan<byte> b)
    {
        while (b.Length > 0)
        {
            if (len == buf.Length) Send(false);
            int c = Math.Min(b.Length, buf.Length - len);
            b[..c].CopyTo(buf.AsSpan(len));
            len += c;
            b = b[c..];
        }
    }

    public void U8(int v) => Bytes(stackalloc byte[] { (byte)v });
    public void U16(int v) { Span<byte> b = stackalloc byte[2]; BinaryPrimitives.WriteUInt16LittleEndian(b, (ushort)v); Bytes(b); }
    public void I32(int v) { Span<byte> b = stackalloc byte[4]; BinaryPrimitives.WriteInt32LittleEndian(b, v); Bytes(b); }
    public void I64(long v) { Span<byte> b = stackalloc byte[8]; BinaryPrimitives.WriteInt64LittleEndian(b, v); Bytes(b); }
    public void Text(string s) => Bytes(Encoding.Unicode.GetBytes(s));
    public void BText(string s) { U8(s.Length); Text(s); }
    public void UsText(string s) { U16(s.Length); Text(s); }

    public void EnvChange(int kind, string now, string was)
    {
        U8(0xE3);
        U16(3 + 2 * (now.Length + was.Length));
        U8(kind);
        BText(now);
        BText(was);
    }

    public void EnvCollation()
    {
        U8(0xE3);
        U16(8);
        U8(7);
        U8(5);
        Bytes(Collation);
        U8(0);
    }

    public void LoginAck()
    {
        const string name = "SQL Server stand-in";
        U8(0xAD);
        U16(10 + 2 * name.Length);
        U8(1);
        // The TDS version is fixed whatever the login asked for, while SQL Server answers with the
        // version it agrees on.
        Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
        BText(name);
        Bytes(new byte[] { 11, 0, 0x08, 0x34 });
    }

    public void Error(int number, int severity, string message)
    {
        const string server = "sqlstandin";
        U8(0xAA);
        U16(4 + 1 + 1 + 2 + 2 * message.Length + 1 + 2 * server.Length + 1 + 4);
        I32(number);
        // State is always 1 here, the line number below is always 1 and the procedure name is
        // empty; SQL Server reports the real ones.
        U8(1);
        U8(severity);
        UsText(message);
        BText(server);
        BText("");
        I32(1);
    }

    /// <summary>DONE, DONEPROC or DONEINPROC; SqlClient counts rows only of commands other than SELECT (0xC1).</summary>
    public void Done(int token, int status, long count, int command = 0)
    {
        U8(token);
        U16(status);
        U16(command);
        I64(count);
    }

    public void ColMetadata(Col[] cols, string[] names)
    {
        U8(0x81);
        U16(cols.Length);
        for (int i = 0; i < cols.Length; i++)
        {
            I32(0);
            U16(0x0001 | 0x0008);   // nullable, updatable unknown
            U8(cols[i].Type);
            if (cols[i].Type is Col.NVarChar or Col.VarBinary) U16(cols[i].Len); else U8(cols[i].Len);
            if (cols[i].Type == Col.NVarChar) Bytes(Collation);
            BText(names[i]);
        }
    }

    public void Null(Col c)
    {
        if (c.Len == 0xFFFF) I64(-1); else U8(0);
    }

    public void Value(Col c, object v)
    {
        switch (c.Type)
        {
            case Col.IntN:
                U8(c.Len);
                if (c.Len == 2) U16((short)v); else if (c.Len == 4) I32((int)v); else I64((long)v);
                break;
            case Col.BitN:
                U8(1);
                U8((bool)v ? 1 : 0);
                break;
            case Col.FltN:
                U8(8);
                I64(BitConverter.DoubleToInt64Bits(Convert.ToDouble(v)));
                break;
            case Col.MoneyN:
                long m = decimal.ToInt64(Math.Round((decimal)v * 10000m, MidpointRounding.AwayFromZero));
                U8(8);
                I32((int)(m >> 32));
                I32((int)m);
                break;
            case Col.DateTimeN:
                var d = v is DateTime dt ? (dt.Kind == DateTimeKind.Utc ? dt.ToLocalTime() : dt) : ((DateOnly)v).ToDateTime(TimeOnly.MinValue);
                int days = (d.Date - Epoch).Days;
                long ticks = (long)Math.Round(d.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond);
                if (ticks >= 300L * 86400) { days++; ticks = 0; }
                U8(8);
                I32(days);
                I32((int)ticks);
                break;
            default:
                var b = v as byte[] ?? Encoding.Unicode.GetBytes(v as string ?? Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture));
                I64(b.Length);
                if (b.Length > 0) { I32(b.Length); Bytes(b); }
                I32(0);
                break;
        }
    }
}
