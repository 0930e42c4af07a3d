// Stand-in for Microsoft SQL Server holding the database TraceMonitor_IFS (004_part/sql): it speaks
// the part of TDS 7.4 that System.Data.SqlClient uses (PRELOGIN without encryption, LOGIN7, RPC
// requests by procedure name) and runs the four procedures of that script on in-memory tables,
// printing every row it inserts or updates.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
    /// <summary>
    /// One procedure parameter as the script declares it, and whether it has a default (NULL).
    /// </summary>
    internal class ProcParam
    {
        public string Name;
        public bool HasDefault;

        public ProcParam(string name, bool hasDefault = false)
        {
            Name = name;
            HasDefault = hasDefault;
        }
    }

    /// <summary>
    /// What a procedure raises, sent to the client as a TDS ERROR token.
    /// </summary>
    internal class SqlError : Exception
    {
        public int Number;

        public SqlError(int number, string message) : base(message)
        {
            Number = number;
        }
    }

    /// <summary>
    /// The tables and procedures of TraceMonitor_IFS, in memory.
    /// </summary>
    internal class Database
    {
        #region "Member Variables"

        private readonly object m_Lock = new object();
        private readonly Dictionary<string, List<Dictionary<string, object>>> m_Tables = new Dictionary<string, List<Dictionary<string, object>>>();
        private readonly Dictionary<string, ProcParam[]> m_Procedures = new Dictionary<string, ProcParam[]>(StringComparer.OrdinalIgnoreCase);

        private static readonly string[] s_TrackUserColumns =
        {
            "ProductName", "ProductVersion", "CompanyName", "FittingSoftwareName", "NoahModule", "OSVersion",
            "PrimaryMonitorSize", "MonitorCount", "Is64BitOperatingSystem", "UserName", "MachineName",
            "ProcessorCount", "SystemPageSize", "TotalPhysicalMemory", "Network", "MouseButtonsSwapped",
            "HasShutdownStarted", "InstalledUICulture", "CurrentUICulture", "CurrentCulture", "SessionStart"
        };

        #endregion "Member Variables"

        #region "Constructor"

        public Database()
        {
            m_Tables["TrackUser"] = new List<Dictionary<string, object>>();
            m_Tables["TrackFeature"] = new List<Dictionary<string, object>>();
            m_Tables["TrackException"] = new List<Dictionary<string, object>>();

            m_Procedures["sp_InsTrackUser"] = s_TrackUserColumns.Select(c => new ProcParam("@" + c)).ToArray();
            m_Procedures["sp_UpdTrackUser"] = new[] { new ProcParam("@ID"), new ProcParam("@SessionStop") };
            m_Procedures["sp_InsTrackFeature"] = new[] { new ProcParam("@UserID"), new ProcParam("@Capture"), new ProcParam("@Feature"), new ProcParam("@Value", true) };
            m_Procedures["sp_InsTrackException"] = new[]
            {
                new ProcParam("@UserID"), new ProcParam("@HResult"), new ProcParam("@Message"), new ProcParam("@Source"),
                new ProcParam("@TargetSite"), new ProcParam("@StackTrace"), new ProcParam("@InnerException", true)
            };
        }

        #endregion "Constructor"

        #region "Subroutines/Functions"

        /// <summary>
        /// Runs a procedure; returns the value of its one-row result set, or null when it selects
        /// nothing. Arguments come by name; an argument marked default takes the declared default.
        /// </summary>
        public int? Execute(string procName, List<KeyValuePair<string, object>> args, HashSet<string> defaulted)
        {
            ProcParam[] declared;
            if (!m_Procedures.TryGetValue(procName, out declared))
                throw new SqlError(2812, "Could not find stored procedure '" + procName + "'.");

            Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (KeyValuePair<string, object> arg in args)
            {
                if (!declared.Any(p => string.Equals(p.Name, arg.Key, StringComparison.OrdinalIgnoreCase)))
                    throw new SqlError(8145, arg.Key + " is not a parameter for procedure " + procName + ".");
                if (!defaulted.Contains(arg.Key))
                    values[arg.Key] = arg.Value;
            }
            foreach (ProcParam p in declared)
            {
                if (!values.ContainsKey(p.Name))
                {
                    if (!p.HasDefault)
                        throw new SqlError(201, "Procedure or function '" + procName + "' expects parameter '" + p.Name + "', which was not supplied.");
                    values[p.Name] = null;
                }
            }

            lock (m_Lock)
            {
                switch (procName.ToLowerInvariant())
                {
                    case "sp_instrackuser":
                        return Insert("TrackUser", s_TrackUserColumns, values);
                    case "sp_updtrackuser":
                        foreach (Dictionary<string, object> row in m_Tables["TrackUser"].Where(r => Equals(r["ID"], values["@ID"])))
                        {
                            row["SessionStop"] = values["@SessionStop"];
                            Print("UPDATE", "TrackUser", row);
                        }
                        return null;
                    case "sp_instrackfeature":
                        Insert("TrackFeature", new[] { "UserID", "Capture", "Feature", "Value" }, values);
                        return null;
                    default:
                        Insert("TrackException", new[] { "UserID", "HResult", "Message", "Source", "TargetSite", "StackTrace", "InnerException" }, values);
                        return null;
                }
            }
        }

        /// <summary>
        /// Adds a row with the next identity and the given columns, and returns that identity.
        /// </summary>
        private int Insert(string table, string[] columns, Dictionary<string, object> values)
        {
            List<Dictionary<string, object>> rows = m_Tables[table];
            Dictionary<string, object> row = new Dictionary<string, object>();
            row["ID"] = rows.Count + 1;
            foreach (string column in columns)
                row[column] = values["@" + column];
            if (table == "TrackUser")
                row["SessionStop"] = null;
            rows.Add(row);
            Print("INSERT", table, row);
            return (int)row["ID"];
        }

        private static void Print(string verb, string table, Dictionary<string, object> row)
        {
            // Every insert and update is written to the console, which SQL Server does not do.
            Console.WriteLine(verb + " " + table + ": " + string.Join(", ", row.Select(c => c.Key + "=" + Format(c.Value))));
        }

        private static string Format(object value)
        {
            if (value == null)
                return "NULL";
            if (value is string)
                return "'" + ((string)value).Replace("'", "''").Replace("\r", "\\r").Replace("\n", "\\n") + "'";
            if (value is bool)
                return (bool)value ? "1" : "0";
            if (value is DateTime)
                return "'" + ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + "'";
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        #endregion "Subroutines/Functions"
    }

    /// <summary>
    /// One client connection: reads TDS messages and answers them.
    /// </summary>
    internal class TdsSession
    {
        #region "Constants"

        private const byte PKT_RPC = 0x03;
        private const byte PKT_REPLY = 0x04;
        private const byte PKT_ATTENTION = 0x06;
        private const byte PKT_LOGIN7 = 0x10;
        private const byte PKT_PRELOGIN = 0x12;
        private const int PACKET_SIZE = 4096;

        private static readonly byte[] s_Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        #endregion "Constants"

        #region "Member Variables"

        private readonly Stream m_Stream;
        private readonly Database m_Database;

        #endregion "Member Variables"

        public TdsSession(Stream stream, Database database)
        {
            m_Stream = stream;
            m_Database = database;
        }

        #region "Subroutines/Functions"

        public void Run()
        {
            byte type;
            byte[] message;
            while ((message = ReadMessage(out type)) != null)
            {
                switch (type)
                {
                    case PKT_PRELOGIN:
                        SendPreLogin();
                        break;
                    case PKT_LOGIN7:
                        SendLoginAck();
                        break;
                    case PKT_RPC:
                        RunRpc(message);
                        break;
                    case PKT_ATTENTION:
                        SendReply(Done(0xFD, 0x0020, 0, 0));
                        break;
                    default:
                        // A SQL batch, or any message other than the four handled above, gets only
                        // an error here. SQL Server runs the batch.
                        SendReply(Error(40000, "Only stored procedure calls are served here."), Done(0xFD, 0x0002, 0, 0));
                        break;
                }
            }
        }

        /// <summary>
        /// Reads packets up to the end of one message; null when the client has gone.
        /// </summary>
        private byte[] ReadMessage(out byte type)
        {
            type = 0;
            MemoryStream payload = new MemoryStream();
            byte[] header = new byte[8];
            while (true)
            {
                if (!ReadExactly(header, 8))
                    return null;
                type = header[0];
                int length = (header[2] << 8) | header[3];
                byte[] body = new byte[length - 8];
                if (!ReadExactly(body, body.Length))
                    return null;
                payload.Write(body, 0, body.Length);
                if ((header[1] & 0x01) != 0)
                    return payload.ToArray();
            }
        }

        private bool ReadExactly(byte[] buffer, int count)
        {
            int read = 0;
            while (read < count)
            {
                int n = m_Stream.Read(buffer, read, count - read);
                if (n <= 0)
                    return false;
                read += n;
            }
            return true;
        }

        private void SendReply(params byte[][] tokens)
        {
            byte[] data = tokens.SelectMany(t => t).ToArray();
            int offset = 0;
            byte packetId = 1;
            do
            {
                int chunk = Math.Min(PACKET_SIZE - 8, data.Length - offset);
                bool last = offset + chunk >= data.Length;
                byte[] packet = new byte[chunk + 8];
                packet[0] = PKT_REPLY;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)((chunk + 8) >> 8);
                packet[3] = (byte)(chunk + 8);
                packet[5] = 51;
                packet[6] = packetId++;
                Buffer.BlockCopy(data, offset, packet, 8, chunk);
                m_Stream.Write(packet, 0, packet.Length);
                offset += chunk;
            } while (offset < data.Length);
            m_Stream.Flush();
        }

        /// <summary>
        /// Answers PRELOGIN with a version, encryption not supported, no instance and no MARS.
        /// </summary>
        private void SendPreLogin()
        {
            // The encryption option is fixed at not supported, so the login travels unencrypted
            // and a client that requires encryption cannot connect. SQL Server offers encryption,
            // at least for the login.
            byte[][] options =
            {
                new byte[] { 16, 0, 0x03, 0xE8, 0, 0 },
                new byte[] { 0x02 },
                new byte[] { 0x00 },
                new byte[] { 0x00 }
            };
            byte[] tokens = { 0x00, 0x01, 0x02, 0x04 };
            MemoryStream ms = new MemoryStream();
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                ms.WriteByte(tokens[i]);
                ms.WriteByte((byte)(offset >> 8));
                ms.WriteByte((byte)offset);
                ms.WriteByte(0);
                ms.WriteByte((byte)options[i].Length);
                offset += options[i].Length;
            }
            ms.WriteByte(0xFF);
            foreach (byte[] option in options)
                ms.Write(option, 0, option.Length);
            SendReply(ms.ToArray());
        }

        /// <summary>
        /// Any login is taken: the database, collation and packet size, LOGINACK for TDS 7.4, DONE.
        /// </summary>
        private void SendLoginAck()
        {
            // No part of the LOGIN7 message is read, so every user name and password is accepted
            // and the database is always TraceMonitor_IFS. SQL Server checks the credentials and
            // fails a login it rejects.
            MemoryStream ack = new MemoryStream();
            ack.WriteByte(0x01);
            ack.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 }, 0, 4);
            WriteBVarChar(ack, "TraceMonitor SQL stand-in");
            ack.Write(new byte[] { 16, 0, 0x03, 0xE8 }, 0, 4);

            SendReply(
                EnvChange(1, BVarChar("TraceMonitor_IFS"), BVarChar("master")),
                EnvChange(7, new byte[] { 5 }.Concat(s_Collation).ToArray(), new byte[] { 0 }),
                EnvChange(4, BVarChar(PACKET_SIZE.ToString()), BVarChar(PACKET_SIZE.ToString())),
                Token(0xAD, ack.ToArray()),
                Done(0xFD, 0, 0, 0));
        }

        /// <summary>
        /// Runs one RPC request: the procedure by name, its named parameters, then the answer.
        /// </summary>
        private void RunRpc(byte[] message)
        {
            try
            {
                BinaryReader reader = new BinaryReader(new MemoryStream(message), Encoding.Unicode);
                int headersLength = reader.ReadInt32();
                reader.BaseStream.Position = headersLength;

                ushort nameLength = reader.ReadUInt16();
                // SQL Server also accepts a well-known procedure id in place of a name, as
                // SqlClient sends for sp_executesql when a command has text and parameters. Here
                // every id gives error 2812.
                if (nameLength == 0xFFFF)
                    throw new SqlError(2812, "Procedure id " + reader.ReadUInt16() + " is not served here.");
                string procName = Encoding.Unicode.GetString(reader.ReadBytes(nameLength * 2));
                reader.ReadUInt16();

                List<KeyValuePair<string, object>> args = new List<KeyValuePair<string, object>>();
                HashSet<string> defaulted = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                while (reader.BaseStream.Position < reader.BaseStream.Length)
                {
                    string name = Encoding.Unicode.GetString(reader.ReadBytes(reader.ReadByte() * 2));
                    byte status = reader.ReadByte();
                    object value = ReadValue(reader);
                    if ((status & 0x02) != 0)
                        defaulted.Add(name);
                    args.Add(new KeyValuePair<string, object>(name, value));
                }

                int? identity = m_Database.Execute(procName, args, defaulted);

                List<byte[]> reply = new List<byte[]>();
                if (identity.HasValue)
                {
                    MemoryStream meta = new MemoryStream();
                    meta.Write(new byte[] { 0x81, 1, 0, 0, 0, 0, 0, 0x01, 0x00, 0x26, 4 }, 0, 11);
                    WriteBVarChar(meta, "IdentityID");
                    reply.Add(meta.ToArray());
                    reply.Add(new byte[] { 0xD1, 4 }.Concat(BitConverter.GetBytes(identity.Value)).ToArray());
                    reply.Add(Done(0xFF, 0x0011, 0xC1, 1));
                }
                reply.Add(new byte[] { 0x79, 0, 0, 0, 0 });
                reply.Add(Done(0xFE, 0, 0xE0, 0));
                SendReply(reply.ToArray());
            }
            catch (SqlError e)
            {
                SendReply(Error(e.Number, e.Message), Done(0xFE, 0x0002, 0xE0, 0));
            }
            catch (Exception e)
            {
                SendReply(Error(50000, e.Message), Done(0xFE, 0x0002, 0xE0, 0));
            }
        }

        /// <summary>
        /// Reads TYPE_INFO and the value of one parameter, for the types the client sends.
        /// </summary>
        private static object ReadValue(BinaryReader reader)
        {
            byte type = reader.ReadByte();
            switch (type)
            {
                case 0x26:
                case 0x68:
                case 0x6F:
                    {
                        reader.ReadByte();
                        byte length = reader.ReadByte();
                        if (length == 0)
                            return null;
                        byte[] data = reader.ReadBytes(length);
                        if (type == 0x68)
                            return data[0] != 0;
                        if (type == 0x6F)
                            return ToDateTime(data);
                        return length == 8 ? BitConverter.ToInt64(data, 0) : length == 4 ? BitConverter.ToInt32(data, 0) : length == 2 ? BitConverter.ToInt16(data, 0) : (object)data[0];
                    }
                // The varchar and char bytes are decoded as code page 1252 whatever the five
                // collation bytes say. SQL Server uses the code page of the collation.
                case 0xA7:
                case 0xAF:
                case 0xE7:
                case 0xEF:
                    {
                        ushort maxLength = reader.ReadUInt16();
                        byte[] collation = reader.ReadBytes(5);
                        byte[] data = maxLength == 0xFFFF ? ReadPlp(reader) : ReadUShortLength(reader);
                        if (data == null)
                            return null;
                        return (type == 0xE7 || type == 0xEF ? Encoding.Unicode : Encoding.GetEncoding(1252)).GetString(data);
                    }
                // Only the nullable int, bit and datetime types and the char, varchar, nchar and
                // nvarchar types are read. Any other parameter type, such as decimal, float or
                // varbinary, ends the call with error 50000, where SQL Server would take it.
                default:
                    throw new SqlError(50000, "Parameter type 0x" + type.ToString("X2") + " is not served here.");
            }
        }

        private static byte[] ReadUShortLength(BinaryReader reader)
        {
            ushort length = reader.ReadUInt16();
            return length == 0xFFFF ? null : reader.ReadBytes(length);
        }

        private static byte[] ReadPlp(BinaryReader reader)
        {
            ulong total = reader.ReadUInt64();
            if (total == ulong.MaxValue)
                return null;
            MemoryStream data = new MemoryStream();
            uint chunk;
            while ((chunk = reader.ReadUInt32()) != 0)
                data.Write(reader.ReadBytes((int)chunk), 0, (int)chunk);
            return data.ToArray();
        }

        private static DateTime ToDateTime(byte[] data)
        {
            DateTime day = new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(data, 0));
            return day.AddMilliseconds(Math.Round(BitConverter.ToUInt32(data, 4) * 10 / 3.0));
        }

        private static byte[] Token(byte token, byte[] body)
        {
            return new[] { token, (byte)body.Length, (byte)(body.Length >> 8) }.Concat(body).ToArray();
        }

        private static byte[] EnvChange(byte type, byte[] newValue, byte[] oldValue)
        {
            return Token(0xE3, new[] { type }.Concat(newValue).Concat(oldValue).ToArray());
        }

        private static byte[] Done(byte token, ushort status, ushort command, long rows)
        {
            return new[] { token }.Concat(BitConverter.GetBytes(status)).Concat(BitConverter.GetBytes(command)).Concat(BitConverter.GetBytes(rows)).ToArray();
        }

        private static byte[] Error(int number, string message)
        {
            MemoryStream ms = new MemoryStream();
            ms.Write(BitConverter.GetBytes(number), 0, 4);
            ms.WriteByte(1);
            ms.WriteByte(16);
            ms.Write(BitConverter.GetBytes((ushort)message.Length), 0, 2);
            byte[] text = Encoding.Unicode.GetBytes(message);
            ms.Write(text, 0, text.Length);
            // The error names no procedure, and its server name, state 1, class 16 and line number
            // 1 are fixed. SQL Server reports the procedure and line where the error was raised,
            // so SqlException.Procedure and LineNumber differ from those of a real server.
            WriteBVarChar(ms, "127.0.0.1");
            WriteBVarChar(ms, "");
            ms.Write(BitConverter.GetBytes(1), 0, 4);
            return Token(0xAA, ms.ToArray());
        }

        private static byte[] BVarChar(string value)
        {
            MemoryStream ms = new MemoryStream();
            WriteBVarChar(ms, value);
            return ms.ToArray();
        }

        private static void WriteBVarChar(Stream stream, string value)
        {
            stream.WriteByte((byte)value.Length);
            byte[] data = Encoding.Unicode.GetBytes(value);
            stream.Write(data, 0, data.Length);
        }

        #endregion "Subroutines/Functions"
    }

    internal static class Program
    {
        /// <summary>
        /// Listens on 127.0.0.1 at the port given on the command line, 1433 by default.
        /// </summary>
        private static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 1433;
            Database database = new Database();
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port);

            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Thread thread = new Thread(() =>
                {
                    try
                    {
                        using (client)
                            new TdsSession(client.GetStream(), database).Run();
                    }
                    catch (IOException)
                    {
                    }
                });
                thread.IsBackground = true;
                thread.Start();
            }
        }
    }
}
