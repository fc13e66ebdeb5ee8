// Stand-in for Microsoft SQL Server used in tests: the TDS 7.4 side (packets, PRELOGIN, LOGIN7, SQLBatch, RPC sp_executesql, attention, result tokens).
using System;
using System.Globalization;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
    public enum SqlType { TinyInt, SmallInt, Int, BigInt, Bit, Float, Decimal, DateTime, Time, NVarChar }

    public sealed record Column(string Name, SqlType Type, byte Scale = 0);

    public static class SqlTypes
    {
        /// <summary>SQL type of a declared column type (T-SQL spelling kept in SQLite); null for "no declared type".</summary>
        public static SqlType? FromDecl(string decl, bool unknownIfBlob = false)
        {
            // date and datetime2 both map to datetime, and money to decimal, so a client reads a
            // DateTime where SQL Server would send its own date, datetime2 or money type.
            string baseType = (decl ?? "").Split('(')[0].Trim().ToLowerInvariant();
            return baseType switch
            {
                "int" or "integer" or "mediumint" => SqlType.Int,
                "bigint" => SqlType.BigInt,
                "smallint" => SqlType.SmallInt,
                "tinyint" => SqlType.TinyInt,
                "bit" or "bool" or "boolean" => SqlType.Bit,
                "float" or "real" or "double" => SqlType.Float,
                "decimal" or "numeric" or "money" or "smallmoney" => SqlType.Decimal,
                "datetime" or "datetime2" or "smalldatetime" or "date" => SqlType.DateTime,
                "time" => SqlType.Time,
                "blob" or "" when unknownIfBlob => null,
                _ => SqlType.NVarChar
            };
        }

        /// <summary>The digits after the point a decimal needs: 25.1250 -> 3.</summary>
        public static byte ScaleOf(decimal d) => (byte)((decimal.GetBits(d / 1.0000000000000000000000000000m)[3] >> 16) & 0xFF);

        public static bool ToBool(object v) => v switch
        {
            long l => l != 0,
            double d => d != 0,
            string s when s.Trim().Equals("true", StringComparison.OrdinalIgnoreCase) || s.Trim() == "1" => true,
            string s when s.Trim().Equals("false", StringComparison.OrdinalIgnoreCase) || s.Trim() == "0" => false,
            _ => throw new FormatException()
        };

        static long ToLong(object v) => v is string s ? long.Parse(s.Trim(), CultureInfo.InvariantCulture) : Convert.ToInt64(v, CultureInfo.InvariantCulture);

        /// <summary>A SQLite value (long, double, string, byte[]) as the CLR value SqlClient will hand out for that SQL type.</summary>
        public static object ToClr(object v, SqlType t)
        {
            if (v == null || v is DBNull) return null;
            try
            {
                return t switch
                {
                    SqlType.Int => checked((int)ToLong(v)),
                    SqlType.BigInt => ToLong(v),
                    SqlType.SmallInt => checked((short)ToLong(v)),
                    SqlType.TinyInt => checked((byte)ToLong(v)),
                    SqlType.Bit => ToBool(v),
                    SqlType.Float => Convert.ToDouble(v, CultureInfo.InvariantCulture),
                    SqlType.Decimal => Convert.ToDecimal(v, CultureInfo.InvariantCulture),
                    SqlType.DateTime => DateTime.Parse(Convert.ToString(v, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture),
                    SqlType.Time => v is string s && (s.Contains('-') || s.Trim().Contains(' '))
                        ? DateTime.Parse(s, CultureInfo.InvariantCulture).TimeOfDay
                        : TimeSpan.Parse(Convert.ToString(v, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture),
                    _ => v switch
                    {
                        double d => d.ToString("R", CultureInfo.InvariantCulture),
                        byte[] bytes => "0x" + Convert.ToHexString(bytes),
                        _ => Convert.ToString(v, CultureInfo.InvariantCulture)
                    }
                };
            }
            catch (Exception e) when (e is FormatException or OverflowException or InvalidCastException)
            {
                throw new SqlError(245, $"Conversion failed when converting the value '{v}' to data type {t.ToString().ToLowerInvariant()}.");
            }
        }
    }

    /// <summary>Builds the token stream of one server response (MS-TDS 2.2.7).</summary>
    public sealed class TokenWriter
    {
        public const int DoneFinal = 0, DoneMore = 1, DoneError = 2, DoneCount = 0x10, DoneAttn = 0x20;
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // SQL_Latin1_General_CP1_CI_AS
        readonly MemoryStream ms = new();

        public byte[] Take() { var b = ms.ToArray(); ms.SetLength(0); return b; }
        public bool HasError { get; private set; }
        /// <summary>The answer to an RPC: statements end in DONEINPROC, the call in RETURNSTATUS and DONEPROC.</summary>
        public bool Proc;

        void U8(int v) => ms.WriteByte((byte)v);
        void U16(int v) { U8(v); U8(v >> 8); }
        void I32(int v) => ms.Write(BitConverter.GetBytes(v));
        void I64(long v) => ms.Write(BitConverter.GetBytes(v));
        void Bytes(byte[] b) => ms.Write(b);
        void BVarChar(string s) { s = s.Length > 255 ? s.Substring(0, 255) : s; U8(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
        void UsVarChar(string s) { U16(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

        /// <summary>A token whose body starts with its USHORT length.</summary>
        void Sized(int token, Action<TokenWriter> body)
        {
            var inner = new TokenWriter();
            body(inner);
            var b = inner.Take();
            U8(token); U16(b.Length); Bytes(b);
        }

        public void Done(int status, int curCmd, long count)
        {
            int token = 0xFD;
            if (Proc && (status & DoneMore) != 0) token = 0xFF;
            else if (Proc) { U8(0x79); I32(HasError ? 1 : 0); token = 0xFE; }
            U8(token); U16(status); U16(curCmd); I64(count);
        }

        public void Error(int number, string message)
        {
            HasError = true;
            Sized(0xAA, t => { t.I32(number); t.U8(1); t.U8(16); t.UsVarChar(message); t.BVarChar("DMZ-SQL"); t.BVarChar(""); t.I32(1); });
        }

        public void EnvChange(int type, string newValue, string oldValue) => Sized(0xE3, t => { t.U8(type); t.BVarChar(newValue); t.BVarChar(oldValue); });
        public void EnvCollation() => Sized(0xE3, t => { t.U8(7); t.U8(5); t.Bytes(Collation); t.U8(0); });
        public void EnvResetAck() => Sized(0xE3, t => { t.U8(18); t.U8(0); t.U8(0); });

        public void LoginAck() => Sized(0xAD, t =>
        {
            t.U8(1);                                        // SQL_TSQL
            t.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 }); // TDS 7.4
            t.BVarChar("Microsoft SQL Server");
            t.Bytes(new byte[] { 15, 0, 0x07, 0xD0 });      // 15.0.2000
        });

        public void ColMetadata(Column[] cols)
        {
            U8(0x81); U16(cols.Length);
            foreach (var c in cols)
            {
                I32(0);        // user type
                // Every column is described as nullable, decimals with precision 38 and strings as
                // nvarchar(max), whatever the table declares. SQL Server sends the declared
                // nullability, precision and length.
                U16(0x0001);   // nullable
                switch (c.Type)
                {
                    case SqlType.TinyInt: U8(0x26); U8(1); break;
                    case SqlType.SmallInt: U8(0x26); U8(2); break;
                    case SqlType.Int: U8(0x26); U8(4); break;
                    case SqlType.BigInt: U8(0x26); U8(8); break;
                    case SqlType.Bit: U8(0x68); U8(1); break;
                    case SqlType.Float: U8(0x6D); U8(8); break;
                    case SqlType.Decimal: U8(0x6A); U8(17); U8(38); U8(c.Scale); break;
                    case SqlType.DateTime: U8(0x6F); U8(8); break;
                    case SqlType.Time: U8(0x29); U8(7); break;
                    default: U8(0xE7); U16(0xFFFF); Bytes(Collation); break; // nvarchar(max), sent as PLP
                }
                BVarChar(c.Name);
            }
        }

        public void Row(Column[] cols, object[] values)
        {
            U8(0xD1);
            for (int i = 0; i < cols.Length; i++)
            {
                object v = values[i];
                if (cols[i].Type == SqlType.NVarChar)
                {
                    if (v == null) { I64(-1); continue; }
                    var b = Encoding.Unicode.GetBytes((string)v);
                    I64(b.Length);
                    if (b.Length > 0) { I32(b.Length); Bytes(b); }
                    I32(0);
                    continue;
                }
                if (v == null) { U8(0); continue; }
                switch (cols[i].Type)
                {
                    case SqlType.TinyInt: U8(1); U8((byte)v); break;
                    case SqlType.SmallInt: U8(2); U16((short)v); break;
                    case SqlType.Int: U8(4); I32((int)v); break;
                    case SqlType.BigInt: U8(8); I64((long)v); break;
                    case SqlType.Bit: U8(1); U8((bool)v ? 1 : 0); break;
                    case SqlType.Float: U8(8); Bytes(BitConverter.GetBytes((double)v)); break;
                    case SqlType.Decimal:
                        // sign, then the value times 10^scale as a 16-byte unsigned integer
                        var d = (decimal)v;
                        var digits = new BigInteger(Math.Round(Math.Abs(d) * (decimal)Math.Pow(10, cols[i].Scale))).ToByteArray();
                        U8(17); U8(d < 0 ? 0 : 1); Bytes(digits.Concat(new byte[16]).Take(16).ToArray());
                        break;
                    case SqlType.DateTime:
                        var dt = (DateTime)v;
                        long ticks300 = Math.Min((long)Math.Round(dt.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond), 300L * 86400 - 1);
                        U8(8); I32((dt.Date - new DateTime(1900, 1, 1)).Days); I32((int)ticks300);
                        break;
                    case SqlType.Time:
                        long t = ((TimeSpan)v).Ticks;
                        if (t < 0 || t >= TimeSpan.TicksPerDay) throw new SqlError(241, $"Time value {v} is out of range for data type time.");
                        U8(5); for (int k = 0; k < 5; k++) U8((int)(t >> (8 * k)));
                        break;
                }
            }
        }
    }

    /// <summary>
    /// An RPC request (MS-TDS 2.2.6.6) as SqlClient sends a SqlCommand with parameters: sp_executesql
    /// with the statement, the parameters' declarations ("@a int,@b nvarchar(4000)") and their values.
    /// The values arrive as INTN, BITN, FLTN, DATETIMN, NVARCHAR/NCHAR (PLP for max) or NTEXT.
    /// </summary>
    public static class Rpc
    {
        public static (string Sql, Dictionary<string, Variable> Parameters, string Error) ExecuteSql(byte[] payload)
        {
            int i = BitConverter.ToInt32(payload, 0); // ALL_HEADERS
            if (BitConverter.ToUInt16(payload, i) != 0xFFFF || BitConverter.ToUInt16(payload, i + 2) != 10)
                return (null, null, "The stand-in runs only sp_executesql (CommandType.Text): no stored procedures.");
            i += 6; // procedure id and option flags
            var values = new List<object>();
            try
            {
                while (i < payload.Length)
                {
                    i += 1 + payload[i] * 2 + 1; // name (the declarations name it again) and status flags
                    values.Add(Value(payload, ref i));
                }
            }
            catch (NotSupportedException e) { return (null, null, e.Message); }
            var parameters = new Dictionary<string, Variable>(StringComparer.OrdinalIgnoreCase);
            var declared = values.Count > 1 ? Lexer.Tokenize((string)values[1]) : new List<Tok>();
            var decls = Parser.SplitTopLevel(declared, 0, declared.Count).Where(d => d.Count > 1).ToList();
            for (int k = 0; k < decls.Count && k + 2 < values.Count; k++)
                parameters[decls[k][0].Text] = new Variable { Type = string.Concat(decls[k].Skip(1).Where(x => !x.Is("OUTPUT") && !x.Is("OUT")).Select(x => x.Text)), Value = values[k + 2] };
            return ((string)values[0], parameters, null);
        }

        /// <summary>TYPE_INFO and value of one parameter, as SQLite binds it (long, double, string or null).</summary>
        static object Value(byte[] payload, ref int i)
        {
            byte type = payload[i++];
            switch (type)
            {
                case 0x26: case 0x68: case 0x6D: case 0x6F: // INTN, BITN, FLTN, DATETIMN
                    {
                        int len = payload[++i]; i++;
                        int at = i; i += len;
                        if (len == 0) return null;
                        if (type == 0x6D) return len == 4 ? BitConverter.ToSingle(payload, at) : BitConverter.ToDouble(payload, at);
                        if (type == 0x6F)
                            return new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(payload, at)).AddTicks((long)Math.Round(BitConverter.ToUInt32(payload, at + 4) * (TimeSpan.TicksPerSecond / 300.0)))
                                .ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
                        return len switch { 1 => payload[at], 2 => BitConverter.ToInt16(payload, at), 4 => BitConverter.ToInt32(payload, at), _ => BitConverter.ToInt64(payload, at) };
                    }
                case 0xE7: case 0xEF: // NVARCHAR, NCHAR
                    {
                        int max = BitConverter.ToUInt16(payload, i); i += 2 + 5;
                        if (max != 0xFFFF)
                        {
                            int len = BitConverter.ToUInt16(payload, i); i += 2;
                            if (len == 0xFFFF) return null;
                            i += len;
                            return Encoding.Unicode.GetString(payload, i - len, len);
                        }
                        ulong total = BitConverter.ToUInt64(payload, i); i += 8;
                        if (total == ulong.MaxValue) return null;
                        var text = new MemoryStream();
                        for (int chunk; (chunk = BitConverter.ToInt32(payload, i)) != 0; i += chunk) { i += 4; text.Write(payload, i, chunk); }
                        i += 4;
                        return Encoding.Unicode.GetString(text.ToArray());
                    }
                case 0x63: // NTEXT
                    {
                        i += 4 + 5;
                        int len = BitConverter.ToInt32(payload, i); i += 4;
                        if (len < 0) return null;
                        i += len;
                        return Encoding.Unicode.GetString(payload, i - len, len);
                    }
                default:
                    throw new NotSupportedException($"The stand-in does not take parameters of TDS type 0x{type:X2}.");
            }
        }
    }

    /// <summary>One client connection: reads TDS messages, answers them.</summary>
    public sealed class TdsConnection
    {
        static int lastSpid = 50;
        readonly TcpClient client;
        readonly NetworkStream net;
        readonly int spid = Interlocked.Increment(ref lastSpid);
        int packetSize = 4096;
        byte packetId;
        Session session;

        public TdsConnection(TcpClient c) { client = c; net = c.GetStream(); }

        public void Serve()
        {
            try
            {
                while (ReadMessage(out int type, out int status, out byte[] payload))
                {
                    var w = new TokenWriter();
                    if ((status & 0x18) != 0 && session != null) { session.Reset(); w.EnvResetAck(); }
                    switch (type)
                    {
                        case 0x12: Send(Prelogin()); continue;
                        case 0x10: Login(payload, w); continue;
                        // SQL Server cancels the running request on attention. Here a batch has
                        // already finished before the next message is read, so only the DONE with
                        // the attention flag is sent.
                        case 0x06: w.Done(TokenWriter.DoneAttn, 0, 0); break;
                        case 0x01 when session != null:
                            int headers = BitConverter.ToInt32(payload, 0); // ALL_HEADERS (transaction descriptor, ...)
                            new Executor(session, w).RunBatch(Encoding.Unicode.GetString(payload, headers, payload.Length - headers));
                            break;
                        case 0x03 when session != null:
                            w.Proc = true;
                            var call = Rpc.ExecuteSql(payload);
                            if (call.Error != null) { w.Error(2812, call.Error); w.Done(TokenWriter.DoneError, 0, 0); }
                            else new Executor(session, w, call.Parameters).RunBatch(call.Sql);
                            break;
                        default:
                            w.Error(50000, $"The SQL Server stand-in does not take TDS message type {type} (only SQL batches and sp_executesql: SqlCommand with or without parameters).");
                            w.Done(TokenWriter.DoneError, 0, 0);
                            break;
                    }
                    Send(w.Take());
                }
            }
            catch (Exception e) when (e is IOException or SocketException or ObjectDisposedException) { }
            catch (Exception e) { Console.Error.WriteLine($"sqlserver stand-in: connection {spid} ended by {e}"); }
            finally { session?.Dispose(); client.Dispose(); }
        }

        /// <summary>Reads one message (all packets up to EOM). Messages marked IGNORE are skipped.</summary>
        bool ReadMessage(out int type, out int status, out byte[] payload)
        {
            var body = new MemoryStream();
            type = status = 0;
            var header = new byte[8];
            bool first = true;
            while (true)
            {
                if (!ReadAll(header)) { payload = null; return false; }
                if (first) { type = header[0]; status = header[1]; first = false; }
                var data = new byte[((header[2] << 8) | header[3]) - 8];
                if (!ReadAll(data)) { payload = null; return false; }
                body.Write(data);
                if ((header[1] & 0x01) == 0) continue;
                if ((header[1] & 0x02) != 0) { body.SetLength(0); first = true; continue; }
                payload = body.ToArray();
                return true;
            }
        }

        bool ReadAll(byte[] buffer)
        {
            int read = 0;
            while (read < buffer.Length)
            {
                int n = net.Read(buffer, read, buffer.Length - read);
                if (n == 0) return false;
                read += n;
            }
            return true;
        }

        /// <summary>Sends a response as packets of type 4 (tabular result) no larger than the agreed packet size.</summary>
        void Send(byte[] payload)
        {
            int chunk = packetSize - 8, offset = 0;
            do
            {
                int n = Math.Min(chunk, payload.Length - offset);
                bool last = offset + n >= payload.Length;
                var packet = new byte[n + 8];
                packet[0] = 0x04; packet[1] = (byte)(last ? 1 : 0);
                packet[2] = (byte)((n + 8) >> 8); packet[3] = (byte)(n + 8);
                packet[4] = (byte)(spid >> 8); packet[5] = (byte)spid;
                packet[6] = ++packetId;
                Array.Copy(payload, offset, packet, 8, n);
                net.Write(packet);
                offset += n;
            } while (offset < payload.Length);
        }

        /// <summary>PRELOGIN answer: version, encryption NOT_SUP (no TLS at all), instance OK, no thread id, no MARS.</summary>
        static byte[] Prelogin()
        {
            var ms = new MemoryStream();
            byte[][] values = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0x00 }, Array.Empty<byte>(), new byte[] { 0x00 } };
            int offset = values.Length * 5 + 1;
            for (int i = 0; i < values.Length; i++)
            {
                ms.Write(new byte[] { (byte)i, (byte)(offset >> 8), (byte)offset, 0, (byte)values[i].Length });
                offset += values[i].Length;
            }
            ms.WriteByte(0xFF);
            foreach (var v in values) ms.Write(v);
            return ms.ToArray();
        }

        /// <summary>LOGIN7: any user and password; the database named (or master) is opened, created if missing.</summary>
        void Login(byte[] payload, TokenWriter w)
        {
            // SQL Server would reject unknown credentials and fail a login to a missing database
            // with error 4060. Here 4060 comes only when the name cannot serve as a file name.
            int requested = BitConverter.ToInt32(payload, 8);
            int dbOffset = BitConverter.ToUInt16(payload, 68), dbChars = BitConverter.ToUInt16(payload, 70);
            string db = dbChars > 0 ? Encoding.Unicode.GetString(payload, dbOffset, dbChars * 2).Trim() : "";
            if (db == "") db = "master";
            try { lock (Session.Gate) session = new Session(db); }
            catch (SqlError)
            {
                w.Error(4060, $"Cannot open database \"{db}\" requested by the login. The login failed.");
                w.Done(TokenWriter.DoneError, 0, 0);
                Send(w.Take());
                return;
            }
            int size = requested >= 512 && requested <= 32767 ? requested : 4096;
            w.EnvChange(1, session.Db, "master");
            w.EnvCollation();
            w.EnvChange(4, size.ToString(CultureInfo.InvariantCulture), "4096");
            w.LoginAck();
            w.Done(TokenWriter.DoneFinal, 0, 0);
            Send(w.Take());
            packetSize = size;
        }
    }
}
