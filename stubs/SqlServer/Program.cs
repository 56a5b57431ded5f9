// Stand-in for SQL Server, for development and tests only: this is not SQL Server.
// A small TDS 7.4 server on 127.0.0.1 that the real System.Data.SqlClient talks to; every statement
// it receives is handed to SQLite (Microsoft.Data.Sqlite). Each Initial Catalog is one SQLite file
// in the data folder. It serves what the Security library sends and nothing more: PRELOGIN without
// encryption, LOGIN7, SQL batches, RPC sp_executesql, transactions, FMTONLY/NO_BROWSETABLE metadata
// for SqlCommandBuilder, and errors as SQL Server error tokens. As under SQL Server's default collation,
// character columns compare without regard to case; quoted date literals compared with a DATETIME
// column are read as dates.
// Usage: SqlServerStandIn <port> <dataFolder> [Catalog=script.sql ...]
using System.Collections.Concurrent;
using System.Data;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

/// <summary>
/// Accepts TDS connections on the loopback port and serves each one on its own background thread
/// through Session. A session reads framed client messages, answers PRELOGIN and LOGIN7, and runs
/// batch or sp_executesql text against the catalog's SQLite file. Catalogs given as Catalog=script
/// arguments are built before listening starts: each script is split at GO lines and its DDL is
/// translated for SQLite. Statements pass through Sql's rewrites before SQLite runs them. Each
/// result column takes its declared T-SQL type, cached per table, and Column and TdsWriter encode
/// it. An exception in a statement becomes an error token, followed by a DONE that carries the
/// error flag.
/// </summary>
static class Program
{
    public static string DataDir;

    static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.Error.WriteLine("usage: SqlServerStandIn <port> <dataFolder> [Catalog=script.sql ...]");
            return 2;
        }
        int port = int.Parse(args[0], CultureInfo.InvariantCulture);
        DataDir = Path.GetFullPath(args[1]);
        Directory.CreateDirectory(DataDir);
        foreach (string pair in args.Skip(2))
        {
            int eq = pair.IndexOf('=');
            Catalogs.CreateFromScript(pair.Substring(0, eq), pair.Substring(eq + 1));
        }
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port);
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() => new Session(client).Run()) { IsBackground = true }.Start();
        }
    }
}

/// <summary>An error sent to the client as a SQL Server error token.</summary>
class TdsException : Exception
{
    public readonly int Number;
    public readonly byte Class;
    public TdsException(int number, string message, byte errorClass = 16) : base(message)
    {
        Number = number;
        Class = errorClass;
    }
}

static class Catalogs
{
    static readonly ConcurrentDictionary<string, Dictionary<string, string>> columnTypes = new(StringComparer.OrdinalIgnoreCase);

    public static string FileOf(string catalog)
    {
        foreach (string file in Directory.GetFiles(Program.DataDir, "*.db"))
        {
            if (string.Equals(Path.GetFileNameWithoutExtension(file), catalog, StringComparison.OrdinalIgnoreCase)) return file;
        }
        return null;
    }

    public static SqliteConnection Open(string file)
    {
        var connection = new SqliteConnection("Data Source=" + file);
        connection.Open();
        connection.CreateFunction("GETDATE", () => Dates.Format(DateTime.Now));
        connection.CreateFunction("DATEADD", (string part, long n, string date) => Dates.Format(Dates.Add(part, n, Dates.Parse(date))));
        using (var pragma = connection.CreateCommand())
        {
            pragma.CommandText = "PRAGMA journal_mode=WAL; PRAGMA synchronous=OFF; PRAGMA busy_timeout=10000;";
            pragma.ExecuteNonQuery();
        }
        return connection;
    }

    /// <summary>Runs a T-SQL script (batches split at GO lines) into a new catalog; an existing catalog is kept.</summary>
    public static void CreateFromScript(string catalog, string script)
    {
        if (FileOf(catalog) != null) return;
        string file = Path.Combine(Program.DataDir, catalog + ".db");
        using SqliteConnection connection = Open(file);
        foreach (string batch in Regex.Split(File.ReadAllText(script), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
        {
            foreach (string statement in Sql.Split(batch))
            {
                using var command = connection.CreateCommand();
                command.CommandText = Sql.TranslateDdl(Sql.Translate(statement));
                command.ExecuteNonQuery();
            }
        }
    }

    /// <summary>The declared T-SQL type of a table's column, as its CREATE TABLE gave it.</summary>
    public static string DeclaredType(SqliteConnection connection, SqliteTransaction transaction, string table, string column)
    {
        var types = columnTypes.GetOrAdd(connection.DataSource + "|" + table, _ =>
        {
            var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            using var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = "SELECT name, type FROM pragma_table_info(@t)";
            command.Parameters.AddWithValue("@t", table);
            using var reader = command.ExecuteReader();
            while (reader.Read()) map[reader.GetString(0)] = reader.GetString(1);
            return map;
        });
        return types.TryGetValue(column, out string type) ? type : null;
    }
}

static class Sql
{
    /// <summary>Splits a batch into statements at semicolons outside strings, brackets and comments.</summary>
    public static List<string> Split(string text)
    {
        var statements = new List<string>();
        var current = new StringBuilder();
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            if (c == '\'' || c == '"' || c == '[')
            {
                char end = c == '[' ? ']' : c;
                current.Append(c);
                for (i++; i < text.Length; i++)
                {
                    current.Append(text[i]);
                    if (text[i] != end) continue;
                    if (i + 1 < text.Length && text[i + 1] == end) current.Append(text[++i]);
                    else break;
                }
            }
            else if (c == '-' && i + 1 < text.Length && text[i + 1] == '-')
            {
                while (i < text.Length && text[i] != '\n') i++;
                current.Append('\n');
            }
            else if (c == ';')
            {
                statements.Add(current.ToString());
                current.Clear();
            }
            else current.Append(c);
        }
        statements.Add(current.ToString());
        return statements.Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
    }

    /// <summary>The T-SQL forms that SQLite spells otherwise.</summary>
    public static string Translate(string statement)
    {
        // Here @@IDENTITY becomes SQLite's last_insert_rowid(), which gives 0 when no row has been
        // inserted on the connection; SQL Server's @@IDENTITY gives NULL in that case.
        statement = Regex.Replace(statement, @"@@IDENTITY", "last_insert_rowid()", RegexOptions.IgnoreCase);
        return Regex.Replace(statement, @"\bDATEADD\s*\(\s*(\w+)\s*,", "DATEADD('$1',", RegexOptions.IgnoreCase);
    }

    /// <summary>A quoted 'yyyyMMdd', 'yyyy-MM-dd' or 'yyyy/M/d' literal (with an optional time) compared
    /// with a column that isDate names is read as a date, as SQL Server reads it against a DATETIME column,
    /// and written as the stand-in stores dates.</summary>
    public static string DateLiterals(string statement, Func<string, bool> isDate)
    {
        return Regex.Replace(statement,
            @"(\w+)(\]?\s*(?:<=|>=|=|<|>)\s*)'(\d{8}|\d{4}-\d{1,2}-\d{1,2}|\d{4}/\d{1,2}/\d{1,2})((?:[ T]\d{1,2}:\d{2}(?::\d{2}(?:\.\d{1,3})?)?)?)'",
            m =>
            {
                if (!isDate(m.Groups[1].Value)) return m.Value;
                string date = Regex.Replace(m.Groups[3].Value, @"^(\d{4})(\d{2})(\d{2})$", "$1-$2-$3").Replace('/', '-');
                if (!DateTime.TryParse(date + m.Groups[4].Value.Replace('T', ' '), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime value))
                    throw new TdsException(241, "Conversion failed when converting date and/or time from character string.");
                return m.Groups[1].Value + m.Groups[2].Value + "'" + Dates.Format(value) + "'";
            });
    }

    public static string TranslateDdl(string statement)
    {
        statement = Regex.Replace(statement, @"\bINT\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)\s+(NOT\s+NULL\s+)?PRIMARY\s+KEY", "INTEGER PRIMARY KEY AUTOINCREMENT", RegexOptions.IgnoreCase);
        statement = Regex.Replace(statement, @"\(\s*MAX\s*\)", "(-1)", RegexOptions.IgnoreCase);
        // Character columns compare without regard to case, as under SQL Server's default collation.
        if (Regex.IsMatch(statement, @"^CREATE\s+TABLE\b", RegexOptions.IgnoreCase))
            statement = Regex.Replace(statement, @"\b(N?(?:VAR)?CHAR|N?TEXT)\b(\s*\(\s*-?\d+\s*\))?", "$0 COLLATE NOCASE", RegexOptions.IgnoreCase);
        return Regex.Replace(statement, @"\bDEFAULT\s+(GETDATE\s*\(\s*\))", "DEFAULT ($1)", RegexOptions.IgnoreCase);
    }
}

/// <summary>SQL Server's datetime: days since 1900-01-01 and 1/300 s ticks; stored in SQLite as text.</summary>
static class Dates
{
    static readonly DateTime Epoch = new DateTime(1900, 1, 1);
    const double TicksPer300th = TimeSpan.TicksPerSecond / 300.0;

    public static void ToTds(DateTime value, out int days, out uint ticks)
    {
        days = (value.Date - Epoch).Days;
        ticks = (uint)Math.Round((value - value.Date).Ticks / TicksPer300th);
        if (ticks >= 300u * 86400u) { days++; ticks = 0; }
    }

    public static DateTime FromTds(int days, uint ticks) => Epoch.AddDays(days).AddTicks((long)Math.Round(ticks * TicksPer300th));

    public static string Format(DateTime value)
    {
        ToTds(value, out int days, out uint ticks);
        return FromTds(days, ticks).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
    }

    public static DateTime Parse(string text) => DateTime.Parse(text, CultureInfo.InvariantCulture);

    public static DateTime Add(string part, long n, DateTime date)
    {
        switch (part.ToLowerInvariant())
        {
            case "year": case "yy": case "yyyy": return date.AddYears((int)n);
            case "month": case "mm": case "m": return date.AddMonths((int)n);
            case "day": case "dd": case "d": return date.AddDays(n);
            case "hour": case "hh": return date.AddHours(n);
            case "minute": case "mi": case "n": return date.AddMinutes(n);
            case "second": case "ss": case "s": return date.AddSeconds(n);
            // Only year, month, day, hour, minute and second are accepted. SQL Server's DATEADD
            // also takes parts such as quarter, week and millisecond, which this stub rejects with
            // error 155.
            default: throw new TdsException(155, "'" + part + "' is not a recognized dateadd option.", 15);
        }
    }
}

/// <summary>Little-endian writer of TDS tokens.</summary>
class TdsWriter
{
    public readonly MemoryStream Buffer = new MemoryStream();
    public void Byte(int b) => Buffer.WriteByte((byte)b);
    public void Bytes(byte[] b) => Buffer.Write(b, 0, b.Length);
    public void UShort(int v) { Byte(v); Byte(v >> 8); }
    public void Int(int v) => Bytes(BitConverter.GetBytes(v));
    public void UInt(uint v) => Bytes(BitConverter.GetBytes(v));
    public void Long(long v) => Bytes(BitConverter.GetBytes(v));
    public void BVarChar(string s) { Byte(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
    public void UsVarChar(string s) { UShort(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
    public byte[] ToArray() => Buffer.ToArray();

    public void Done(int token, int status, int command, long count)
    {
        Byte(token);
        UShort(status);
        UShort(command);
        Long(count);
    }

    public void EnvChange(int type, byte[] newValue, byte[] oldValue)
    {
        Byte(0xE3);
        UShort(3 + newValue.Length + oldValue.Length);
        Byte(type);
        Byte(newValue.Length);
        Bytes(newValue);
        Byte(oldValue.Length);
        Bytes(oldValue);
    }

    public void EnvChange(int type, string newValue, string oldValue)
    {
        Byte(0xE3);
        UShort(3 + 2 * (newValue.Length + oldValue.Length));
        Byte(type);
        BVarChar(newValue);
        BVarChar(oldValue);
    }

    public void Error(int number, byte errorClass, string message)
    {
        var body = new TdsWriter();
        body.Int(number);
        body.Byte(1);
        body.Byte(errorClass);
        body.UsVarChar(message);
        body.BVarChar("SqlServerStandIn");
        body.BVarChar("");
        // The state and line number are always 1 here, whereas SQL Server reports the line in the
        // batch where the error arose.
        body.Int(1);
        Byte(0xAA);
        UShort((int)body.Buffer.Length);
        Bytes(body.ToArray());
    }
}

/// <summary>Reader of a client message's payload.</summary>
class TdsReader
{
    readonly byte[] data;
    public int Pos;
    public TdsReader(byte[] data, int pos) { this.data = data; Pos = pos; }
    public bool More => Pos < data.Length;
    public byte Byte() => data[Pos++];
    public byte[] Bytes(int n) { var b = new byte[n]; Array.Copy(data, Pos, b, 0, n); Pos += n; return b; }
    public ushort UShort() { ushort v = BitConverter.ToUInt16(data, Pos); Pos += 2; return v; }
    public int Int() { int v = BitConverter.ToInt32(data, Pos); Pos += 4; return v; }
    public uint UInt() { uint v = BitConverter.ToUInt32(data, Pos); Pos += 4; return v; }
    public long Long() { long v = BitConverter.ToInt64(data, Pos); Pos += 8; return v; }
    public string Unicode(int chars) => Encoding.Unicode.GetString(Bytes(chars * 2));

    public byte[] Plp()
    {
        if ((ulong)Long() == ulong.MaxValue) return null;
        var all = new MemoryStream();
        for (int n = Int(); n != 0; n = Int()) all.Write(Bytes(n), 0, n);
        return all.ToArray();
    }

    /// <summary>Reads one parameter's TYPE_INFO and value (the types SqlClient sends for string, int,
    /// long, short, byte, bool, DateTime, decimal and byte[]); gives the value as SQLite takes it.</summary>
    public object TypedValue()
    {
        byte type = Byte();
        switch (type)
        {
            case 0x26: case 0x68: case 0x6F:
            {
                Byte();
                int len = Byte();
                if (len == 0) return null;
                if (type == 0x68) return Byte() != 0 ? 1L : 0L;
                if (type == 0x6F) return Dates.Format(Dates.FromTds(Int(), UInt()));
                return len == 1 ? Byte() : len == 2 ? BitConverter.ToInt16(Bytes(2), 0) : len == 4 ? Int() : Long();
            }
            case 0x6A: case 0x6C:
            {
                Byte();
                Byte();
                int scale = Byte();
                int len = Byte();
                if (len == 0) return null;
                bool positive = Byte() == 1;
                var magnitude = new BigInteger(Bytes(len - 1), isUnsigned: true);
                decimal value = (decimal)magnitude / (decimal)BigInteger.Pow(10, scale);
                // Decimal parameters reach SQLite as double, so digits beyond a double's precision
                // are lost; SQL Server keeps decimal values exact.
                return (double)(positive ? value : -value);
            }
            case 0xE7: case 0xA5:
            {
                int maxLength = UShort();
                if (type != 0xA5) Bytes(5);
                byte[] raw;
                if (maxLength == 0xFFFF) raw = Plp();
                else
                {
                    int len = UShort();
                    raw = len == 0xFFFF ? null : Bytes(len);
                }
                return raw == null || type == 0xA5 ? raw : Encoding.Unicode.GetString(raw);
            }
            default:
                // Other parameter types, such as uniqueidentifier, are refused here, though SQL
                // Server accepts them.
                throw new TdsException(8009, "The stand-in does not take parameters of TDS type 0x" + type.ToString("X2") + ".");
        }
    }
}

/// <summary>One result column as sent in COLMETADATA.</summary>
class Column
{
    public string Name, Table, BaseName;
    public char Kind;          // I int, B bit, D datetime, N decimal, M money, F float, S string, X binary
    public int Length;         // bytes for I and for S/X (-1: max)
    public byte Precision = 18, Scale;
    public bool Nullable = true, Key, Identity, Expression;

    /// <summary>Maps a declared T-SQL type such as NVARCHAR(50), DECIMAL(18,2) or NTEXT.</summary>
    public void SetType(string declared)
    {
        var m = Regex.Match(declared.Trim().ToLowerInvariant(), @"^(\w+)\s*(?:\(\s*(-?\d+)\s*(?:,\s*(\d+)\s*)?\))?");
        string name = m.Groups[1].Value;
        int size = m.Groups[2].Success ? int.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture) : 0;
        switch (name)
        {
            case "int": case "integer": Kind = 'I'; Length = 4; break;
            case "bigint": Kind = 'I'; Length = 8; break;
            case "smallint": Kind = 'I'; Length = 2; break;
            case "tinyint": Kind = 'I'; Length = 1; break;
            case "bit": Kind = 'B'; break;
            case "datetime": case "smalldatetime": case "date": case "datetime2": Kind = 'D'; break;
            case "decimal": case "numeric":
                Kind = 'N';
                Precision = (byte)(m.Groups[2].Success ? size : 18);
                Scale = (byte)(m.Groups[3].Success ? int.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture) : 0);
                break;
            case "money": case "smallmoney": Kind = 'M'; break;
            case "float": case "real": Kind = 'F'; break;
            case "image": Kind = 'X'; Length = -1; break;
            case "varbinary": case "binary": Kind = 'X'; Length = size <= 0 || size > 8000 ? -1 : size; break;
            case "ntext": case "text": case "xml": Kind = 'S'; Length = -1; break;
            default:
                // Every string goes out as nvarchar, two bytes a character.
                Kind = 'S';
                Length = !m.Groups[2].Success ? 8000 : size <= 0 || 2 * size > 8000 ? -1 : 2 * size;
                break;
        }
    }

    /// <summary>The type of an expression column, from the values it holds.</summary>
    public void InferType(IEnumerable<object> values)
    {
        object first = values.FirstOrDefault(v => v != null);
        if (first is long) SetType(values.All(v => v == null || (long)v >= int.MinValue && (long)v <= int.MaxValue) ? "int" : "bigint");
        else if (first is double) SetType("float");
        else if (first is byte[]) SetType("varbinary(max)");
        else if (first is string) SetType("nvarchar(4000)");
        else SetType("int");
        Nullable = true;
    }

    bool Fixed => !Nullable && "IBDMF".IndexOf(Kind) >= 0;

    byte FixedType => Kind == 'I' ? (byte)(Length == 1 ? 0x30 : Length == 2 ? 0x34 : Length == 4 ? 0x38 : 0x7F)
        : Kind == 'B' ? (byte)0x32 : Kind == 'D' ? (byte)0x3D : Kind == 'M' ? (byte)0x3C : (byte)0x3E;

    static readonly byte[] Collation = { 0x04, 0x08, 0xD0, 0x00, 0x00 };

    public void WriteMetadata(TdsWriter w)
    {
        w.UInt(0);
        int updatable = Identity || Expression ? 0 : 2;
        w.UShort((Nullable ? 1 : 0) | updatable << 2 | (Identity ? 0x10 : 0));
        // As SQL Server does, a NOT NULL column of a fixed-length type goes out as that type, without length bytes.
        if (Fixed) { w.Byte(FixedType); w.BVarChar(Name); return; }
        switch (Kind)
        {
            case 'I': w.Byte(0x26); w.Byte(Length); break;
            case 'B': w.Byte(0x68); w.Byte(1); break;
            case 'D': w.Byte(0x6F); w.Byte(8); break;
            case 'N': w.Byte(0x6C); w.Byte(17); w.Byte(Precision); w.Byte(Scale); break;
            case 'M': w.Byte(0x6E); w.Byte(8); break;
            case 'F': w.Byte(0x6D); w.Byte(8); break;
            case 'S': w.Byte(0xE7); w.UShort(Length < 0 ? 0xFFFF : Length); w.Bytes(Collation); break;
            default: w.Byte(0xA5); w.UShort(Length < 0 ? 0xFFFF : Length); break;
        }
        w.BVarChar(Name);
    }

    public void WriteValue(TdsWriter w, object value)
    {
        if (value == null)
        {
            if (Kind == 'S' || Kind == 'X')
            {
                if (Length < 0) w.Long(-1);
                else w.UShort(0xFFFF);
            }
            else w.Byte(0);
            return;
        }
        var inv = CultureInfo.InvariantCulture;
        switch (Kind)
        {
            case 'I':
            {
                long v = Convert.ToInt64(value, inv);
                if (!Fixed) w.Byte(Length);
                w.Bytes(BitConverter.GetBytes(v).Take(Length).ToArray());
                break;
            }
            case 'B': if (!Fixed) w.Byte(1); w.Byte(Convert.ToInt64(value, inv) != 0 ? 1 : 0); break;
            case 'D':
            {
                Dates.ToTds(Dates.Parse(Convert.ToString(value, inv)), out int days, out uint ticks);
                if (!Fixed) w.Byte(8);
                w.Int(days);
                w.UInt(ticks);
                break;
            }
            case 'N':
            {
                decimal d = Convert.ToDecimal(value, inv) * (decimal)BigInteger.Pow(10, Scale);
                var units = new BigInteger(Math.Round(d));
                byte[] magnitude = BigInteger.Abs(units).ToByteArray(isUnsigned: true);
                w.Byte(17);
                w.Byte(units.Sign < 0 ? 0 : 1);
                w.Bytes(magnitude);
                w.Bytes(new byte[16 - magnitude.Length]);
                break;
            }
            case 'M':
            {
                long units = (long)Math.Round(Convert.ToDecimal(value, inv) * 10000m);
                if (!Fixed) w.Byte(8);
                w.Int((int)(units >> 32));
                w.UInt((uint)units);
                break;
            }
            case 'F': if (!Fixed) w.Byte(8); w.Bytes(BitConverter.GetBytes(Convert.ToDouble(value, inv))); break;
            default:
            {
                byte[] bytes = Kind == 'X'
                    ? value as byte[] ?? Encoding.UTF8.GetBytes(Convert.ToString(value, inv))
                    : Encoding.Unicode.GetBytes(value is byte[] b ? Encoding.UTF8.GetString(b) : Convert.ToString(value, inv));
                if (Length < 0)
                {
                    w.Long(bytes.Length);
                    if (bytes.Length > 0) { w.Int(bytes.Length); w.Bytes(bytes); }
                    w.Int(0);
                }
                else
                {
                    w.UShort(bytes.Length);
                    w.Bytes(bytes);
                }
                break;
            }
        }
    }
}

/// <summary>One client connection.</summary>
class Session
{
    const int SELECT = 0xC1, INSERT = 0xC3, DELETE = 0xC4, UPDATE = 0xC5;
    const int DONE_MORE = 0x01, DONE_ERROR = 0x02, DONE_COUNT = 0x10;

    readonly TcpClient client;
    readonly NetworkStream stream;
    SqliteConnection db;
    SqliteTransaction transaction;
    long transactionId;
    bool fmtOnly, browse;
    int packetSize = 4096;
    byte packetId;

    public Session(TcpClient client)
    {
        this.client = client;
        client.NoDelay = true;
        stream = client.GetStream();
    }

    public void Run()
    {
        try
        {
            while (ReadMessage(out byte type, out byte status, out byte[] payload))
            {
                // A reset-connection flag only rolls back the open transaction and clears the
                // FMTONLY and NO_BROWSETABLE flags. SQL Server resets much more session state on
                // reset, such as temporary tables and other SET options.
                if ((status & 0x08) != 0) Reset(true);
                else if ((status & 0x10) != 0) Reset(false);
                // Any other message type gets no reply, including an attention (cancel) from the
                // client; SQL Server acknowledges an attention with a DONE token.
                switch (type)
                {
                    case 0x12: PreLogin(); break;
                    case 0x10: if (!Login(payload)) return; break;
                    case 0x01: Batch(payload); break;
                    case 0x03: Rpc(payload); break;
                    case 0x0E: TransactionRequest(payload); break;
                }
            }
        }
        catch (IOException) { }
        catch (Exception e) { Console.Error.WriteLine(e); }
        finally
        {
            transaction?.Dispose();
            db?.Dispose();
            client.Close();
        }
    }

    void Reset(bool withTransaction)
    {
        if (withTransaction && transaction != null)
        {
            transaction.Rollback();
            transaction = null;
        }
        fmtOnly = browse = false;
    }

    bool ReadMessage(out byte type, out byte status, out byte[] payload)
    {
        var all = new MemoryStream();
        type = status = 0;
        bool first = true;
        var header = new byte[8];
        while (true)
        {
            if (!ReadExactly(header)) { payload = null; return false; }
            if (first) { type = header[0]; status = header[1]; first = false; }
            var body = new byte[(header[2] << 8 | header[3]) - 8];
            if (!ReadExactly(body)) { payload = null; return false; }
            all.Write(body, 0, body.Length);
            if ((header[1] & 0x01) != 0) break;
        }
        payload = all.ToArray();
        return true;
    }

    bool ReadExactly(byte[] buffer)
    {
        for (int read = 0, n; read < buffer.Length; read += n)
        {
            n = stream.Read(buffer, read, buffer.Length - read);
            if (n == 0) return false;
        }
        return true;
    }

    void Send(TdsWriter w)
    {
        byte[] data = w.ToArray();
        int max = packetSize - 8, offset = 0;
        do
        {
            int n = Math.Min(max, data.Length - offset);
            bool last = offset + n >= data.Length;
            var packet = new byte[n + 8];
            packet[0] = 0x04;
            packet[1] = (byte)(last ? 1 : 0);
            packet[2] = (byte)((n + 8) >> 8);
            packet[3] = (byte)(n + 8);
            packet[5] = 0x34;
            packet[6] = packetId++;
            Array.Copy(data, offset, packet, 8, n);
            stream.Write(packet, 0, packet.Length);
            offset += n;
        } while (offset < data.Length);
    }

    void PreLogin()
    {
        var w = new TdsWriter();
        // VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS; then their data.
        int[][] options = { new[] { 0, 6 }, new[] { 1, 1 }, new[] { 2, 1 }, new[] { 3, 4 }, new[] { 4, 1 } };
        int offset = options.Length * 5 + 1;
        foreach (int[] o in options)
        {
            w.Byte(o[0]);
            w.Byte(offset >> 8); w.Byte(offset);
            w.Byte(o[1] >> 8); w.Byte(o[1]);
            offset += o[1];
        }
        w.Byte(0xFF);
        w.Bytes(new byte[] { 15, 0, 0x07, 0xD0, 0, 0 });
        w.Byte(2);
        w.Byte(0);
        w.Int(0);
        w.Byte(0);
        Send(w);
    }

    bool Login(byte[] p)
    {
        // The user name and password in LOGIN7 are never read, so any credentials are accepted;
        // SQL Server authenticates the login.
        int requested = BitConverter.ToInt32(p, 8);
        if (requested >= 512 && requested <= 32767) packetSize = requested;
        string database = Encoding.Unicode.GetString(p, BitConverter.ToUInt16(p, 68), BitConverter.ToUInt16(p, 70) * 2);
        var w = new TdsWriter();
        // An empty database name fails the login here, whereas SQL Server opens the login's
        // default database.
        string file = database.Length == 0 ? null : Catalogs.FileOf(database);
        if (file == null)
        {
            w.Error(4060, 11, "Cannot open database \"" + database + "\" requested by the login. The login failed.");
            w.Done(0xFD, DONE_ERROR, 0, 0);
            Send(w);
            return false;
        }
        db = Catalogs.Open(file);
        w.EnvChange(1, database, "master");
        w.EnvChange(7, new byte[] { 0x04, 0x08, 0xD0, 0x00, 0x00 }, new byte[0]);
        var ack = new TdsWriter();
        ack.Byte(1);
        ack.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
        ack.BVarChar("SqlServerStandIn");
        ack.Bytes(new byte[] { 15, 0, 0x07, 0xD0 });
        w.Byte(0xAD);
        w.UShort((int)ack.Buffer.Length);
        w.Bytes(ack.ToArray());
        string size = packetSize.ToString(CultureInfo.InvariantCulture);
        w.EnvChange(4, size, size);
        w.Done(0xFD, 0, 0, 0);
        Send(w);
        return true;
    }

    static int SkipHeaders(byte[] p) => BitConverter.ToInt32(p, 0);

    void Batch(byte[] p)
    {
        int start = SkipHeaders(p);
        Execute(Encoding.Unicode.GetString(p, start, p.Length - start), new List<KeyValuePair<string, object>>(), false);
    }

    void Rpc(byte[] p)
    {
        var r = new TdsReader(p, SkipHeaders(p));
        int nameLength = r.UShort();
        string procedure = nameLength == 0xFFFF ? (r.UShort() == 10 ? "sp_executesql" : "?") : r.Unicode(nameLength);
        r.UShort();
        var parameters = new List<KeyValuePair<string, object>>();
        while (r.More)
        {
            string name = r.Unicode(r.Byte());
            r.Byte();
            parameters.Add(new KeyValuePair<string, object>(name, r.TypedValue()));
        }
        // Only sp_executesql runs here; every other procedure gets error 2812, though SQL Server
        // would run it.
        if (!string.Equals(procedure, "sp_executesql", StringComparison.OrdinalIgnoreCase) || parameters.Count == 0)
        {
            var w = new TdsWriter();
            w.Error(2812, 16, "Could not find stored procedure '" + procedure + "'.");
            w.Done(0xFE, DONE_ERROR, 0, 0);
            Send(w);
            return;
        }
        Execute(parameters[0].Value as string ?? "", parameters.Skip(2).ToList(), true);
    }

    void TransactionRequest(byte[] p)
    {
        var r = new TdsReader(p, SkipHeaders(p));
        int request = r.UShort();
        var w = new TdsWriter();
        try
        {
            // Only begin (5), commit (7) and rollback (8) act. Any other transaction request gets
            // a plain DONE and does nothing, while SQL Server also serves requests such as
            // savepoints.
            if (request == 5) Begin(w);
            else if (request == 7 || request == 8)
            {
                if (transaction == null) throw new TdsException(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
                if (request == 7) transaction.Commit(); else transaction.Rollback();
                transaction.Dispose();
                transaction = null;
                w.EnvChange(request == 7 ? 9 : 10, new byte[0], BitConverter.GetBytes(transactionId));
            }
            w.Done(0xFD, 0, 0, 0);
        }
        catch (Exception e)
        {
            WriteError(w, e);
            w.Done(0xFD, DONE_ERROR, 0, 0);
        }
        Send(w);
    }

    void Begin(TdsWriter w)
    {
        transaction = db.BeginTransaction();
        w.EnvChange(8, BitConverter.GetBytes(++transactionId), new byte[0]);
    }

    static void WriteError(TdsWriter w, Exception e)
    {
        if (e is TdsException t) { w.Error(t.Number, t.Class, t.Message); return; }
        // Any SQLite failure other than a missing table goes out as error 50000 with SQLite's own
        // message. Only "no such table" is mapped to SQL Server's number 208.
        string message = e.Message;
        int number = 50000;
        var m = Regex.Match(message, @"no such table: (?:\w+\.)?(\w+)");
        if (m.Success) { number = 208; message = "Invalid object name '" + m.Groups[1].Value + "'."; }
        w.Error(number, 16, message);
    }

    void Execute(string text, List<KeyValuePair<string, object>> parameters, bool rpc)
    {
        var w = new TdsWriter();
        int doneToken = rpc ? 0xFF : 0xFD, finalStatus = 0;
        // The first failing statement ends the rest of the batch here; SQL Server goes on to the
        // next statement after many statement-level errors.
        try
        {
            foreach (string statement in Sql.Split(text))
            {
                // The client appends its SET options to a statement without a semicolon.
                foreach (string part in Regex.Split(statement, @"(?=\bSET\s+(?:FMTONLY|NO_BROWSETABLE)\s+(?:ON|OFF)\b)", RegexOptions.IgnoreCase))
                {
                    if (part.Trim().Length > 0) Statement(w, part.Trim(), parameters, doneToken);
                }
            }
        }
        catch (Exception e)
        {
            WriteError(w, e);
            finalStatus = DONE_ERROR;
        }
        if (rpc)
        {
            w.Byte(0x79);
            w.Int(finalStatus == 0 ? 0 : -6);
            w.Done(0xFE, finalStatus, 0, 0);
        }
        else w.Done(0xFD, finalStatus, 0, 0);
        Send(w);
    }

    void Statement(TdsWriter w, string statement, List<KeyValuePair<string, object>> parameters, int doneToken)
    {
        var set = Regex.Match(statement, @"^SET\s+(\w+)\s+(ON|OFF)$", RegexOptions.IgnoreCase);
        if (set.Success)
        {
            bool on = set.Groups[2].Value.Equals("ON", StringComparison.OrdinalIgnoreCase);
            if (set.Groups[1].Value.Equals("FMTONLY", StringComparison.OrdinalIgnoreCase)) fmtOnly = on;
            if (set.Groups[1].Value.Equals("NO_BROWSETABLE", StringComparison.OrdinalIgnoreCase)) browse = on;
            w.Done(doneToken, DONE_MORE, 0, 0);
            return;
        }
        // This only checks that the table exists. Unlike SQL Server's procedure, it sets up no
        // full-text indexing.
        var fullText = Regex.Match(statement, @"^(?:EXEC(?:UTE)?\s+)?sp_fulltext_table\s+'((?:[^']|'')*)'\s*,\s*'(\w+)'$", RegexOptions.IgnoreCase);
        if (fullText.Success)
        {
            string table = fullText.Groups[1].Value.Replace("''", "'");
            using var check = db.CreateCommand();
            check.Transaction = transaction;
            check.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name=@t COLLATE NOCASE";
            check.Parameters.AddWithValue("@t", table);
            if ((long)check.ExecuteScalar() == 0)
                throw new TdsException(15009, "The object '" + table + "' does not exist in database '" + Path.GetFileNameWithoutExtension(db.DataSource) + "' or is invalid for this operation.");
            w.Done(doneToken, DONE_MORE, 0, 0);
            return;
        }
        string verb = Regex.Match(statement, @"^\w+").Value.ToUpperInvariant();
        int command = verb == "SELECT" ? SELECT : verb == "INSERT" ? INSERT : verb == "DELETE" ? DELETE : verb == "UPDATE" ? UPDATE : 0;
        if (fmtOnly && command != SELECT)
        {
            w.Done(doneToken, DONE_MORE, 0, 0);
            return;
        }
        using var sqlite = db.CreateCommand();
        sqlite.Transaction = transaction;
        sqlite.CommandText = Sql.Translate(Sql.DateLiterals(statement, IsDateColumn(statement)));
        foreach (var parameter in parameters)
        {
            if (Regex.IsMatch(statement, Regex.Escape(parameter.Key) + @"\b", RegexOptions.IgnoreCase))
                sqlite.Parameters.AddWithValue(parameter.Key, parameter.Value ?? DBNull.Value);
        }
        using SqliteDataReader reader = sqlite.ExecuteReader();
        if (reader.FieldCount == 0)
        {
            w.Done(doneToken, DONE_MORE | DONE_COUNT, command, Math.Max(reader.RecordsAffected, 0));
            return;
        }
        DataTable schema = reader.GetSchemaTable();
        var rows = new List<object[]>();
        while (!fmtOnly && reader.Read())
        {
            var row = new object[reader.FieldCount];
            for (int i = 0; i < row.Length; i++) row[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
            rows.Add(row);
        }
        var columns = new List<Column>();
        for (int i = 0; i < reader.FieldCount; i++)
        {
            DataRow info = schema.Rows[i];
            var column = new Column { Name = reader.GetName(i) };
            string table = info["BaseTableName"] as string, baseName = info["BaseColumnName"] as string;
            string declared = string.IsNullOrEmpty(table) || string.IsNullOrEmpty(baseName) ? null : Catalogs.DeclaredType(db, transaction, table, baseName);
            if (declared == null)
            {
                column.Expression = true;
                if (Regex.IsMatch(statement, @"^SELECT\s+@@IDENTITY$", RegexOptions.IgnoreCase)) column.SetType("numeric(38,0)");
                else column.InferType(rows.Select(r => r[i]));
            }
            else
            {
                column.SetType(declared);
                column.Table = table;
                column.BaseName = baseName;
                column.Key = info["IsKey"] is bool key && key;
                column.Identity = info["IsAutoIncrement"] is bool identity && identity;
                column.Nullable = !column.Identity && (!(info["AllowDBNull"] is bool allow) || allow);
            }
            columns.Add(column);
        }
        w.Byte(0x81);
        w.UShort(columns.Count);
        foreach (Column column in columns) column.WriteMetadata(w);
        if (browse) WriteBrowseInfo(w, columns);
        foreach (object[] row in rows)
        {
            w.Byte(0xD1);
            for (int i = 0; i < columns.Count; i++) columns[i].WriteValue(w, row[i]);
        }
        w.Done(doneToken, DONE_MORE | (fmtOnly ? 0 : DONE_COUNT), SELECT, rows.Count);
    }

    /// <summary>Whether a column of a table that the statement names is declared as a date.
    /// The tables are looked up only when a date-like literal is met, not for every statement.</summary>
    Func<string, bool> IsDateColumn(string statement) => column =>
        Regex.Matches(statement, @"\b(?:FROM|JOIN|UPDATE|INTO)\s+\[?(\w+)", RegexOptions.IgnoreCase)
            .Any(table => Regex.IsMatch(Catalogs.DeclaredType(db, transaction, table.Groups[1].Value, column) ?? "", @"^\s*(small)?date", RegexOptions.IgnoreCase));

    /// <summary>TABNAME and COLINFO: each column's base table, base name and key flag.</summary>
    static void WriteBrowseInfo(TdsWriter w, List<Column> columns)
    {
        var tables = columns.Where(c => c.Table != null).Select(c => c.Table).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        var names = new TdsWriter();
        foreach (string table in tables) { names.Byte(1); names.UsVarChar(table); }
        w.Byte(0xA4);
        w.UShort((int)names.Buffer.Length);
        w.Bytes(names.ToArray());
        var info = new TdsWriter();
        for (int i = 0; i < columns.Count; i++)
        {
            Column c = columns[i];
            bool renamed = c.BaseName != null && c.BaseName != c.Name;
            info.Byte(i + 1);
            info.Byte(c.Table == null ? 0 : tables.FindIndex(t => string.Equals(t, c.Table, StringComparison.OrdinalIgnoreCase)) + 1);
            info.Byte((c.Expression ? 0x04 : 0) | (c.Key ? 0x08 : 0) | (renamed ? 0x20 : 0));
            if (renamed) info.BVarChar(c.BaseName);
        }
        w.Byte(0xA5);
        w.UShort((int)info.Buffer.Length);
        w.Bytes(info.ToArray());
    }
}
