// Stand-in for SQL Server: the TDS 7.4 wire format (packets, the tokens it sends, the parameters it reads).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>A result column: its name, its T-SQL type family (Types.Family) and, for decimal, its scale.</summary>
    class Column
    {
        public string Name, Type;
        public int Scale;
    }

    /// <summary>Reads request messages and writes response messages, cut into packets of the negotiated size.</summary>
    class TdsStream
    {
        readonly Stream stream;
        public int PacketSize = 4096;

        public TdsStream(Stream stream) { this.stream = stream; }

        /// <summary>One whole message (its packets joined), or null when the client has gone.
        /// reset is the header's reset-connection flag of a pooled connection.</summary>
        public byte[] Read(out byte type, out bool reset)
        {
            var message = new MemoryStream();
            byte[] header = new byte[8];
            type = 0; reset = false;
            while (true)
            {
                if (!Fill(header)) return null;
                if (message.Length == 0) { type = header[0]; reset = (header[1] & 0x18) != 0; }
                byte[] body = new byte[(header[2] << 8 | header[3]) - 8];
                if (!Fill(body)) return null;
                message.Write(body, 0, body.Length);
                if ((header[1] & 0x01) != 0) return message.ToArray();
            }
        }

        bool Fill(byte[] buffer)
        {
            for (int read = 0, n; read < buffer.Length; read += n)
                if ((n = stream.Read(buffer, read, buffer.Length - read)) == 0) return false;
            return true;
        }

        public void Write(byte type, byte[] message)
        {
            int offset = 0, packet = 1;
            do
            {
                int size = Math.Min(PacketSize - 8, message.Length - offset);
                bool last = offset + size == message.Length;
                var bytes = new byte[size + 8];
                // The header always carries SPID 0, where SQL Server puts the session's id.
                new byte[] { type, (byte)(last ? 1 : 0), (byte)((size + 8) >> 8), (byte)(size + 8), 0, 0, (byte)packet++, 0 }.CopyTo(bytes, 0);
                Array.Copy(message, offset, bytes, 8, size);
                stream.Write(bytes, 0, bytes.Length);
                offset += size;
            } while (offset < message.Length);
            stream.Flush();
        }
    }

    /// <summary>Builds the token stream of one response.</summary>
    class TokenWriter
    {
        public const ushort More = 0x01, Error = 0x02, Count = 0x10;
        public const ushort SelectCommand = 0xC1;
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // SQL_Latin1_General_CP1_CI_AS
        static readonly DateTime Epoch = new DateTime(1900, 1, 1);

        readonly MemoryStream buffer = new MemoryStream();
        readonly BinaryWriter w;

        public TokenWriter() { w = new BinaryWriter(buffer, Encoding.Unicode); }

        public byte[] ToArray() { return buffer.ToArray(); }

        void BVarChar(BinaryWriter to, string s) { to.Write((byte)s.Length); to.Write(Encoding.Unicode.GetBytes(s)); }

        /// <summary>A token with a 2-byte length before its body.</summary>
        void Sized(byte token, Action<BinaryWriter> body)
        {
            var part = new MemoryStream();
            body(new BinaryWriter(part));
            w.Write(token); w.Write((ushort)part.Length); w.Write(part.ToArray());
        }

        public void LoginAck()
        {
            Sized(0xAD, b =>
            {
                b.Write((byte)1); b.Write(new byte[] { 0x74, 0, 0, 4 });
                BVarChar(b, "SQL Server stand-in"); b.Write(new byte[] { 11, 0, 0, 0 });
            });
        }

        public void EnvChange(byte type, string newValue, string oldValue)
        {
            Sized(0xE3, b => { b.Write(type); BVarChar(b, newValue); BVarChar(b, oldValue); });
        }

        public void CollationChange() { Sized(0xE3, b => { b.Write((byte)7); b.Write((byte)5); b.Write(Collation); b.Write((byte)0); }); }

        public void ResetAck() { Sized(0xE3, b => { b.Write((byte)18); b.Write((byte)0); b.Write((byte)0); }); }

        public void Done(byte token, ushort status, ushort command, long rows)
        {
            w.Write(token); w.Write(status); w.Write(command); w.Write(rows);
        }

        public void ReturnStatus(int value) { w.Write((byte)0x79); w.Write(value); }

        public void ErrorMessage(string message, int number)
        {
            Sized(0xAA, b =>
            {
                b.Write(number); b.Write((byte)1); b.Write((byte)16);
                b.Write((ushort)message.Length); b.Write(Encoding.Unicode.GetBytes(message));
                BVarChar(b, "SQL Server stand-in"); BVarChar(b, ""); b.Write(1);
            });
        }

        public void ColumnMetadata(List<Column> columns)
        {
            w.Write((byte)0x81); w.Write((ushort)columns.Count);
            // Every column is sent as nullable, every decimal with precision 38, and any type
            // family not listed as nvarchar(max); SQL Server sends each column's declared
            // nullability, precision and length.
            foreach (var c in columns)
            {
                w.Write(0); w.Write((ushort)1); // user type, flags: nullable
                switch (c.Type)
                {
                    case "bit": w.Write((byte)0x68); w.Write((byte)1); break;
                    case "tinyint": w.Write((byte)0x26); w.Write((byte)1); break;
                    case "smallint": w.Write((byte)0x26); w.Write((byte)2); break;
                    case "int": w.Write((byte)0x26); w.Write((byte)4); break;
                    case "bigint": w.Write((byte)0x26); w.Write((byte)8); break;
                    case "decimal": w.Write((byte)0x6A); w.Write((byte)17); w.Write((byte)38); w.Write((byte)c.Scale); break;
                    case "float": w.Write((byte)0x6D); w.Write((byte)8); break;
                    case "datetime": w.Write((byte)0x6F); w.Write((byte)8); break;
                    case "varbinary": w.Write((byte)0xA5); w.Write((ushort)0xFFFF); break;
                    default: w.Write((byte)0xE7); w.Write((ushort)0xFFFF); w.Write(Collation); break;
                }
                BVarChar(w, c.Name);
            }
        }

        /// <summary>One ROW token; each value is already of the CLR type of its column (Types.Convert), or null.</summary>
        public void Row(List<Column> columns, object[] values)
        {
            w.Write((byte)0xD1);
            for (int i = 0; i < columns.Count; i++)
            {
                object v = values[i];
                string type = columns[i].Type;
                if (type == "nvarchar" || type == "varbinary")
                {
                    if (v == null) { w.Write(ulong.MaxValue); continue; }
                    byte[] data = v as byte[] ?? Encoding.Unicode.GetBytes((string)v);
                    w.Write((long)data.Length);
                    if (data.Length > 0) { w.Write(data.Length); w.Write(data); }
                    w.Write(0);
                    continue;
                }
                if (v == null) { w.Write((byte)0); continue; }
                switch (type)
                {
                    case "bit": w.Write((byte)1); w.Write((bool)v); break;
                    case "tinyint": w.Write((byte)1); w.Write((byte)v); break;
                    case "smallint": w.Write((byte)2); w.Write((short)v); break;
                    case "int": w.Write((byte)4); w.Write((int)v); break;
                    case "bigint": w.Write((byte)8); w.Write((long)v); break;
                    case "float": w.Write((byte)8); w.Write((double)v); break;
                    case "datetime":
                        var d = (DateTime)v;
                        w.Write((byte)8); w.Write((d.Date - Epoch).Days);
                        w.Write((uint)Math.Round(d.TimeOfDay.TotalMilliseconds * 0.3)); break;
                    case "decimal":
                        decimal m = Math.Round((decimal)v, columns[i].Scale);
                        int[] bits = decimal.GetBits(decimal.Truncate(Math.Abs(m) * Pow10(columns[i].Scale)));
                        w.Write((byte)17); w.Write((byte)(m < 0 ? 0 : 1));
                        w.Write(bits[0]); w.Write(bits[1]); w.Write(bits[2]); w.Write(0); break;
                }
            }
        }

        static decimal Pow10(int n) { decimal p = 1; while (n-- > 0) p *= 10; return p; }

        /// <summary>The PRELOGIN answer: version 11.0, encryption not supported, no instance, no MARS.</summary>
        public static byte[] PreLogin()
        {
            return new byte[] { 0, 0, 21, 0, 6, 1, 0, 27, 0, 1, 2, 0, 28, 0, 1, 4, 0, 29, 0, 1, 0xFF,
                                11, 0, 0, 0, 0, 0, 2, 0, 0 };
        }
    }

    /// <summary>Reads the typed values of RPC parameters (the types Mono's SqlClient sends for the values the code
    /// passes: numbers, bool, DateTime, decimal, string, byte[]; a long statement text comes as NTEXT).</summary>
    static class TdsValues
    {
        static readonly DateTime Epoch = new DateTime(1900, 1, 1);

        public static object Read(BinaryReader r)
        {
            byte type = r.ReadByte();
            switch (type)
            {
                case 0x26: case 0x68: case 0x6D: case 0x6F: // INTN BITN FLTN DATETIMN
                {
                    r.ReadByte();
                    int len = r.ReadByte();
                    if (len == 0) return null;
                    byte[] b = r.ReadBytes(len);
                    switch (type)
                    {
                        case 0x68: return b[0] != 0;
                        case 0x6D: return len == 4 ? BitConverter.ToSingle(b, 0) : BitConverter.ToDouble(b, 0);
                        case 0x6F: return Epoch.AddDays(BitConverter.ToInt32(b, 0)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(b, 4) / 0.3));
                        default: return len == 1 ? b[0] : len == 2 ? BitConverter.ToInt16(b, 0) : len == 4 ? BitConverter.ToInt32(b, 0) : (object)BitConverter.ToInt64(b, 0);
                    }
                }
                case 0x6A: case 0x6C: // DECIMALN NUMERICN
                {
                    r.ReadByte(); r.ReadByte();
                    byte scale = r.ReadByte();
                    int len = r.ReadByte();
                    if (len == 0) return null;
                    bool negative = r.ReadByte() == 0;
                    var magnitude = new int[4];
                    byte[] b = r.ReadBytes(len - 1);
                    // Only the low 12 bytes of the magnitude are kept, so values beyond
                    // System.Decimal's range lose their high part, while SQL Server keeps all 38
                    // digits.
                    Buffer.BlockCopy(b, 0, magnitude, 0, Math.Min(b.Length, 12));
                    return new decimal(magnitude[0], magnitude[1], magnitude[2], negative, scale);
                }
                case 0xE7: case 0xA5: // NVARCHAR VARBINARY, up to 8000 bytes or PLP (max)
                {
                    ushort max = r.ReadUInt16();
                    if (type == 0xE7) r.ReadBytes(5);
                    byte[] b = max == 0xFFFF ? ReadPlp(r) : Nullable(r, r.ReadUInt16(), 0xFFFF);
                    return b == null || type == 0xA5 ? (object)b : Encoding.Unicode.GetString(b);
                }
                case 0x63: // NTEXT
                {
                    r.ReadInt32(); r.ReadBytes(5);
                    byte[] b = Nullable(r, r.ReadInt32(), -1);
                    return b == null ? null : Encoding.Unicode.GetString(b);
                }
                default: throw new NotSupportedException("The SQL Server stand-in does not read parameters of TDS type 0x" + type.ToString("X2"));
            }
        }

        static byte[] Nullable(BinaryReader r, int len, int nullLength) { return len == nullLength ? null : r.ReadBytes(len); }

        static byte[] ReadPlp(BinaryReader r)
        {
            if (r.ReadUInt64() == ulong.MaxValue) return null;
            var data = new MemoryStream();
            for (int chunk; (chunk = r.ReadInt32()) != 0; ) data.Write(r.ReadBytes(chunk), 0, chunk);
            return data.ToArray();
        }
    }
}
