// Stand-in for SQL Server, which cannot run here: a console program that answers just enough
// TDS 7.4 on 127.0.0.1 for SqlClient and LINQ to SQL (pre-login, login, transactions,
// sp_executesql and plain SQL batches) and hands every statement on to a SQLite file through
// Mono.Data.Sqlite. TOP (n) becomes LIMIT n; dates keep SQL Server's 1/300 s precision.
// Usage: mono SqlServer.exe PORT DATABASE_FILE
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Mono.Data.Sqlite;

namespace SqlServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + args[0] + ", data in " + args[1]);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Session session = new Session(client, args[1]);
                new Thread(session.Run) { IsBackground = true }.Start();
            }
        }
    }

    internal class Session
    {
        private const int PacketSize = 4096;
        private static readonly DateTime BaseDate = new DateTime(1900, 1, 1);
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private static readonly byte[] TransactionDescriptor = { 1, 0, 0, 0, 0, 0, 0, 0 };

        private readonly TcpClient client;
        private readonly NetworkStream stream;
        private readonly SqliteConnection db;
        private SqliteTransaction transaction;
        private readonly MemoryStream reply = new MemoryStream();
        private readonly BinaryWriter w;

        public Session(TcpClient client, string databaseFile)
        {
            this.client = client;
            this.stream = client.GetStream();
            this.db = new SqliteConnection("Data Source=" + databaseFile + ";Default Timeout=30");
            this.w = new BinaryWriter(reply);
        }

        public void Run()
        {
            using (client)
            using (db)
            {
                db.Open();
                byte type;
                byte[] message;
                while ((message = ReadMessage(out type)) != null)
                {
                    // Any failure goes back to the client as an error, never ends the server.
                    try
                    {
                        switch (type)
                        {
                            case 0x12: PreLogin(); break;
                            case 0x10: Login(); break;
                            case 0x0E: TransactionRequest(message); break;
                            case 0x03: Rpc(message); break;
                            case 0x01: Execute(Encoding.Unicode.GetString(message, Skip(message), message.Length - Skip(message)), null, false); break;
                            // SQL Server acts on these other message types, for example bulk load
                            // data. Here any of them only gets back an empty DONE token.
                            default: Done(0xFD, 0x20, 0); break;
                        }
                    }
                    catch (Exception e)
                    {
                        reply.SetLength(0);
                        Error(e.Message, type == 0x03);
                    }
                    Send();
                }
            }
        }

        #region Packets

        private byte[] ReadMessage(out byte type)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            do
            {
                if (!ReadFully(header, 8))
                {
                    return null;
                }
                type = header[0];
                byte[] body = new byte[((header[2] << 8) | header[3]) - 8];
                if (!ReadFully(body, body.Length))
                {
                    return null;
                }
                message.Write(body, 0, body.Length);
            }
            while ((header[1] & 0x01) == 0);
            return message.ToArray();
        }

        private bool ReadFully(byte[] buffer, int count)
        {
            int read = 0, n;
            while (read < count && (n = stream.Read(buffer, read, count - read)) > 0)
            {
                read += n;
            }
            return read == count;
        }

        private void Send()
        {
            byte[] data = reply.ToArray();
            byte packetId = 1;
            for (int offset = 0; offset < data.Length || offset == 0; offset += PacketSize - 8)
            {
                int length = Math.Min(PacketSize - 8, data.Length - offset);
                bool last = offset + length >= data.Length;
                byte[] header = { 0x04, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, packetId++, 0 };
                stream.Write(header, 0, 8);
                stream.Write(data, offset, length);
                if (last)
                {
                    break;
                }
            }
            reply.SetLength(0);
        }

        /// <summary>
        /// Where a request's own data starts, past its ALL_HEADERS.
        /// </summary>
        private static int Skip(byte[] message)
        {
            return BitConverter.ToInt32(message, 0);
        }

        #endregion

        #region Login and transactions

        /// <summary>
        /// The client's own pre-login options are never read; the same reply goes out whatever the
        /// client asked for.
        /// </summary>
        private void PreLogin()
        {
            // Options VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS, each as
            // token, big-endian offset and length, then their data.
            byte[][] options = { new byte[] { 10, 0, 0, 0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                w.Write(new byte[] { (byte)i, (byte)(offset >> 8), (byte)offset, 0, (byte)options[i].Length });
                offset += options[i].Length;
            }
            w.Write((byte)0xFF);
            foreach (byte[] option in options)
            {
                w.Write(option);
            }
        }

        /// <summary>
        /// Nothing in the login message is read, so user, password and requested database are
        /// ignored. Every login succeeds and reports master as the database, unlike SQL Server,
        /// which checks the credentials and switches to the named database.
        /// </summary>
        private void Login()
        {
            EnvChange(1, Chars("master"), Chars("master"));
            EnvChange(7, Bytes(Collation), Bytes(new byte[0]));
            byte[] program = Chars("SqlServer stand-in");
            w.Write((byte)0xAD);
            w.Write((ushort)(1 + 4 + program.Length + 4));
            w.Write((byte)1);
            w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            w.Write(program);
            w.Write(new byte[] { 10, 0, 0, 0 });
            EnvChange(4, Chars(PacketSize.ToString()), Chars(PacketSize.ToString()));
            Done(0xFD, 0, 0);
        }

        /// <summary>
        /// Only begin, commit and rollback are handled; any other request kind gets only a DONE.
        /// The descriptor is the same fixed value for every transaction. Commit or rollback without
        /// a begun transaction throws, and that is reported as an error.
        /// </summary>
        private void TransactionRequest(byte[] message)
        {
            switch (BitConverter.ToUInt16(message, Skip(message)))
            {
                case 5:
                    transaction = db.BeginTransaction();
                    EnvChange(8, Bytes(TransactionDescriptor), Bytes(new byte[0]));
                    break;
                case 7:
                    transaction.Commit();
                    transaction = null;
                    EnvChange(9, Bytes(new byte[0]), Bytes(TransactionDescriptor));
                    break;
                case 8:
                    transaction.Rollback();
                    transaction = null;
                    EnvChange(10, Bytes(new byte[0]), Bytes(TransactionDescriptor));
                    break;
            }
            Done(0xFD, 0, 0);
        }

        #endregion

        #region Statements

        /// <summary>
        /// sp_executesql: the statement, its parameter declarations (not needed by SQLite), then
        /// the named parameters.
        /// </summary>
        private void Rpc(byte[] message)
        {
            int pos = Skip(message);
            int nameLength = BitConverter.ToUInt16(message, pos);
            pos += 2;
            string procedure;
            if (nameLength == 0xFFFF)
            {
                procedure = BitConverter.ToUInt16(message, pos) == 10 ? "sp_executesql" : "procedure " + BitConverter.ToUInt16(message, pos);
                pos += 2;
            }
            else
            {
                procedure = Encoding.Unicode.GetString(message, pos, nameLength * 2);
                pos += nameLength * 2;
            }
            pos += 2;

            List<SqliteParameter> parameters = new List<SqliteParameter>();
            while (pos < message.Length)
            {
                string name = Encoding.Unicode.GetString(message, pos + 1, message[pos] * 2);
                pos += 1 + message[pos] * 2 + 1;
                parameters.Add(new SqliteParameter(name, ReadValue(message, ref pos)));
            }

            if (procedure != "sp_executesql" || parameters.Count == 0)
            {
                Error("Only sp_executesql is supported, not " + procedure, true);
                return;
            }
            Execute((string)parameters[0].Value, parameters.Skip(2), true);
        }

        private static object ReadValue(byte[] m, ref int pos)
        {
            byte type = m[pos++];
            int length;
            switch (type)
            {
                case 0xE7:
                    int maxLength = BitConverter.ToUInt16(m, pos);
                    pos += 2 + 5;
                    if (maxLength == 0xFFFF)
                    {
                        return ReadPlp(m, ref pos);
                    }
                    length = BitConverter.ToUInt16(m, pos);
                    pos += 2;
                    return length == 0xFFFF ? (object)DBNull.Value : Text(m, ref pos, length);
                case 0x63:
                    pos += 4 + 5;
                    length = BitConverter.ToInt32(m, pos);
                    pos += 4;
                    return length == -1 ? (object)DBNull.Value : Text(m, ref pos, length);
                case 0x6F:
                    length = m[pos + 1];
                    pos += 2 + length;
                    if (length == 0)
                    {
                        return DBNull.Value;
                    }
                    // Days since 1900 and ticks of 1/300 s, kept as text to the millisecond, so the
                    // same date sent again compares equal to what was stored.
                    DateTime date = BaseDate.AddDays(BitConverter.ToInt32(m, pos - 8)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(m, pos - 4) / 0.3));
                    return date.ToString("yyyy-MM-dd HH:mm:ss.fff");
                default:
                    throw new NotSupportedException("Parameter type 0x" + type.ToString("X2") + " is not supported");
            }
        }

        private static string Text(byte[] m, ref int pos, int length)
        {
            pos += length;
            return Encoding.Unicode.GetString(m, pos - length, length);
        }

        private static object ReadPlp(byte[] m, ref int pos)
        {
            long total = BitConverter.ToInt64(m, pos);
            pos += 8;
            if (total == -1)
            {
                return DBNull.Value;
            }
            StringBuilder text = new StringBuilder();
            int chunk;
            while ((chunk = BitConverter.ToInt32(m, pos)) != 0)
            {
                pos += 4;
                text.Append(Text(m, ref pos, chunk));
            }
            pos += 4;
            return text.ToString();
        }

        private void Execute(string sql, IEnumerable<SqliteParameter> parameters, bool rpc)
        {
            // Apart from this TOP rewrite, the T-SQL goes to SQLite as it is. Because of
            // Singleline and the $ anchor, LIMIT is put at the very end of the batch, not at the
            // end of the SELECT that had TOP.
            sql = Regex.Replace(sql, @"\bSELECT\s+TOP\s*\(\s*(\d+)\s*\)(.*)$", "SELECT$2 LIMIT $1", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            long count;
            using (SqliteCommand command = new SqliteCommand(sql, db, transaction))
            {
                if (parameters != null)
                {
                    foreach (SqliteParameter parameter in parameters)
                    {
                        command.Parameters.Add(parameter);
                    }
                }
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    count = reader.FieldCount > 0 ? WriteRows(reader) : reader.RecordsAffected;
                }
            }
            Done(rpc ? (byte)0xFF : (byte)0xFD, 0x10, count);
            if (rpc)
            {
                w.Write((byte)0x79);
                w.Write(0);
                Done(0xFE, 0, 0);
            }
        }

        /// <summary>
        /// Columns go out as NVARCHAR(MAX), DATETIME, BIGINT or FLOAT, by their first non-null value.
        /// </summary>
        private long WriteRows(SqliteDataReader reader)
        {
            List<object[]> rows = new List<object[]>();
            while (reader.Read())
            {
                object[] row = new object[reader.FieldCount];
                reader.GetValues(row);
                rows.Add(row);
            }
            Type[] types = new Type[reader.FieldCount];
            w.Write((byte)0x81);
            w.Write((ushort)types.Length);
            // SQL Server reports a column's declared type. Here a column whose rows are all null,
            // or a result with no rows, goes out as NVARCHAR(MAX).
            for (int i = 0; i < types.Length; i++)
            {
                types[i] = typeof(string);
                foreach (object[] row in rows)
                {
                    if (row[i] != DBNull.Value)
                    {
                        types[i] = row[i] is DateTime ? typeof(DateTime) : row[i] is long || row[i] is int ? typeof(long) : row[i] is double ? typeof(double) : typeof(string);
                        break;
                    }
                }
                w.Write(0);
                w.Write((ushort)0x01);
                if (types[i] == typeof(string))
                {
                    w.Write((byte)0xE7);
                    w.Write((ushort)0xFFFF);
                    w.Write(Collation);
                }
                else
                {
                    w.Write(new byte[] { types[i] == typeof(DateTime) ? (byte)0x6F : types[i] == typeof(long) ? (byte)0x26 : (byte)0x6D, 8 });
                }
                w.Write(Chars(reader.GetName(i)));
            }
            foreach (object[] row in rows)
            {
                w.Write((byte)0xD1);
                for (int i = 0; i < types.Length; i++)
                {
                    WriteValue(row[i], types[i]);
                }
            }
            return rows.Count;
        }

        private void WriteValue(object value, Type type)
        {
            if (type == typeof(string))
            {
                if (value == DBNull.Value)
                {
                    w.Write(-1L);
                    return;
                }
                byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(value));
                w.Write((long)text.Length);
                if (text.Length > 0)
                {
                    w.Write(text.Length);
                    w.Write(text);
                }
                w.Write(0);
            }
            else if (value == DBNull.Value)
            {
                w.Write((byte)0);
            }
            else
            {
                w.Write((byte)8);
                if (type == typeof(DateTime))
                {
                    DateTime date = (DateTime)value;
                    w.Write((date.Date - BaseDate).Days);
                    w.Write((uint)Math.Round(date.TimeOfDay.TotalMilliseconds * 0.3));
                }
                else if (type == typeof(long))
                {
                    w.Write(Convert.ToInt64(value));
                }
                else
                {
                    w.Write(Convert.ToDouble(value));
                }
            }
        }

        #endregion

        #region Tokens

        private static byte[] Chars(string value)
        {
            byte[] text = Encoding.Unicode.GetBytes(value);
            byte[] result = new byte[text.Length + 1];
            result[0] = (byte)value.Length;
            text.CopyTo(result, 1);
            return result;
        }

        private static byte[] Bytes(byte[] value)
        {
            byte[] result = new byte[value.Length + 1];
            result[0] = (byte)value.Length;
            value.CopyTo(result, 1);
            return result;
        }

        private void EnvChange(byte type, byte[] newValue, byte[] oldValue)
        {
            w.Write((byte)0xE3);
            w.Write((ushort)(1 + newValue.Length + oldValue.Length));
            w.Write(type);
            w.Write(newValue);
            w.Write(oldValue);
        }

        private void Done(byte token, ushort status, long count)
        {
            w.Write(token);
            w.Write(status);
            w.Write((ushort)0);
            w.Write(count);
        }

        private void Error(string text, bool rpc)
        {
            byte[] message = Encoding.Unicode.GetBytes(text);
            byte[] server = Chars("SqlServer");
            w.Write((byte)0xAA);
            w.Write((ushort)(4 + 1 + 1 + 2 + message.Length + server.Length + 1 + 4));
            // Every failure is reported as error 50000 with severity 16, while SQL Server gives
            // each error its own number.
            w.Write(50000);
            w.Write((byte)1);
            w.Write((byte)16);
            w.Write((ushort)text.Length);
            w.Write(message);
            w.Write(server);
            w.Write((byte)0);
            w.Write(1);
            Done(rpc ? (byte)0xFE : (byte)0xFD, 0x02, 0);
        }

        #endregion
    }
}
