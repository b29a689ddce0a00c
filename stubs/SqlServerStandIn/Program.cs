// SQL Server stand-in: the machines that run ZenraLix.Scheduler's tests and example have no SQL Server.
// This small TDS 7.4 server takes System.Data.SqlClient's unencrypted connections on 127.0.0.1 and runs
// each stored-procedure call (RPC) as the PostgreSQL function of the same name, with its parameters by
// name, through Npgsql. Rows come back as a result set, OUTPUT parameters take the value of the column of
// the same name, and a PostgreSQL error comes back as an ERROR token.
// Usage: SqlServerStandIn <port> <Npgsql connection string>
using System.Net;
using System.Net.Sockets;
using System.Text;
using Npgsql;

Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
var dataSource = NpgsqlDataSource.Create(args[1]);
var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
listener.Start();
Console.WriteLine($"SQL Server stand-in listening on {listener.LocalEndpoint}");
while (true)
{
    var client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(() => new Session(client, dataSource).RunAsync());
}

/// <summary>One client connection: reads TDS messages and answers each.</summary>
class Session(TcpClient client, NpgsqlDataSource dataSource)
{
    const byte PreLogin = 0x12, Login7 = 0x10, Rpc = 0x03, Attention = 0x06, TabularResult = 0x04;
    readonly NetworkStream stream = client.GetStream();
    int packetSize = 4096;

    public async Task RunAsync()
    {
        using (client)
        {
            try
            {
                while (await ReadMessageAsync() is var (type, message) && message != null)
                {
                    var reply = new TdsWriter();
                    if (type == PreLogin) WritePreLoginReply(reply);
                    else if (type == Login7) WriteLoginReply(message, reply);
                    else if (type == Rpc) await RunProcedureAsync(message, reply);
                    else if (type == Attention) reply.Done(0xFD, 0x0020, 0);
                    else
                    {
                        // Only pre-login, login, RPC and attention messages are served; anything
                        // else, including a SQL batch that SQL Server would run, gets this error.
                        reply.Error($"The stand-in takes no request of type 0x{type:X2}.", "");
                        reply.Done(0xFD, 0x0002, 0);
                    }
                    await WriteMessageAsync(reply.ToArray());
                }
            }
            catch (IOException)
            {
            }
        }
    }

    async Task<(byte, byte[])> ReadMessageAsync()
    {
        var message = new MemoryStream();
        var header = new byte[8];
        byte type = 0, status = 0;
        while ((status & 0x01) == 0)
        {
            if (!await FillAsync(header)) return (0, null);
            type = header[0];
            status = header[1];
            var payload = new byte[(header[2] << 8 | header[3]) - 8];
            if (!await FillAsync(payload)) return (0, null);
            message.Write(payload);
        }
        return (type, message.ToArray());
    }

    async Task<bool> FillAsync(byte[] buffer)
    {
        for (int read = 0, count; read < buffer.Length; read += count)
            if ((count = await stream.ReadAsync(buffer.AsMemory(read))) == 0) return false;
        return true;
    }

    async Task WriteMessageAsync(byte[] message)
    {
        byte packetId = 1;
        var offset = 0;
        do
        {
            var length = Math.Min(packetSize - 8, message.Length - offset);
            var last = offset + length == message.Length;
            byte[] header = [TabularResult, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, packetId++, 0];
            await stream.WriteAsync(header);
            await stream.WriteAsync(message.AsMemory(offset, length));
            offset += length;
        } while (offset < message.Length);
    }

    /// <summary>Options VERSION, ENCRYPTION (not supported), INSTOPT and MARS, then their data.</summary>
    static void WritePreLoginReply(TdsWriter reply)
    {
        (byte option, byte[] data)[] options = [(0, [15, 0, 0x07, 0xD0, 0, 0]), (1, [2]), (2, [0]), (4, [0])];
        var offset = options.Length * 5 + 1;
        foreach (var (option, data) in options)
        {
            reply.Byte(option).Byte((byte)(offset >> 8)).Byte((byte)offset).Byte(0).Byte((byte)data.Length);
            offset += data.Length;
        }
        reply.Byte(0xFF);
        foreach (var (_, data) in options) reply.Bytes(data);
    }

    void WriteLoginReply(byte[] login, TdsWriter reply)
    {
        // The login is accepted without checking the user name or password, unlike SQL Server,
        // which rejects bad credentials.
        packetSize = BitConverter.ToInt32(login, 8);
        var database = Encoding.Unicode.GetString(login, BitConverter.ToUInt16(login, 68), BitConverter.ToUInt16(login, 70) * 2);
        // Any requested database name is reported as the current database without a check, whereas
        // SQL Server fails a login to a database it does not have.
        reply.EnvChange(1, w => w.BVarChar(database).BVarChar("master"));
        reply.EnvChange(7, w => w.Byte(5).Bytes(TdsWriter.Collation).Byte(0));
        reply.EnvChange(4, w => w.BVarChar(packetSize.ToString()).BVarChar(packetSize.ToString()));
        reply.Token(0xAD, w => w.Byte(1).Bytes([0x74, 0, 0, 4]).BVarChar("SQL Server stand-in").Bytes([15, 0, 0x07, 0xD0]));
        reply.Done(0xFD, 0, 0);
    }

    async Task RunProcedureAsync(byte[] request, TdsWriter reply)
    {
        var reader = new TdsReader(request, BitConverter.ToInt32(request, 0));
        var procedure = reader.UsVarChar();
        reader.UShort();
        var parameters = new List<(string name, bool output, object value)>();
        while (reader.More) parameters.Add(reader.Parameter());

        try
        {
            // Each call opens its own PostgreSQL connection, so session state and transactions do
            // not carry from one call to the next as they would within one SQL Server session.
            await using var connection = await dataSource.OpenConnectionAsync();
            await using var command = connection.CreateCommand();
            var arguments = new List<string>();
            // An OUTPUT parameter sent without a value is left out of the call, whereas SQL Server
            // passes it to the procedure.
            foreach (var (name, output, value) in parameters.Where(p => !p.output || p.value != null))
            {
                command.Parameters.Add(new NpgsqlParameter { Value = value ?? DBNull.Value });
                arguments.Add($"{Quote(name.Trim().TrimStart('@'))} => ${command.Parameters.Count}");
            }
            command.CommandText = $"SELECT * FROM {Quote(procedure)}({string.Join(", ", arguments)})";

            await using var rows = await command.ExecuteReaderAsync();
            var firstRow = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            if (!(rows.FieldCount == 1 && rows.GetDataTypeName(0) == "void"))
            {
                var columns = Enumerable.Range(0, rows.FieldCount).Select(i => (rows.GetName(i), rows.GetFieldType(i))).ToArray();
                reply.ColumnMetadata(columns);
                long count = 0;
                while (await rows.ReadAsync())
                {
                    var values = new object[rows.FieldCount];
                    rows.GetValues(values);
                    if (count++ == 0)
                        for (var i = 0; i < values.Length; i++) firstRow[columns[i].Item1] = values[i];
                    reply.Row(columns, values);
                }
                reply.Done(0xFF, 0x0010, count);
            }
            reply.Token(0x79, w => w.Int(0), withLength: false);
            for (var i = 0; i < parameters.Count; i++)
                if (parameters[i].output)
                    reply.ReturnValue(i, parameters[i].name, firstRow.GetValueOrDefault(parameters[i].name.Trim().TrimStart('@')));
            reply.Done(0xFE, 0, 0);
        }
        catch (NpgsqlException e)
        {
            reply.Error(e.Message, procedure);
            reply.Done(0xFE, 0x0002, 0);
        }
    }

    static string Quote(string name) => "\"" + name.ToLowerInvariant().Replace("\"", "\"\"") + "\"";
}

/// <summary>Reads an RPC request: ALL_HEADERS skipped, then the procedure name and its parameters.</summary>
class TdsReader(byte[] data, int position)
{
    static readonly DateTime Epoch = new(1900, 1, 1);

    public bool More => position < data.Length && data[position] != 0xFF && data[position] != 0xFE;

    public byte Byte() => data[position++];

    public ushort UShort() { var value = BitConverter.ToUInt16(data, position); position += 2; return value; }

    byte[] Take(int count) { var value = data[position..(position + count)]; position += count; return value; }

    public string UsVarChar() => Encoding.Unicode.GetString(Take(UShort() * 2));

    public (string, bool, object) Parameter()
    {
        var name = Encoding.Unicode.GetString(Take(Byte() * 2));
        var output = (Byte() & 0x01) != 0;
        return (name, output, Value(Byte()));
    }

    /// <summary>TYPE_INFO of the type, then its value: null where the client sends none.</summary>
    object Value(byte type)
    {
        switch (type)
        {
            case 0x26: // INTN
            case 0x68: // BITN
            case 0x6F: // DATETIMN
                Byte();
                var length = Byte();
                if (length == 0) return null;
                var bytes = Take(length);
                if (type == 0x68) return bytes[0] != 0;
                if (type == 0x6F)
                    return length == 4
                        ? Epoch.AddDays(BitConverter.ToUInt16(bytes, 0)).AddMinutes(BitConverter.ToUInt16(bytes, 2))
                        : Epoch.AddDays(BitConverter.ToInt32(bytes, 0)).AddMilliseconds(BitConverter.ToUInt32(bytes, 4) * 10 / 3.0);
                return length switch { 1 => bytes[0], 2 => BitConverter.ToInt16(bytes), 4 => BitConverter.ToInt32(bytes), _ => (object)BitConverter.ToInt64(bytes) };
            case 0xA7: // BIGVARCHAR
            case 0xAF: // BIGCHAR
            case 0xE7: // NVARCHAR
            case 0xEF: // NCHAR
                var maxLength = UShort();
                var encoding = type >= 0xE7 ? Encoding.Unicode : Encoding.GetEncoding(1252);
                Take(5);
                var text = maxLength == 0xFFFF ? Plp() : UShort() is var size && size == 0xFFFF ? null : Take(size);
                return text == null ? null : encoding.GetString(text);
            case 0xF1: // XML
                if (Byte() == 1) { Take(Byte() * 2); Take(Byte() * 2); Take(UShort() * 2); }
                var xml = Plp();
                return xml == null ? null : Encoding.Unicode.GetString(xml).TrimStart('\uFEFF');
            default:
                // A parameter of any other type throws out of the session, which closes the
                // connection, whereas SQL Server accepts such parameters.
                throw new NotSupportedException($"The stand-in reads no parameter of TDS type 0x{type:X2}.");
        }
    }

    /// <summary>Partially length-prefixed value: total length, then chunks up to a zero length.</summary>
    byte[] Plp()
    {
        var total = BitConverter.ToUInt64(Take(8));
        if (total == ulong.MaxValue) return null;
        var value = new MemoryStream();
        for (var chunk = BitConverter.ToInt32(Take(4)); chunk != 0; chunk = BitConverter.ToInt32(Take(4)))
            value.Write(Take(chunk));
        return value.ToArray();
    }
}

/// <summary>Writes the tokens of a tabular result.</summary>
class TdsWriter
{
    /// <summary>Latin1_General_CI_AS, code page 1252.</summary>
    public static readonly byte[] Collation = [0x09, 0x04, 0xD0, 0x00, 0x34];
    static readonly DateTime Epoch = new(1900, 1, 1);
    readonly MemoryStream buffer = new();

    public byte[] ToArray() => buffer.ToArray();
    public TdsWriter Byte(byte value) { buffer.WriteByte(value); return this; }
    public TdsWriter Bytes(byte[] value) { buffer.Write(value); return this; }
    public TdsWriter UShort(int value) => Bytes(BitConverter.GetBytes((ushort)value));
    public TdsWriter Int(int value) => Bytes(BitConverter.GetBytes(value));
    public TdsWriter Long(long value) => Bytes(BitConverter.GetBytes(value));
    public TdsWriter BVarChar(string value) => Byte((byte)value.Length).Bytes(Encoding.Unicode.GetBytes(value));
    public TdsWriter UsVarChar(string value) => UShort(value.Length).Bytes(Encoding.Unicode.GetBytes(value));

    /// <summary>A token, with its USHORT length where the token has one.</summary>
    public void Token(byte token, Action<TdsWriter> body, bool withLength = true)
    {
        var content = new TdsWriter();
        body(content);
        Byte(token);
        if (withLength) UShort((int)content.buffer.Length);
        Bytes(content.ToArray());
    }

    public void EnvChange(byte type, Action<TdsWriter> values) => Token(0xE3, w => values(w.Byte(type)));

    public void Done(byte token, int status, long count) => Byte(token).UShort(status).UShort(0).Long(count);

    /// <summary>
    /// Every error carries the same fixed values around its message, whatever PostgreSQL reported,
    /// whereas SQL Server sends the number and severity of the actual error.
    /// </summary>
    public void Error(string message, string procedure) =>
        Token(0xAA, w => w.Int(50000).Byte(1).Byte(16).UsVarChar(message).BVarChar("").BVarChar(procedure).Int(1));

    public void ColumnMetadata((string name, Type type)[] columns)
    {
        Byte(0x81).UShort(columns.Length);
        foreach (var (name, type) in columns)
        {
            Int(0).UShort(0x0001);
            TypeInfo(type);
            BVarChar(name);
        }
    }

    public void Row((string name, Type type)[] columns, object[] values)
    {
        Byte(0xD1);
        for (var i = 0; i < columns.Length; i++) Value(columns[i].type, values[i]);
    }

    public void ReturnValue(int ordinal, string name, object value)
    {
        var type = value == null || value is DBNull ? typeof(int) : value.GetType();
        Byte(0xAC).UShort(ordinal).BVarChar(name).Byte(0x01).Int(0).UShort(0x0001);
        TypeInfo(type);
        Value(type, value);
    }

    /// <summary>INTN, BITN and DATETIMN for their types; NVARCHAR(MAX) for everything else, as text.</summary>
    void TypeInfo(Type type)
    {
        if (type == typeof(int) || type == typeof(long) || type == typeof(short)) Byte(0x26).Byte((byte)IntSize(type));
        else if (type == typeof(bool)) Byte(0x68).Byte(1);
        else if (type == typeof(DateTime)) Byte(0x6F).Byte(8);
        else Byte(0xE7).UShort(0xFFFF).Bytes(Collation);
    }

    void Value(Type type, object value)
    {
        var isNull = value == null || value is DBNull;
        if (type == typeof(int) || type == typeof(long) || type == typeof(short))
        {
            if (isNull) Byte(0);
            else Byte((byte)IntSize(type)).Bytes(BitConverter.GetBytes(Convert.ToInt64(value))[..IntSize(type)]);
        }
        else if (type == typeof(bool))
        {
            if (isNull) Byte(0);
            else Byte(1).Byte((byte)((bool)value ? 1 : 0));
        }
        else if (type == typeof(DateTime))
        {
            if (isNull) { Byte(0); return; }
            var time = (DateTime)value;
            Byte(8).Int((time.Date - Epoch).Days).Int((int)Math.Round(time.TimeOfDay.TotalMilliseconds * 3 / 10));
        }
        else if (isNull) Long(-1);
        else
        {
            var text = Encoding.Unicode.GetBytes(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
            Long(text.Length);
            if (text.Length > 0) Int(text.Length).Bytes(text);
            Int(0);
        }
    }

    static int IntSize(Type type) => type == typeof(short) ? 2 : type == typeof(int) ? 4 : 8;
}
