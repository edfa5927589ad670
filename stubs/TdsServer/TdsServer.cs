// Stand-in for SQL Server, which can't be had on these machines: a small server that speaks TDS
// 7.4 to System.Data.SqlClient (pre-login without encryption, SQL login, SQL batches and RPC calls
// of sp_executesql) and answers the schema queries that SqlServerObject sends from the tables,
// indexes and procedures of a plain schema file (see sample.schema).
// Usage: mono TdsServer.exe SCHEMA-FILE PORT   (listens on 127.0.0.1)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Jalnevia.Stubs
{
    class Column
    {
        public string Name, Type, Description;
        public bool Identity;
    }

    class Index
    {
        public string Name;
        public bool Primary;
        public string[] Columns;
    }

    class Table
    {
        public string Name;
        public List<Column> Columns = new List<Column>();
        public List<Index> Indexes = new List<Index>();
    }

    class Parameter
    {
        public string Name, Type;
        public short Length;
        public bool Output;
    }

    class Procedure
    {
        public string Name;
        public List<Parameter> Parameters = new List<Parameter>();
    }

    /// <summary>
    /// The tables and procedures read from a schema file.
    /// </summary>
    class Schema
    {
        public List<Table> Tables = new List<Table>();
        public List<Procedure> Procedures = new List<Procedure>();

        public static Schema Load(string path)
        {
            var schema = new Schema();
            Table table = null;
            Procedure procedure = null;
            foreach (var raw in File.ReadAllLines(path))
            {
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                switch (words[0])
                {
                    case "table":
                        table = new Table { Name = words[1] };
                        schema.Tables.Add(table);
                        break;
                    case "column":
                        var column = new Column { Name = words[1], Type = words[2] };
                        int rest = 3;
                        if (words.Length > 3 && words[3] == "identity")
                        {
                            column.Identity = true;
                            rest = 4;
                        }
                        column.Description = words.Length > rest ? string.Join(" ", words.Skip(rest)) : null;
                        table.Columns.Add(column);
                        break;
                    case "index":
                        bool primary = words.Length > 2 && words[2] == "primary";
                        table.Indexes.Add(new Index
                        {
                            Name = words[1],
                            Primary = primary,
                            Columns = string.Join(" ", words.Skip(primary ? 3 : 2)).Split(',').Select(c => c.Trim()).ToArray()
                        });
                        break;
                    case "procedure":
                        procedure = new Procedure { Name = words[1] };
                        schema.Procedures.Add(procedure);
                        break;
                    case "param":
                        procedure.Parameters.Add(new Parameter
                        {
                            Name = words[1],
                            Type = words[2],
                            Length = short.Parse(words[3]),
                            Output = words.Length > 4 && words[4] == "output"
                        });
                        break;
                    default:
                        throw new InvalidDataException("Unknown schema line: " + line);
                }
            }
            return schema;
        }
    }

    /// <summary>
    /// One result set: column names with their TDS types, and rows of values.
    /// </summary>
    class Result
    {
        public string[] Names;
        public char[] Types; // 's' nvarchar, 'h' smallint, 'i' int, 'b' bit
        public List<object[]> Rows = new List<object[]>();
    }

    class Program
    {
        static Schema schema;

        static void Main(string[] args)
        {
            schema = Schema.Load(args[0]);
            var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[1]));
            listener.Start();
            Console.WriteLine("TDS stand-in listening on 127.0.0.1:" + args[1]);
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        static void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                try
                {
                    byte type;
                    byte[] message;
                    while ((message = ReadMessage(stream, out type)) != null)
                    {
                        switch (type)
                        {
                            case 0x12: // PRELOGIN
                                Send(stream, PreLogin());
                                break;
                            case 0x10: // LOGIN7
                                // Every login is accepted without looking at its user name,
                                // password or database, where SQL Server refuses a wrong login
                                // with an error.
                                Send(stream, LoginAck());
                                break;
                            case 0x01: // SQL batch
                                int start = SkipHeaders(message);
                                Send(stream, Answer(Encoding.Unicode.GetString(message, start, message.Length - start), new Dictionary<string, string>(), false));
                                break;
                            case 0x03: // RPC
                                Send(stream, Rpc(message));
                                break;
                            case 0x06: // attention
                                Send(stream, Done(0xFD, 0x0020, 0));
                                break;
                        }
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        static byte[] ReadMessage(Stream stream, out byte type)
        {
            var body = new MemoryStream();
            type = 0;
            while (true)
            {
                var header = ReadExactly(stream, 8);
                if (header == null) return null;
                type = header[0];
                int length = (header[2] << 8) | header[3];
                var data = ReadExactly(stream, length - 8);
                if (data == null) return null;
                body.Write(data, 0, data.Length);
                if ((header[1] & 0x01) != 0) return body.ToArray();
            }
        }

        static byte[] ReadExactly(Stream stream, int count)
        {
            var buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n == 0) return null;
                read += n;
            }
            return buffer;
        }

        /// <summary>
        /// Sends a reply as tabular result packets of at most 4096 bytes.
        /// </summary>
        static void Send(Stream stream, byte[] payload)
        {
            const int size = 4096 - 8;
            int offset = 0;
            byte id = 1;
            do
            {
                int chunk = Math.Min(size, payload.Length - offset);
                bool last = offset + chunk == payload.Length;
                var packet = new byte[chunk + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)((chunk + 8) >> 8);
                packet[3] = (byte)(chunk + 8);
                packet[6] = id++;
                Buffer.BlockCopy(payload, offset, packet, 8, chunk);
                stream.Write(packet, 0, packet.Length);
                offset += chunk;
            } while (offset < payload.Length);
            stream.Flush();
        }

        static byte[] PreLogin()
        {
            // VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS (off), terminator.
            var options = new[] { new byte[] { 10, 0, 0x06, 0x40, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
            var w = new MemoryStream();
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                w.WriteByte((byte)i);
                w.WriteByte((byte)(offset >> 8));
                w.WriteByte((byte)offset);
                w.WriteByte(0);
                w.WriteByte((byte)options[i].Length);
                offset += options[i].Length;
            }
            w.WriteByte(0xFF);
            foreach (var option in options) w.Write(option, 0, option.Length);
            return w.ToArray();
        }

        static byte[] LoginAck()
        {
            var w = new BinaryWriter(new MemoryStream(), Encoding.Unicode);
            // ENVCHANGE database
            var env = new BinaryWriter(new MemoryStream(), Encoding.Unicode);
            env.Write((byte)1);
            // The current database is always reported as master, whatever database the login
            // named, where SQL Server reports the database the login switched to.
            BVarChar(env, "master");
            BVarChar(env, "");
            Token(w, 0xE3, env);
            // ENVCHANGE collation: LCID 0x0409, case-insensitive, sort id 52 (code page 1252)
            env = new BinaryWriter(new MemoryStream());
            env.Write((byte)7);
            env.Write((byte)5);
            env.Write(new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 });
            env.Write((byte)0);
            Token(w, 0xE3, env);
            // LOGINACK: TDS 7.4, server version 10.0.1600
            var ack = new BinaryWriter(new MemoryStream(), Encoding.Unicode);
            ack.Write((byte)1);
            ack.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            BVarChar(ack, "TDS stand-in");
            ack.Write(new byte[] { 10, 0, 0x06, 0x40 });
            Token(w, 0xAD, ack);
            w.Write(Done(0xFD, 0, 0));
            return ((MemoryStream)w.BaseStream).ToArray();
        }

        static void Token(BinaryWriter w, byte token, BinaryWriter body)
        {
            var bytes = ((MemoryStream)body.BaseStream).ToArray();
            w.Write(token);
            w.Write((ushort)bytes.Length);
            w.Write(bytes);
        }

        static void BVarChar(BinaryWriter w, string value)
        {
            w.Write((byte)value.Length);
            w.Write(Encoding.Unicode.GetBytes(value));
        }

        static byte[] Done(byte token, ushort status, long rows)
        {
            var w = new BinaryWriter(new MemoryStream());
            w.Write(token);
            w.Write(status);
            w.Write((ushort)0xC1);
            w.Write(rows);
            return ((MemoryStream)w.BaseStream).ToArray();
        }

        /// <summary>
        /// Offset of the data after the ALL_HEADERS block that starts a batch or an RPC call.
        /// </summary>
        static int SkipHeaders(byte[] message)
        {
            return BitConverter.ToInt32(message, 0);
        }

        /// <summary>
        /// Reads an RPC call of sp_executesql: the statement and the values of its parameters.
        /// </summary>
        static byte[] Rpc(byte[] message)
        {
            var r = new BinaryReader(new MemoryStream(message), Encoding.Unicode);
            r.BaseStream.Position = SkipHeaders(message);
            int nameLength = r.ReadUInt16();
            string proc = nameLength == 0xFFFF ? (r.ReadUInt16() == 10 ? "sp_executesql" : "?") : Encoding.Unicode.GetString(r.ReadBytes(nameLength * 2));
            r.ReadUInt16();
            // Only sp_executesql is run here; any other procedure gets error 2812, even one that
            // SQL Server would find and run.
            if (!proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
                return Error("Could not find stored procedure '" + proc + "'.", 2812, 0xFE);
            var values = new List<KeyValuePair<string, string>>();
            while (r.BaseStream.Position < r.BaseStream.Length)
            {
                string name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
                r.ReadByte();
                byte type = r.ReadByte();
                // Only nvarchar, nchar, varchar and char parameters are read; SQL Server accepts
                // parameters of every type.
                if (type != 0xE7 && type != 0xEF && type != 0xA7 && type != 0xAF)
                    return Error("The stand-in reads only character parameters.", 8000, 0xFE);
                int max = r.ReadUInt16();
                r.ReadBytes(5);
                byte[] value;
                if (max == 0xFFFF)
                {
                    ulong total = r.ReadUInt64();
                    var data = new MemoryStream();
                    for (int chunk = r.ReadInt32(); total != ulong.MaxValue && chunk > 0; chunk = r.ReadInt32())
                        data.Write(r.ReadBytes(chunk), 0, chunk);
                    value = total == ulong.MaxValue ? null : data.ToArray();
                }
                else
                {
                    int length = r.ReadUInt16();
                    value = length == 0xFFFF ? null : r.ReadBytes(length);
                }
                bool unicode = type == 0xE7 || type == 0xEF;
                // Non-Unicode values are always decoded as code page 1252, and the collation bytes
                // skipped above are ignored, where SQL Server decodes by the parameter's
                // collation.
                values.Add(new KeyValuePair<string, string>(name, value == null ? null : (unicode ? Encoding.Unicode : Encoding.GetEncoding(1252)).GetString(value)));
            }
            var parameters = values.Skip(2).ToDictionary(p => p.Key, p => p.Value, StringComparer.OrdinalIgnoreCase);
            return Answer(values[0].Value, parameters, true);
        }

        /// <summary>
        /// Answers one of the schema queries of SqlServerObject from the schema.
        /// </summary>
        static byte[] Answer(string sql, Dictionary<string, string> parameters, bool rpc)
        {
            Result result;
            string value;
            // Statements are recognised by fragments of their text and answered from the schema
            // file, not parsed or run as SQL Server would.
            if (sql.Contains("from sysobjects where type='U'"))
            {
                result = new Result { Names = new[] { "name", "id" }, Types = new[] { 's', 'i' } };
                // Table ids are numbered from 1 in name order, not the object ids that SQL Server
                // holds.
                int id = 1;
                foreach (var table in schema.Tables.OrderBy(t => t.Name, StringComparer.OrdinalIgnoreCase))
                    result.Rows.Add(new object[] { table.Name, id++ });
            }
            else if (sql.Contains("FROM sys.syscolumns") && parameters.TryGetValue("@tablename", out value))
            {
                result = new Result { Names = new[] { "name", "type", "helps", "colstat", "pk" }, Types = new[] { 's', 's', 's', 'h', 'i' } };
                foreach (var table in FindTables(value))
                {
                    var keys = table.Indexes.Where(i => i.Primary).SelectMany(i => i.Columns).Select(ColumnName).ToList();
                    foreach (var c in table.Columns)
                        result.Rows.Add(new object[] { c.Name, c.Type, c.Description, (short)(c.Identity ? 1 : 0), keys.Contains(c.Name, StringComparer.OrdinalIgnoreCase) ? 1 : 0 });
                }
            }
            else if (sql.Contains("sys.indexes") && parameters.TryGetValue("@tablename", out value))
            {
                result = new Result { Names = new[] { "ix_name", "table_name", "columns_name", "is_primary_key" }, Types = new[] { 's', 's', 's', 'b' } };
                foreach (var table in FindTables(value))
                    foreach (var index in table.Indexes.OrderBy(i => i.Name, StringComparer.OrdinalIgnoreCase))
                        result.Rows.Add(new object[] { index.Name, table.Name, string.Join(",", index.Columns), index.Primary });
            }
            else if (sql.Contains("from syscolumns inner join systypes"))
            {
                var match = Regex.Match(sql, @"object_id\(N'((?:[^']|'')*)'\)");
                string name = match.Groups[1].Value.Replace("''", "'");
                result = new Result { Names = new[] { "name", "length", "output", "type" }, Types = new[] { 's', 'h', 'i', 's' } };
                foreach (var procedure in schema.Procedures.Where(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase)))
                    foreach (var p in procedure.Parameters.Where(p => p.Type != "sysname"))
                        result.Rows.Add(new object[] { p.Name, p.Length, p.Output ? 1 : 0, p.Type });
            }
            else if (sql.Contains("OBJECTPROPERTY(id, N'IsProcedure') = 1"))
            {
                bool byName = sql.Contains("name=@name");
                parameters.TryGetValue("@name", out value);
                result = new Result { Names = new[] { "name" }, Types = new[] { 's' } };
                foreach (var procedure in schema.Procedures.OrderBy(p => p.Name, StringComparer.OrdinalIgnoreCase))
                    if (!byName || procedure.Name.Equals(value, StringComparison.OrdinalIgnoreCase))
                        result.Rows.Add(new object[] { procedure.Name });
            }
            else
            {
                // Any other statement ends in error 8000 here, where SQL Server would execute it.
                return Error("The stand-in cannot answer: " + sql, 8000, rpc ? (byte)0xFE : (byte)0xFD);
            }
            var w = new BinaryWriter(new MemoryStream());
            w.Write(Rows(result));
            if (rpc)
            {
                w.Write(Done(0xFF, 0x0011, result.Rows.Count));
                w.Write((byte)0x79);
                w.Write(0);
                w.Write(Done(0xFE, 0, 0));
            }
            else
            {
                w.Write(Done(0xFD, 0x0010, result.Rows.Count));
            }
            return ((MemoryStream)w.BaseStream).ToArray();
        }

        static IEnumerable<Table> FindTables(string name)
        {
            return schema.Tables.Where(t => t.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        static string ColumnName(string indexColumn)
        {
            return indexColumn.EndsWith(" DESC") ? indexColumn.Substring(0, indexColumn.Length - 5) : indexColumn;
        }

        /// <summary>
        /// COLMETADATA and ROW tokens of a result.
        /// </summary>
        static byte[] Rows(Result result)
        {
            var w = new BinaryWriter(new MemoryStream(), Encoding.Unicode);
            w.Write((byte)0x81);
            w.Write((ushort)result.Names.Length);
            for (int i = 0; i < result.Names.Length; i++)
            {
                w.Write(0u);
                w.Write((ushort)0x0001);
                switch (result.Types[i])
                {
                    case 's':
                        w.Write((byte)0xE7);
                        w.Write((ushort)8000);
                        w.Write(new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 });
                        break;
                    case 'h':
                        w.Write(new byte[] { 0x26, 2 });
                        break;
                    case 'i':
                        w.Write(new byte[] { 0x26, 4 });
                        break;
                    case 'b':
                        w.Write(new byte[] { 0x68, 1 });
                        break;
                }
                BVarChar(w, result.Names[i]);
            }
            foreach (var row in result.Rows)
            {
                w.Write((byte)0xD1);
                for (int i = 0; i < row.Length; i++)
                {
                    if (row[i] == null)
                    {
                        if (result.Types[i] == 's') w.Write((ushort)0xFFFF); else w.Write((byte)0);
                        continue;
                    }
                    switch (result.Types[i])
                    {
                        case 's':
                            var bytes = Encoding.Unicode.GetBytes((string)row[i]);
                            w.Write((ushort)bytes.Length);
                            w.Write(bytes);
                            break;
                        case 'h':
                            w.Write((byte)2);
                            w.Write((short)row[i]);
                            break;
                        case 'i':
                            w.Write((byte)4);
                            w.Write((int)row[i]);
                            break;
                        case 'b':
                            w.Write((byte)1);
                            w.Write((bool)row[i]);
                            break;
                    }
                }
            }
            return ((MemoryStream)w.BaseStream).ToArray();
        }

        /// <summary>
        /// An ERROR token followed by a DONE that marks the error.
        /// </summary>
        static byte[] Error(string text, int number, byte done)
        {
            var body = new BinaryWriter(new MemoryStream(), Encoding.Unicode);
            body.Write(number);
            body.Write((byte)1);
            body.Write((byte)16);
            body.Write((ushort)text.Length);
            body.Write(Encoding.Unicode.GetBytes(text));
            BVarChar(body, "stand-in");
            BVarChar(body, "");
            body.Write(1);
            var w = new BinaryWriter(new MemoryStream());
            Token(w, 0xAA, body);
            w.Write(Done(done, 0x0002, 0));
            return ((MemoryStream)w.BaseStream).ToArray();
        }
    }
}
