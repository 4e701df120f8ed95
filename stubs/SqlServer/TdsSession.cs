// SQL Server のスタンドイン: 1 接続分の TDS 7.4(MS-TDS)。
// PRELOGIN(暗号化なし)、LOGIN7、SQL バッチ、RPC sp_executesql、トランザクション要求を扱う。
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using Npgsql;
using NpgsqlTypes;

namespace SqlServerStandIn;

sealed class TdsSession
{
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    static readonly DateTime BaseDate = new DateTime(1900, 1, 1);
    static long s_transactionCount;

    readonly TcpClient m_client;
    readonly NetworkStream m_stream;
    readonly string m_admin;
    NpgsqlConnection m_pg;
    int m_packetSize = 4096;
    byte[] m_transaction;

    public TdsSession(TcpClient client, string admin)
    {
        m_client = client;
        m_stream = client.GetStream();
        m_admin = admin;
    }

    public void Run()
    {
        try
        {
            while (true)
            {
                byte status;
                byte[] data;
                byte type = ReadMessage(out status, out data);
                MemoryStream output = new MemoryStream();
                BinaryWriter w = new BinaryWriter(output);
                // プールされた接続のリセット: 残っているトランザクションを戻す
                if ((status & 0x08) != 0 && m_transaction != null)
                {
                    Execute(w, "ROLLBACK", new List<NpgsqlParameter>(), false);
                    m_transaction = null;
                }
                switch (type)
                {
                    case 0x12: Send(PreLogin()); continue;
                    case 0x10: Login(w, data); break;
                    case 0x01: Execute(w, Encoding.Unicode.GetString(data, HeadersLength(data), data.Length - HeadersLength(data)), new List<NpgsqlParameter>(), true); break;
                    case 0x03: Rpc(w, data); break;
                    case 0x0E: Transaction(w, data); break;
                    default: Error(w, "unsupported TDS message type " + type); break;
                }
                Send(output.ToArray());
            }
        }
        catch (IOException)
        {
        }
        finally
        {
            m_pg?.Dispose();
            m_client.Dispose();
        }
    }

    // パケットをつないで 1 メッセージにする
    byte ReadMessage(out byte status, out byte[] data)
    {
        MemoryStream message = new MemoryStream();
        byte[] header = new byte[8];
        byte type = 0;
        status = 0;
        bool first = true;
        while (true)
        {
            m_stream.ReadExactly(header);
            if (first)
            {
                type = header[0];
                status = header[1];
                first = false;
            }
            byte[] body = new byte[(header[2] << 8 | header[3]) - 8];
            m_stream.ReadExactly(body);
            message.Write(body);
            if ((header[1] & 0x01) != 0)
            {
                data = message.ToArray();
                return type;
            }
        }
    }

    void Send(byte[] payload)
    {
        int offset = 0;
        byte packetId = 1;
        do
        {
            int length = Math.Min(m_packetSize - 8, payload.Length - offset);
            bool last = offset + length == payload.Length;
            byte[] packet = new byte[length + 8];
            packet[0] = 0x04;
            packet[1] = (byte)(last ? 0x01 : 0x00);
            packet[2] = (byte)((length + 8) >> 8);
            packet[3] = (byte)(length + 8);
            packet[6] = packetId++;
            Array.Copy(payload, offset, packet, 8, length);
            m_stream.Write(packet);
            offset += length;
        } while (offset < payload.Length);
    }

    /// <summary>
    /// The client's PRELOGIN contents are ignored and the same fixed reply is sent every time,
    /// whereas SQL Server answers according to the options the client sends.
    /// </summary>
    static byte[] PreLogin()
    {
        // VERSION 16.0.2000, ENCRYPTION = NOT_SUP, INSTOPT = 0, MARS = 0
        return new byte[]
        {
            0x00, 0, 21, 0, 6, 0x01, 0, 27, 0, 1, 0x02, 0, 28, 0, 1, 0x04, 0, 29, 0, 1, 0xFF,
            16, 0, 0x07, 0xD0, 0, 0, 0x02, 0x00, 0x00
        };
    }

    /// <summary>
    /// Only the database name is read from LOGIN7. Any user name and password are accepted, unlike
    /// SQL Server, which authenticates the login.
    /// </summary>
    void Login(BinaryWriter w, byte[] data)
    {
        string database = Encoding.Unicode.GetString(data, BitConverter.ToUInt16(data, 68), BitConverter.ToUInt16(data, 70) * 2);
        try
        {
            m_pg = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(m_admin) { Database = database }.ConnectionString);
            m_pg.Open();
        }
        catch (Exception e)
        {
            Error(w, "Cannot open database \"" + database + "\" requested by the login. " + e.Message);
            return;
        }
        int packetSize = BitConverter.ToInt32(data, 8);
        Token(w, 0xE3, b => { b.Write((byte)1); BVarchar(b, database); BVarchar(b, "master"); });
        Token(w, 0xE3, b => { b.Write((byte)7); b.Write((byte)5); b.Write(Collation); b.Write((byte)0); });
        Token(w, 0xAD, b =>
        {
            b.Write((byte)1);
            b.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            BVarchar(b, "Microsoft SQL Server");
            b.Write(new byte[] { 16, 0, 0x07, 0xD0 });
        });
        Token(w, 0xE3, b => { b.Write((byte)4); BVarchar(b, packetSize.ToString()); BVarchar(b, m_packetSize.ToString()); });
        Done(w, 0, 0, 0);
        m_packetSize = packetSize;
    }

    static int HeadersLength(byte[] data)
    {
        return BitConverter.ToInt32(data, 0);
    }

    // RPC: sp_executesql @stmt, @params, パラメータ...
    void Rpc(BinaryWriter w, byte[] data)
    {
        int p = HeadersLength(data);
        ushort nameLength = BitConverter.ToUInt16(data, p);
        p += nameLength == 0xFFFF ? 4 : 2 + nameLength * 2;
        p += 2;
        string sql = "";
        List<NpgsqlParameter> parameters = new List<NpgsqlParameter>();
        try
        {
            // The procedure name or id is skipped, so every RPC runs as sp_executesql. The second
            // parameter, the declaration list, is ignored, and each parameter's type comes from
            // its TDS value type alone.
            for (int index = 0; p < data.Length; index++)
            {
                string name = Encoding.Unicode.GetString(data, p + 1, data[p] * 2);
                p += 2 + data[p] * 2;
                NpgsqlDbType type;
                object value = ReadValue(data, ref p, out type);
                if (index == 0)
                {
                    sql = (string)value;
                }
                else if (index > 1)
                {
                    parameters.Add(new NpgsqlParameter(name.TrimStart('@'), type) { Value = value ?? DBNull.Value });
                }
            }
        }
        catch (NotSupportedException e)
        {
            Error(w, e.Message);
            return;
        }
        Execute(w, sql, parameters, true);
    }

    /// <summary>
    /// Only INTN, DATETIMN and NVARCHAR parameters are read. Any other type, such as bit, bigint or
    /// decimal, raises NotSupportedException, which Rpc reports as an error; SQL Server accepts all
    /// of these types.
    /// </summary>
    static object ReadValue(byte[] data, ref int p, out NpgsqlDbType type)
    {
        byte tdsType = data[p++];
        int length;
        switch (tdsType)
        {
            case 0x26: // INTN
                type = NpgsqlDbType.Integer;
                p++;
                length = data[p++];
                p += length;
                return length == 0 ? null : (object)BitConverter.ToInt32(data, p - 4);
            case 0x6F: // DATETIMN
                type = NpgsqlDbType.Timestamp;
                p++;
                length = data[p++];
                p += length;
                return length == 0 ? null : BaseDate.AddDays(BitConverter.ToInt32(data, p - 8)).AddTicks(BitConverter.ToUInt32(data, p - 4) * 100000L / 3);
            case 0xE7: // NVARCHAR
                type = NpgsqlDbType.Text;
                ushort maxLength = BitConverter.ToUInt16(data, p);
                p += 7;
                if (maxLength != 0xFFFF)
                {
                    length = BitConverter.ToUInt16(data, p);
                    p += 2;
                    if (length == 0xFFFF)
                    {
                        return null;
                    }
                    p += length;
                    return Encoding.Unicode.GetString(data, p - length, length);
                }
                // PLP(nvarchar(max))
                ulong total = BitConverter.ToUInt64(data, p);
                p += 8;
                if (total == ulong.MaxValue)
                {
                    return null;
                }
                MemoryStream text = new MemoryStream();
                while ((length = (int)BitConverter.ToUInt32(data, p)) != 0)
                {
                    text.Write(data, p + 4, length);
                    p += 4 + length;
                }
                p += 4;
                return Encoding.Unicode.GetString(text.ToArray());
            default:
                throw new NotSupportedException("unsupported parameter type 0x" + tdsType.ToString("X2"));
        }
    }

    // トランザクション要求: 5 開始、7 コミット、8 ロールバック
    void Transaction(BinaryWriter w, byte[] data)
    {
        ushort request = BitConverter.ToUInt16(data, HeadersLength(data));
        if (request == 5)
        {
            if (Execute(w, "BEGIN ISOLATION LEVEL READ COMMITTED", new List<NpgsqlParameter>(), false))
            {
                m_transaction = BitConverter.GetBytes(Interlocked.Increment(ref s_transactionCount));
                Token(w, 0xE3, b => { b.Write((byte)8); b.Write((byte)8); b.Write(m_transaction); b.Write((byte)0); });
                Done(w, 0, 0, 0);
            }
            return;
        }
        byte[] transaction = m_transaction ?? new byte[8];
        if (Execute(w, request == 7 ? "COMMIT" : "ROLLBACK", new List<NpgsqlParameter>(), false))
        {
            m_transaction = null;
            Token(w, 0xE3, b => { b.Write((byte)(request == 7 ? 9 : 10)); b.Write((byte)0); b.Write((byte)8); b.Write(transaction); });
            Done(w, 0, 0, 0);
        }
    }

    // 文を PostgreSQL で実行し、結果を TDS のトークンで書く(done が false なら成功時の DONE は呼び出し側が書く)
    bool Execute(BinaryWriter w, string sql, List<NpgsqlParameter> parameters, bool done)
    {
        try
        {
            using (NpgsqlCommand command = new NpgsqlCommand(TSql.Translate(sql), m_pg))
            {
                command.Parameters.AddRange(parameters.ToArray());
                using (NpgsqlDataReader reader = command.ExecuteReader())
                {
                    do
                    {
                        if (reader.FieldCount > 0)
                        {
                            WriteResult(w, reader);
                        }
                    } while (reader.NextResult());
                    reader.Close();
                    if (done)
                    {
                        Done(w, reader.RecordsAffected >= 0 ? 0x10 : 0, Math.Max(reader.RecordsAffected, 0), 0);
                    }
                }
            }
            return true;
        }
        catch (Exception e) when (e is NpgsqlException || e is InvalidOperationException || e is InvalidCastException)
        {
            Error(w, e.Message);
            return false;
        }
    }

    static void WriteResult(BinaryWriter w, NpgsqlDataReader reader)
    {
        int count = reader.FieldCount;
        List<object[]> rows = new List<object[]>();
        while (reader.Read())
        {
            object[] row = new object[count];
            reader.GetValues(row);
            rows.Add(row);
        }
        Type[] types = new Type[count];
        byte[] scales = new byte[count];
        w.Write((byte)0x81);
        w.Write((ushort)count);
        for (int i = 0; i < count; i++)
        {
            types[i] = reader.GetFieldType(i);
            foreach (object[] row in rows)
            {
                if (row[i] is decimal value)
                {
                    scales[i] = Math.Max(scales[i], value.Scale);
                }
            }
            w.Write(0u);
            w.Write((ushort)0x0001);
            TypeInfo(w, types[i], scales[i]);
            BVarchar(w, reader.GetName(i));
        }
        foreach (object[] row in rows)
        {
            w.Write((byte)0xD1);
            for (int i = 0; i < count; i++)
            {
                Value(w, types[i], scales[i], row[i]);
            }
        }
        Done(w, 0x11, rows.Count, 0xC1);
    }

    // SQL Server の型: int(COUNT・SUM の bigint も), real, decimal, datetime, nvarchar
    static void TypeInfo(BinaryWriter w, Type type, byte scale)
    {
        if (type == typeof(int) || type == typeof(long))
        {
            w.Write(new byte[] { 0x26, 4 });
        }
        else if (type == typeof(float))
        {
            w.Write(new byte[] { 0x6D, 4 });
        }
        else if (type == typeof(decimal))
        {
            w.Write(new byte[] { 0x6A, 17, 38, scale });
        }
        else if (type == typeof(DateTime))
        {
            w.Write(new byte[] { 0x6F, 8 });
        }
        else
        {
            // Every type not matched above, bool included, is described as nvarchar, and its value
            // is sent as text through Convert.ToString, so a bool arrives as "True" or "False"
            // rather than as SQL Server's bit.
            w.Write((byte)0xE7);
            w.Write((ushort)8000);
            w.Write(Collation);
        }
    }

    static void Value(BinaryWriter w, Type type, byte scale, object value)
    {
        if (value is DBNull)
        {
            if (type == typeof(int) || type == typeof(long) || type == typeof(float) || type == typeof(decimal) || type == typeof(DateTime))
            {
                w.Write((byte)0);
            }
            else
            {
                w.Write((ushort)0xFFFF);
            }
            return;
        }
        switch (value)
        {
            // A long is sent as a 4-byte int, not as SQL Server's bigint, so a value outside int
            // range makes Convert.ToInt32 throw here.
            case int or long:
                w.Write((byte)4);
                w.Write(Convert.ToInt32(value));
                break;
            case float real:
                w.Write((byte)4);
                w.Write(real);
                break;
            case decimal amount:
                byte[] magnitude = new byte[16];
                new BigInteger(decimal.Truncate(Math.Abs(amount) * (decimal)Math.Pow(10, scale))).ToByteArray(true).CopyTo(magnitude, 0);
                w.Write((byte)17);
                w.Write((byte)(amount < 0 ? 0 : 1));
                w.Write(magnitude);
                break;
            case DateTime date:
                int days = (date.Date - BaseDate).Days;
                uint ticks = (uint)Math.Round(date.TimeOfDay.Ticks * 3 / 100000.0);
                if (ticks == 300 * 86400)
                {
                    days++;
                    ticks = 0;
                }
                w.Write((byte)8);
                w.Write(days);
                w.Write(ticks);
                break;
            default:
                byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(value));
                w.Write((ushort)text.Length);
                w.Write(text);
                break;
        }
    }

    static void Done(BinaryWriter w, int status, long rowCount, int command)
    {
        w.Write((byte)0xFD);
        w.Write((ushort)status);
        w.Write((ushort)command);
        w.Write(rowCount);
    }

    static void Error(BinaryWriter w, string message)
    {
        Token(w, 0xAA, b =>
        {
            b.Write(50000);
            b.Write((byte)1);
            b.Write((byte)16);
            b.Write((ushort)message.Length);
            b.Write(Encoding.Unicode.GetBytes(message));
            BVarchar(b, "SqlServerStandIn");
            BVarchar(b, "");
            b.Write(1);
        });
        Done(w, 0x02, 0, 0);
    }

    static void Token(BinaryWriter w, byte token, Action<BinaryWriter> body)
    {
        MemoryStream content = new MemoryStream();
        body(new BinaryWriter(content));
        w.Write(token);
        w.Write((ushort)content.Length);
        w.Write(content.ToArray());
    }

    static void BVarchar(BinaryWriter w, string text)
    {
        w.Write((byte)text.Length);
        w.Write(Encoding.Unicode.GetBytes(text));
    }
}
