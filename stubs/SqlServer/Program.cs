// Stand-in for Microsoft SQL Server, which can't be had on these machines. It speaks the part of
// TDS that the web application's System.Data.SqlClient uses (PRELOGIN without encryption, LOGIN7,
// RPC calls of stored procedures, transaction-manager requests) and hands each stored-procedure
// call to the PostgreSQL function of the same name through Npgsql. The functions live in
// schema.sql beside this file.
using System.Buffers.Binary;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using Npgsql;
using NpgsqlTypes;

// Accepts TCP connections on the loopback address and serves each one on its own task as a
// TdsSession. The session reads TDS messages and answers PRELOGIN. It answers LOGIN7 by opening a
// PostgreSQL connection with the client's own credentials and database. It runs each RPC as a call
// of the PostgreSQL function of the same name in schema public. TdsReader decodes the RPC
// parameters, and BuildCall turns them into a SELECT whose text arguments are cast to the
// function's argument types. TdsWriter encodes the rows, output values, errors and DONE tokens of
// the reply. Function descriptions are cached per session, and the PostgreSQL connection and any
// open transaction last as long as the TCP connection.
int port = int.Parse(Environment.GetEnvironmentVariable("SQLSERVER_STANDIN_PORT") ?? "1433");
string pgHost = Environment.GetEnvironmentVariable("SQLSERVER_STANDIN_PGHOST") ?? "127.0.0.1";
string pgPort = Environment.GetEnvironmentVariable("SQLSERVER_STANDIN_PGPORT") ?? "5432";
var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{port}, PostgreSQL at {pgHost}:{pgPort}");
while (true)
{
    TcpClient client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(() => new TdsSession(client, pgHost, pgPort).RunAsync());
}

/// <summary>TYPE_INFO of a TDS value as the client sent it, so a RETURNVALUE can use the same.</summary>
sealed record TdsType(byte Code, int Length, byte Precision, byte Scale, byte[] Raw)
{
    public bool IsPlp => Length == 0xFFFF && (Code == 0xE7 || Code == 0xA7 || Code == 0xA5 || Code == 0xEF || Code == 0xAF);
}

sealed record RpcParameter(string Name, bool IsOutput, bool IsDefault, TdsType Type, object Value);

sealed record PgArgument(string Name, string Type);

sealed record PgFunction(string Name, bool ReturnsCursors, List<PgArgument> Inputs);

sealed class TdsSession
{
    const byte PacketReply = 0x04;
    readonly TcpClient g_Client;
    readonly NetworkStream g_Stream;
    readonly string g_PgHost, g_PgPort;
    NpgsqlConnection g_Pg;
    NpgsqlTransaction g_Transaction;
    long g_TransactionId;
    int g_PacketSize = 4096;
    readonly Dictionary<string, PgFunction> g_Functions = new(StringComparer.OrdinalIgnoreCase);

    public TdsSession(TcpClient client, string pgHost, string pgPort)
    {
        g_Client = client;
        g_Stream = client.GetStream();
        g_PgHost = pgHost;
        g_PgPort = pgPort;
    }

    public async Task RunAsync()
    {
        try
        {
            while (true)
            {
                var (type, payload) = await ReadMessageAsync();
                if (payload == null)
                {
                    break;
                }
                switch (type)
                {
                    case 0x12: await SendAsync(PreloginReply()); break;
                    case 0x10: if (!await LoginAsync(payload)) { return; } break;
                    case 0x03: await SendAsync(await RpcAsync(payload)); break;
                    case 0x0E: await SendAsync(await TransactionRequestAsync(payload)); break;
                    // A SQL batch gets an empty DONE and its text is never run, whereas SQL Server
                    // executes the batch.
                    case 0x01: await SendAsync(Done(0xFD, 0, 0)); break;
                    // An attention gets the acknowledging DONE at once and nothing is cancelled,
                    // whereas SQL Server stops the request in progress. Here each request is
                    // answered before the next message is read.
                    case 0x06: await SendAsync(Done(0xFD, 0x20, 0)); break;
                    default: Console.WriteLine($"unsupported TDS packet type {type}"); return;
                }
            }
        }
        catch (Exception ex) when (ex is IOException || ex is SocketException || ex is ObjectDisposedException)
        {
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex);
        }
        finally
        {
            g_Transaction?.Dispose();
            g_Pg?.Dispose();
            g_Client.Dispose();
        }
    }

    #region Packets

    async Task<(byte, byte[])> ReadMessageAsync()
    {
        var message = new MemoryStream();
        byte type = 0;
        var header = new byte[8];
        while (true)
        {
            if (!await ReadExactAsync(header))
            {
                return (0, null);
            }
            type = header[0];
            int length = BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2));
            var body = new byte[length - 8];
            if (!await ReadExactAsync(body))
            {
                return (0, null);
            }
            message.Write(body);
            if ((header[1] & 0x01) != 0)
            {
                return (type, message.ToArray());
            }
        }
    }

    async Task<bool> ReadExactAsync(byte[] buffer)
    {
        int read = 0;
        while (read < buffer.Length)
        {
            int n = await g_Stream.ReadAsync(buffer.AsMemory(read));
            if (n == 0)
            {
                return false;
            }
            read += n;
        }
        return true;
    }

    async Task SendAsync(byte[] payload)
    {
        int chunk = g_PacketSize - 8;
        byte packetId = 1;
        for (int offset = 0; offset == 0 || offset < payload.Length; offset += chunk)
        {
            int size = Math.Min(chunk, payload.Length - offset);
            var packet = new byte[size + 8];
            packet[0] = PacketReply;
            packet[1] = (byte)(offset + size >= payload.Length ? 0x01 : 0x00);
            BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(2), (ushort)packet.Length);
            packet[6] = packetId++;
            Array.Copy(payload, offset, packet, 8, size);
            await g_Stream.WriteAsync(packet);
        }
    }

    #endregion

    #region Login

    static byte[] PreloginReply()
    {
        // VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS, then the terminator.
        byte[][] values = { new byte[] { 16, 0, 0, 0, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
        var reply = new MemoryStream();
        int offset = values.Length * 5 + 1;
        for (int i = 0; i < values.Length; i++)
        {
            reply.WriteByte((byte)i);
            reply.WriteByte((byte)(offset >> 8));
            reply.WriteByte((byte)offset);
            reply.WriteByte(0);
            reply.WriteByte((byte)values[i].Length);
            offset += values[i].Length;
        }
        reply.WriteByte(0xFF);
        foreach (var value in values)
        {
            reply.Write(value);
        }
        return reply.ToArray();
    }

    async Task<bool> LoginAsync(byte[] login)
    {
        string Field(int at)
        {
            int offset = BinaryPrimitives.ReadUInt16LittleEndian(login.AsSpan(at));
            int length = BinaryPrimitives.ReadUInt16LittleEndian(login.AsSpan(at + 2));
            return Encoding.Unicode.GetString(login, offset, length * 2);
        }
        int requestedSize = BinaryPrimitives.ReadInt32LittleEndian(login.AsSpan(8));
        string user = Field(40);
        int passwordOffset = BinaryPrimitives.ReadUInt16LittleEndian(login.AsSpan(44));
        var password = new byte[BinaryPrimitives.ReadUInt16LittleEndian(login.AsSpan(46)) * 2];
        for (int i = 0; i < password.Length; i++)
        {
            // LOGIN7 carries the password with each byte's nibbles swapped and XORed with 0xA5.
            int b = login[passwordOffset + i] ^ 0xA5;
            password[i] = (byte)(((b & 0x0F) << 4) | (b >> 4));
        }
        string database = Field(68);
        var reply = new TdsWriter();
        try
        {
            var builder = new NpgsqlConnectionStringBuilder
            {
                Host = g_PgHost,
                Port = int.Parse(g_PgPort),
                Username = user,
                Password = Encoding.Unicode.GetString(password),
                Database = database,
                Pooling = false
            };
            g_Pg = new NpgsqlConnection(builder.ConnectionString);
            await g_Pg.OpenAsync();
        }
        catch (Exception ex)
        {
            Console.WriteLine($"login of {user} to {database} failed: {ex.Message}");
            reply.Error(18456, 14, $"Login failed for user '{user}'.");
            reply.Bytes(Done(0xFD, 0x02, 0));
            await SendAsync(reply.ToArray());
            return false;
        }
        if (requestedSize >= 512 && requestedSize <= 32767)
        {
            g_PacketSize = requestedSize;
        }
        var ack = new TdsWriter();
        ack.Byte(1);
        ack.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
        ack.BVarChar("Microsoft SQL Server");
        ack.Bytes(new byte[] { 16, 0, 0, 0 });
        reply.Byte(0xAD);
        reply.UShort((ushort)ack.Length);
        reply.Bytes(ack.ToArray());
        reply.EnvChange(1, w => w.BVarChar(database), w => w.BVarChar("master"));
        reply.EnvChange(7, w => { w.Byte(5); w.Bytes(TdsWriter.Collation); }, w => w.Byte(0));
        reply.EnvChange(4, w => w.BVarChar(g_PacketSize.ToString(CultureInfo.InvariantCulture)), w => w.BVarChar("4096"));
        reply.Bytes(Done(0xFD, 0, 0));
        await SendAsync(reply.ToArray());
        return true;
    }

    #endregion

    #region Transactions

    async Task<byte[]> TransactionRequestAsync(byte[] request)
    {
        int at = (int)BinaryPrimitives.ReadUInt32LittleEndian(request);
        int kind = BinaryPrimitives.ReadUInt16LittleEndian(request.AsSpan(at));
        var reply = new TdsWriter();
        var descriptor = new byte[8];
        switch (kind)
        {
            // BEGIN ignores the isolation level and transaction name carried in the request, which
            // SQL Server applies.
            case 5:
                g_Transaction = await g_Pg.BeginTransactionAsync();
                BinaryPrimitives.WriteInt64LittleEndian(descriptor, ++g_TransactionId);
                reply.EnvChange(8, w => { w.Byte(8); w.Bytes(descriptor); }, w => w.Byte(0));
                break;
            case 7:
            case 8:
                BinaryPrimitives.WriteInt64LittleEndian(descriptor, g_TransactionId);
                // A commit or rollback with no open transaction still gets an ENVCHANGE and DONE
                // without error, whereas SQL Server raises an error. Here 3902 is sent only when
                // PostgreSQL rejects the commit or rollback.
                if (g_Transaction != null)
                {
                    try
                    {
                        if (kind == 7)
                        {
                            await g_Transaction.CommitAsync();
                        }
                        else
                        {
                            await g_Transaction.RollbackAsync();
                        }
                    }
                    catch (PostgresException ex)
                    {
                        reply.Error(3902, 16, ex.MessageText);
                    }
                    g_Transaction.Dispose();
                    g_Transaction = null;
                }
                reply.EnvChange((byte)(kind == 7 ? 9 : 10), w => w.Byte(0), w => { w.Byte(8); w.Bytes(descriptor); });
                break;
            default:
                // Only begin, commit and rollback are handled, so requests such as save points get
                // this error where SQL Server would carry them out.
                reply.Error(8509, 16, $"Transaction manager request {kind} is not supported.");
                reply.Bytes(Done(0xFD, 0x02, 0));
                return reply.ToArray();
        }
        reply.Bytes(Done(0xFD, 0, 0));
        return reply.ToArray();
    }

    #endregion

    #region Stored procedures

    async Task<byte[]> RpcAsync(byte[] request)
    {
        var reader = new TdsReader(request);
        reader.Skip((int)BinaryPrimitives.ReadUInt32LittleEndian(request));
        int nameLength = reader.UShort();
        string procedure = nameLength == 0xFFFF ? "#" + reader.UShort() : reader.Unicode(nameLength);
        reader.UShort();
        var parameters = new List<RpcParameter>();
        while (!reader.AtEnd)
        {
            string name = reader.Unicode(reader.Byte());
            byte status = reader.Byte();
            TdsType type = reader.TypeInfo();
            parameters.Add(new RpcParameter(name, (status & 0x01) != 0, (status & 0x02) != 0, type, reader.Value(type)));
        }
        // The schema part of the name is dropped and the function is looked up only in schema
        // public, so dbo.X and sales.X reach the same function, whereas SQL Server resolves the
        // schema.
        procedure = procedure.Substring(procedure.LastIndexOf('.') + 1).Trim('[', ']');
        var reply = new TdsWriter();
        NpgsqlTransaction local = null;
        try
        {
            PgFunction function = await FindFunctionAsync(procedure);
            if (function == null)
            {
                reply.Error(2812, 16, $"Could not find stored procedure '{procedure}'.");
                reply.Bytes(Done(0xFE, 0x02, 0));
                return reply.ToArray();
            }
            if (function.ReturnsCursors && g_Transaction == null)
            {
                local = await g_Pg.BeginTransactionAsync();
            }
            using var command = BuildCall(function, parameters);
            var resultSets = new List<(List<string> Names, List<string> Types, List<object[]> Rows)>();
            var cursors = new List<string>();
            await using (var result = await command.ExecuteReaderAsync())
            {
                var set = await ReadSetAsync(result);
                if (function.ReturnsCursors)
                {
                    cursors.AddRange(set.Rows.Select(row => Convert.ToString(row[0])));
                }
                else
                {
                    resultSets.Add(set);
                }
            }
            foreach (string cursor in cursors)
            {
                using var fetch = new NpgsqlCommand($"FETCH ALL FROM \"{cursor.Replace("\"", "\"\"")}\"", g_Pg);
                await using var result = await fetch.ExecuteReaderAsync();
                resultSets.Add(await ReadSetAsync(result));
            }
            if (local != null)
            {
                await local.CommitAsync();
            }
            var outputs = parameters.Select((p, i) => (p, i)).Where(x => x.p.IsOutput).ToList();
            // When any output parameter is present, no result set is sent. Output values come from
            // same-named columns of the first row of the first result set, whereas SQL Server
            // sends both the result sets and the output values.
            if (outputs.Count > 0)
            {
                var row = resultSets.Count > 0 && resultSets[0].Rows.Count > 0 ? resultSets[0] : (null, null, null);
                // The return status is always 0, not the value the procedure returns as in SQL
                // Server.
                reply.ReturnStatus(0);
                foreach (var (parameter, ordinal) in outputs)
                {
                    string column = parameter.Name.TrimStart('@');
                    int index = row.Names == null ? -1 : row.Names.FindIndex(n => string.Equals(n, column, StringComparison.OrdinalIgnoreCase));
                    reply.ReturnValue(ordinal, parameter, index < 0 ? null : row.Rows[0][index]);
                }
                reply.Bytes(Done(0xFE, 0, 0));
            }
            else
            {
                foreach (var set in resultSets)
                {
                    reply.ResultSet(set.Names, set.Types, set.Rows);
                    reply.Bytes(Done(0xFF, 0x11, set.Rows.Count));
                }
                reply.ReturnStatus(0);
                reply.Bytes(Done(0xFE, 0, 0));
            }
        }
        catch (PostgresException ex)
        {
            Console.WriteLine($"{procedure}: {ex.MessageText}");
            if (local != null)
            {
                await local.RollbackAsync();
            }
            reply = new TdsWriter();
            // Every PostgreSQL error goes out as number 50000, severity 16, whereas SQL Server
            // sends each error's own number and severity.
            reply.Error(50000, 16, ex.MessageText);
            reply.Bytes(Done(0xFE, 0x02, 0));
        }
        return reply.ToArray();
    }

    async Task<PgFunction> FindFunctionAsync(string name)
    {
        if (g_Functions.TryGetValue(name, out var known))
        {
            return known;
        }
        const string sql = @"SELECT p.prorettype = 'refcursor'::regtype, coalesce(p.proargnames, '{}'), coalesce(p.proargmodes::text[], '{}'),
                                    array(SELECT format_type(u.t, NULL) FROM unnest(coalesce(p.proallargtypes, p.proargtypes::oid[])) WITH ORDINALITY u(t, n) ORDER BY u.n)
                             FROM pg_proc p JOIN pg_namespace s ON s.oid = p.pronamespace
                             WHERE s.nspname = 'public' AND p.proname = lower($1)";
        using var command = new NpgsqlCommand(sql, g_Pg);
        command.Parameters.AddWithValue(name);
        await using var reader = await command.ExecuteReaderAsync();
        if (!await reader.ReadAsync())
        {
            return null;
        }
        var names = reader.GetFieldValue<string[]>(1);
        var modes = reader.GetFieldValue<string[]>(2);
        var types = reader.GetFieldValue<string[]>(3);
        var inputs = new List<PgArgument>();
        for (int i = 0; i < types.Length; i++)
        {
            string mode = modes.Length > i ? modes[i] : "i";
            if (mode == "i" || mode == "b")
            {
                inputs.Add(new PgArgument(names.Length > i ? names[i] : "", types[i]));
            }
        }
        var function = new PgFunction(name.ToLowerInvariant(), reader.GetBoolean(0), inputs);
        g_Functions[name] = function;
        return function;
    }

    /// <summary>
    /// Named parameters go by name (a "default" one is left out so the function's default applies),
    /// unnamed ones by position; output parameters come back as the function's OUT columns.
    /// </summary>
    NpgsqlCommand BuildCall(PgFunction function, List<RpcParameter> parameters)
    {
        var command = new NpgsqlCommand { Connection = g_Pg };
        var arguments = new List<string>();
        int position = 0;
        foreach (var parameter in parameters)
        {
            if (parameter.IsOutput && !function.Inputs.Any(a => string.Equals(a.Name, parameter.Name.TrimStart('@'), StringComparison.OrdinalIgnoreCase)))
            {
                continue;
            }
            // SqlClient names a parameter given without a name "@ParameterN": such a value goes by position.
            PgArgument argument = function.Inputs.FirstOrDefault(a => string.Equals(a.Name, parameter.Name.TrimStart('@'), StringComparison.OrdinalIgnoreCase));
            bool positional = argument == null && (parameter.Name.Length == 0 || System.Text.RegularExpressions.Regex.IsMatch(parameter.Name, @"^@?Parameter\d+$"));
            if (positional)
            {
                argument = position < function.Inputs.Count ? function.Inputs[position] : throw new PostgresException($"Procedure or function {function.Name} has too many arguments specified.", "ERROR", "ERROR", "42883");
                position++;
            }
            else if (argument == null)
            {
                throw new PostgresException($"{parameter.Name} is not a parameter for procedure {function.Name}.", "ERROR", "ERROR", "42883");
            }
            else if (parameter.IsDefault)
            {
                continue;
            }
            command.Parameters.Add(new NpgsqlParameter { NpgsqlDbType = NpgsqlDbType.Text, Value = ToText(parameter.Value) });
            string placeholder = $"${command.Parameters.Count}::{argument.Type}";
            arguments.Add(positional ? placeholder : $"\"{argument.Name}\" => {placeholder}");
        }
        command.CommandText = $"SELECT * FROM \"{function.Name}\"({string.Join(", ", arguments)})";
        return command;
    }

    internal static object ToText(object value) => value switch
    {
        null => DBNull.Value,
        DateTime d => d.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture),
        bool b => b ? "true" : "false",
        IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
        _ => value.ToString()
    };

    static async Task<(List<string> Names, List<string> Types, List<object[]> Rows)> ReadSetAsync(NpgsqlDataReader reader)
    {
        var names = new List<string>();
        var types = new List<string>();
        for (int i = 0; i < reader.FieldCount; i++)
        {
            names.Add(reader.GetName(i));
            types.Add(reader.GetDataTypeName(i));
        }
        var rows = new List<object[]>();
        while (await reader.ReadAsync())
        {
            var row = new object[reader.FieldCount];
            for (int i = 0; i < row.Length; i++)
            {
                row[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
            }
            rows.Add(row);
        }
        return (names, types, rows);
    }

    #endregion

    static byte[] Done(byte token, ushort status, long rows)
    {
        var done = new byte[13];
        done[0] = token;
        BinaryPrimitives.WriteUInt16LittleEndian(done.AsSpan(1), (ushort)(status | (rows > 0 ? 0x10 : 0)));
        BinaryPrimitives.WriteInt64LittleEndian(done.AsSpan(5), rows);
        return done;
    }
}

sealed class TdsReader
{
    readonly byte[] g_Data;
    int g_Position;

    public TdsReader(byte[] data) => g_Data = data;

    public bool AtEnd => g_Position >= g_Data.Length;
    public void Skip(int count) => g_Position += count;
    public byte Byte() => g_Data[g_Position++];
    public ushort UShort() { var v = BinaryPrimitives.ReadUInt16LittleEndian(g_Data.AsSpan(g_Position)); g_Position += 2; return v; }
    public byte[] Bytes(int count) { var v = g_Data.AsSpan(g_Position, count).ToArray(); g_Position += count; return v; }
    public string Unicode(int chars) => Encoding.Unicode.GetString(Bytes(chars * 2));

    public TdsType TypeInfo()
    {
        int start = g_Position;
        byte code = Byte();
        int length = 0;
        byte precision = 0, scale = 0;
        switch (code)
        {
            case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24:
                length = Byte();
                break;
            case 0x6A: case 0x6C:
                length = Byte();
                precision = Byte();
                scale = Byte();
                break;
            case 0x2A: case 0x29: case 0x2B:
                scale = Byte();
                break;
            case 0x28:
                break;
            case 0xE7: case 0xA7: case 0xEF: case 0xAF:
                length = UShort();
                Skip(5);
                break;
            case 0xA5: case 0xAD:
                length = UShort();
                break;
            default:
                // An unsupported parameter type ends the whole connection through the general
                // catch in RunAsync, whereas SQL Server accepts every TDS type.
                throw new NotSupportedException($"TDS type 0x{code:X2} is not supported by this stand-in.");
        }
        return new TdsType(code, length, precision, scale, g_Data.AsSpan(start, g_Position - start).ToArray());
    }

    public object Value(TdsType type)
    {
        if (type.IsPlp)
        {
            ulong total = BinaryPrimitives.ReadUInt64LittleEndian(Bytes(8));
            if (total == ulong.MaxValue)
            {
                return null;
            }
            var data = new MemoryStream();
            for (uint chunk = BinaryPrimitives.ReadUInt32LittleEndian(Bytes(4)); chunk != 0; chunk = BinaryPrimitives.ReadUInt32LittleEndian(Bytes(4)))
            {
                data.Write(Bytes((int)chunk));
            }
            return Text(type, data.ToArray());
        }
        switch (type.Code)
        {
            case 0xE7: case 0xA7: case 0xEF: case 0xAF: case 0xA5: case 0xAD:
            {
                int length = UShort();
                return length == 0xFFFF ? null : Text(type, Bytes(length));
            }
        }
        int size = type.Code == 0x28 ? 3 : Byte();
        if (size == 0)
        {
            return null;
        }
        var bytes = Bytes(size);
        switch (type.Code)
        {
            case 0x26:
                return size switch { 1 => (long)bytes[0], 2 => BitConverter.ToInt16(bytes), 4 => BitConverter.ToInt32(bytes), _ => BitConverter.ToInt64(bytes) };
            case 0x68:
                return bytes[0] != 0;
            case 0x6D:
                return size == 4 ? BitConverter.ToSingle(bytes) : BitConverter.ToDouble(bytes);
            case 0x6E:
                long money = size == 4 ? BitConverter.ToInt32(bytes) : ((long)BitConverter.ToInt32(bytes) << 32) | BitConverter.ToUInt32(bytes, 4);
                return money / 10000m;
            case 0x6A: case 0x6C:
                var magnitude = new BigInteger(bytes.AsSpan(1), isUnsigned: true);
                decimal number = (decimal)magnitude / (decimal)BigInteger.Pow(10, type.Scale);
                return bytes[0] == 1 ? number : -number;
            case 0x6F:
                if (size == 4)
                {
                    return new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(bytes)).AddMinutes(BitConverter.ToUInt16(bytes, 2));
                }
                return new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(bytes)).AddMilliseconds(BitConverter.ToUInt32(bytes, 4) * 10.0 / 3.0);
            case 0x28:
                return new DateTime(1, 1, 1).AddDays(bytes[0] | bytes[1] << 8 | bytes[2] << 16);
            case 0x2A:
            {
                int timeLength = size - 3;
                var ticks = new byte[8];
                Array.Copy(bytes, ticks, timeLength);
                long units = BitConverter.ToInt64(ticks);
                int days = bytes[timeLength] | bytes[timeLength + 1] << 8 | bytes[timeLength + 2] << 16;
                return new DateTime(1, 1, 1).AddDays(days).AddTicks(units * (long)Math.Pow(10, 7 - type.Scale));
            }
            case 0x24:
                return new Guid(bytes);
        }
        throw new NotSupportedException($"TDS type 0x{type.Code:X2} is not supported by this stand-in.");
    }

    static object Text(TdsType type, byte[] data) => type.Code switch
    {
        0xE7 or 0xEF => Encoding.Unicode.GetString(data),
        0xA7 or 0xAF => Encoding.Latin1.GetString(data),
        _ => data
    };
}

sealed class TdsWriter
{
    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    readonly MemoryStream g_Data = new();

    public int Length => (int)g_Data.Length;
    public byte[] ToArray() => g_Data.ToArray();
    public void Byte(byte value) => g_Data.WriteByte(value);
    public void Bytes(byte[] value) => g_Data.Write(value);
    public void UShort(ushort value) { Span<byte> b = stackalloc byte[2]; BinaryPrimitives.WriteUInt16LittleEndian(b, value); g_Data.Write(b); }
    public void Int(int value) { Span<byte> b = stackalloc byte[4]; BinaryPrimitives.WriteInt32LittleEndian(b, value); g_Data.Write(b); }
    public void Long(long value) { Span<byte> b = stackalloc byte[8]; BinaryPrimitives.WriteInt64LittleEndian(b, value); g_Data.Write(b); }
    public void BVarChar(string value) { Byte((byte)value.Length); Bytes(Encoding.Unicode.GetBytes(value)); }
    public void UsVarChar(string value) { UShort((ushort)value.Length); Bytes(Encoding.Unicode.GetBytes(value)); }

    public void EnvChange(byte type, Action<TdsWriter> newValue, Action<TdsWriter> oldValue)
    {
        var body = new TdsWriter();
        body.Byte(type);
        newValue(body);
        oldValue(body);
        Byte(0xE3);
        UShort((ushort)body.Length);
        Bytes(body.ToArray());
    }

    public void Error(int number, byte severity, string message)
    {
        var body = new TdsWriter();
        body.Int(number);
        body.Byte(1);
        body.Byte(severity);
        body.UsVarChar(message);
        // The server name is fixed, and the procedure name and line number are empty and 1,
        // whereas SQL Server reports where the error arose.
        body.BVarChar("SqlServerStandIn");
        body.BVarChar("");
        body.Int(1);
        Byte(0xAA);
        UShort((ushort)body.Length);
        Bytes(body.ToArray());
    }

    public void ReturnStatus(int value)
    {
        Byte(0x79);
        Int(value);
    }

    public void ReturnValue(int ordinal, RpcParameter parameter, object value)
    {
        Byte(0xAC);
        UShort((ushort)ordinal);
        BVarChar(parameter.Name);
        Byte(0x01);
        Int(0);
        UShort(0x0001);
        Bytes(parameter.Type.Raw);
        Value(parameter.Type, value);
    }

    /// <summary>
    /// PostgreSQL integers go as int or bigint, floating and numeric values as float, booleans as
    /// bit, timestamps as datetime and everything else as nvarchar(max).
    /// </summary>
    public void ResultSet(List<string> names, List<string> pgTypes, List<object[]> rows)
    {
        var types = pgTypes.Select(ColumnType).ToList();
        Byte(0x81);
        UShort((ushort)names.Count);
        for (int i = 0; i < names.Count; i++)
        {
            Int(0);
            UShort(0x0001);
            Bytes(types[i].Raw);
            BVarChar(names[i]);
        }
        foreach (var row in rows)
        {
            Byte(0xD1);
            for (int i = 0; i < row.Length; i++)
            {
                Value(types[i], row[i]);
            }
        }
    }

    static TdsType ColumnType(string pgType) => pgType switch
    {
        "integer" or "smallint" => new TdsType(0x26, 4, 0, 0, new byte[] { 0x26, 4 }),
        "bigint" => new TdsType(0x26, 8, 0, 0, new byte[] { 0x26, 8 }),
        "double precision" or "real" or "numeric" => new TdsType(0x6D, 8, 0, 0, new byte[] { 0x6D, 8 }),
        "boolean" => new TdsType(0x68, 1, 0, 0, new byte[] { 0x68, 1 }),
        "timestamp without time zone" or "timestamp with time zone" or "date" => new TdsType(0x6F, 8, 0, 0, new byte[] { 0x6F, 8 }),
        _ => new TdsType(0xE7, 0xFFFF, 0, 0, new byte[] { 0xE7, 0xFF, 0xFF }.Concat(Collation).ToArray())
    };

    void Value(TdsType type, object value)
    {
        if (type.IsPlp)
        {
            if (value == null)
            {
                Long(-1);
                return;
            }
            byte[] data = Encode(type, value);
            Long(data.Length);
            if (data.Length > 0)
            {
                Int(data.Length);
                Bytes(data);
            }
            Int(0);
            return;
        }
        switch (type.Code)
        {
            case 0xE7: case 0xA7: case 0xEF: case 0xAF: case 0xA5: case 0xAD:
                if (value == null)
                {
                    UShort(0xFFFF);
                    return;
                }
                byte[] data = Encode(type, value);
                data = data.Length > type.Length ? data[..type.Length] : data;
                UShort((ushort)data.Length);
                Bytes(data);
                return;
        }
        if (value == null)
        {
            Byte(0);
            return;
        }
        switch (type.Code)
        {
            case 0x26:
                Byte((byte)type.Length);
                long integer = Convert.ToInt64(value, CultureInfo.InvariantCulture);
                byte[] full = BitConverter.GetBytes(integer);
                Bytes(full[..type.Length]);
                return;
            case 0x68:
                Byte(1);
                Byte((byte)(Convert.ToBoolean(value, CultureInfo.InvariantCulture) ? 1 : 0));
                return;
            case 0x6D:
                Byte((byte)type.Length);
                double real = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                Bytes(type.Length == 4 ? BitConverter.GetBytes((float)real) : BitConverter.GetBytes(real));
                return;
            case 0x6A: case 0x6C:
            {
                decimal number = Math.Round(Convert.ToDecimal(value, CultureInfo.InvariantCulture), type.Scale);
                var magnitude = new BigInteger(Math.Abs(number) * (decimal)BigInteger.Pow(10, type.Scale));
                var bytes = new byte[type.Length - 1];
                magnitude.TryWriteBytes(bytes, out _, isUnsigned: true);
                Byte((byte)type.Length);
                Byte((byte)(number >= 0 ? 1 : 0));
                Bytes(bytes);
                return;
            }
            case 0x6F:
            {
                DateTime moment = Convert.ToDateTime(value, CultureInfo.InvariantCulture);
                var since = moment - new DateTime(1900, 1, 1);
                Byte(8);
                Int((int)Math.Floor(since.TotalDays));
                Int((int)Math.Round((moment - moment.Date).TotalMilliseconds * 3 / 10));
                return;
            }
        }
        throw new NotSupportedException($"TDS type 0x{type.Code:X2} is not supported by this stand-in.");
    }

    static byte[] Encode(TdsType type, object value)
    {
        if (value is byte[] raw)
        {
            return raw;
        }
        string text = (string)TdsSession.ToText(value);
        return type.Code is 0xA7 or 0xAF ? Encoding.Latin1.GetBytes(text) : Encoding.Unicode.GetBytes(text);
    }
}
