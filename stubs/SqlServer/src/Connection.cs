// Part of the SQL Server stand-in: one client connection speaking TDS 7.4 (PRELOGIN without
// encryption, LOGIN7, SQL batches, RPC calls, transaction manager requests, attention), printing
// each call and answering it from the data file.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServer.StandIn
{
    sealed class Connection
    {
        static long lastTransaction;

        readonly int id;
        readonly TcpClient client;
        readonly NetworkStream stream;
        readonly DataFile data;
        readonly MemoryStream output = new MemoryStream();
        readonly BinaryWriter w;
        int packetSize = 4096;
        byte packetId;
        long transaction;
        bool reset;

        internal Connection(int id, TcpClient client, DataFile data)
        {
            this.id = id;
            this.client = client;
            this.data = data;
            stream = client.GetStream();
            w = new BinaryWriter(output, Encoding.Unicode);
        }

        internal void Run()
        {
            try
            {
                for (var message = ReadMessage(out var type, out var status); message != null; message = ReadMessage(out type, out status))
                {
                    if ((status & 0x18) != 0) // RESETCONNECTION, RESETCONNECTIONSKIPTRAN: acknowledged first
                    {
                        EnvChange(18, Array.Empty<byte>(), Array.Empty<byte>());
                        reset = true;
                        transaction = (status & 0x08) != 0 ? 0 : transaction;
                    }

                    Handle(type, message);
                }
            }
            catch (Exception e)
            {
                Log(e.Message);
            }
            finally
            {
                client.Close();
                Log("closed");
            }
        }

        void Log(string line)
        {
            Console.WriteLine($"[#{id}{(reset ? " reset" : "")}] {line}");
            reset = false;
        }

        /// <summary>Reads the packets of one message, up to the one marked end of message; null when the client has closed.</summary>
        byte[] ReadMessage(out byte type, out byte status)
        {
            var message = new MemoryStream();
            var header = new byte[8];
            type = status = 0;
            for (var first = true; ; first = false)
            {
                if (!ReadExactly(header))
                {
                    return null;
                }

                if (header[0] == 0x16)
                {
                    throw new InvalidDataException("the client starts TLS (Encrypt=Strict); the stand-in speaks plain TDS only");
                }

                (type, status) = first ? (header[0], header[1]) : (type, status);
                var body = new byte[BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2)) - 8];
                if (!ReadExactly(body))
                {
                    return null;
                }

                message.Write(body);
                if ((header[1] & 0x01) != 0)
                {
                    return (header[1] & 0x02) != 0 ? ReadMessage(out type, out status) : message.ToArray(); // 0x02: the client dropped it
                }
            }
        }

        bool ReadExactly(byte[] buffer)
        {
            for (var read = 0; read < buffer.Length;)
            {
                var n = stream.Read(buffer, read, buffer.Length - read);
                if (n == 0)
                {
                    return false;
                }

                read += n;
            }

            return true;
        }

        void Handle(byte type, byte[] message)
        {
            var r = new TdsReader(message);
            try
            {
                switch (type)
                {
                    case 0x12: PreLogin(r); break;
                    case 0x10: Login(r); break;
                    case 0x01: Batch(r); break;
                    case 0x03: Rpc(r); break;
                    case 0x0E: TransactionManager(r); break;
                    case 0x06: Log("attention"); Done(0xFD, 0x0020, 0); break;
                    default: throw new NotSupportedException($"message type 0x{type:X2} is not answered by the stand-in");
                }
            }
            catch (Exception e)
            {
                Log("error: " + e.Message);
                output.SetLength(0);
                Error(e.Message);
                Done(0xFD, 0x0002, 0);
            }

            Send();
        }

        void PreLogin(TdsReader r)
        {
            byte encryption = 0;
            for (var option = r.U8(); option != 0xFF; option = r.U8())
            {
                var at = BinaryPrimitives.ReadUInt16BigEndian(r.Bytes(2));
                r.Bytes(2);
                if (option == 0x01)
                {
                    var keep = r.Pos;
                    r.Pos = at;
                    encryption = r.U8();
                    r.Pos = keep;
                }
            }

            Log(encryption is 0x01 or 0x03 ? "prelogin: the client requires encryption, which the stand-in lacks (use Encrypt=False)" : "prelogin");
            // VERSION 16.0.2000, ENCRYPTION = ENCRYPT_NOT_SUP, INSTOPT, THREADID, MARS off.
            var options = new (byte Token, byte[] Value)[] { (0, new byte[] { 16, 0, 0x07, 0xD0, 0, 0 }), (1, new byte[] { 2 }), (2, new byte[] { 0 }), (3, Array.Empty<byte>()), (4, new byte[] { 0 }) };
            var offset = options.Length * 5 + 1;
            foreach (var (token, value) in options)
            {
                w.Write(token);
                w.Write(BinaryPrimitives.ReverseEndianness((ushort)offset));
                w.Write(BinaryPrimitives.ReverseEndianness((ushort)value.Length));
                offset += value.Length;
            }

            w.Write((byte)0xFF);
            foreach (var (_, value) in options)
            {
                w.Write(value);
            }
        }

        void Login(TdsReader r)
        {
            string Field(int at)
            {
                r.Pos = at;
                var (offset, length) = (r.U16(), r.U16());
                r.Pos = offset;
                return r.Chars(length);
            }

            // Only the packet size, user, database and application fields are read. The password
            // is never looked at and the database name is not checked, so every login succeeds,
            // whereas SQL Server rejects bad credentials or an unknown database with an error.
            r.Pos = 8;
            var requested = r.I32();
            var database = Field(68);
            database = database.Length > 0 ? database : "master";
            Log($"login: user {Field(40)}, database {database}, application {Field(48)}, packet size {requested}");

            EnvChange(1, Varchar(database), Varchar("master"));
            EnvChange(7, new byte[] { 5 }.Concat(TdsValues.Collation).ToArray(), new byte[] { 0 });
            var loginAck = new MemoryStream();
            var ack = new BinaryWriter(loginAck, Encoding.Unicode);
            ack.Write(new byte[] { 1, 0x74, 0x00, 0x00, 0x04 }); // SQL_TSQL, TDS 7.4
            ack.Write(Varchar("Microsoft SQL Server"));
            ack.Write(new byte[] { 16, 0, 0x07, 0xD0 });
            w.Write((byte)0xAD);
            w.Write((ushort)loginAck.Length);
            w.Write(loginAck.ToArray());
            var size = Math.Clamp(requested == 0 ? 4096 : requested, 512, 32767);
            EnvChange(4, Varchar(size.ToString()), Varchar("4096"));
            Done(0xFD, 0, 0);
            Send();
            packetSize = size;
        }

        void Batch(TdsReader r)
        {
            r.SkipAllHeaders();
            var text = r.Rest();
            // The batch text is never parsed or run. The reply is whatever the data file holds for
            // it, so statements with side effects change nothing, unlike on SQL Server.
            var sets = data.Answer(null, text, new List<Param>());
            Log($"batch: {Compact(text)}{Summary(sets)}");
            ResultSets(sets, 0xFD);
            Done(0xFD, 0, 0);
        }

        void Rpc(TdsReader r)
        {
            r.SkipAllHeaders();
            while (r.More)
            {
                var nameLength = r.U16();
                var procId = nameLength == 0xFFFF ? r.U16() : -1;
                var name = procId == 10 ? "sp_executesql" : procId >= 0 ? $"sp #{procId}" : r.Chars(nameLength);
                r.U16(); // option flags
                var parameters = new List<Param>();
                while (r.More && r.Peek is not (0xFF or 0x80))
                {
                    parameters.Add(TdsValues.ReadParam(r));
                }

                var executeSql = name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) || name.EndsWith(".sp_executesql", StringComparison.OrdinalIgnoreCase);
                var text = executeSql ? parameters.FirstOrDefault()?.Value as string ?? "" : null;
                var named = parameters.Where(p => p.Name.Length > 0).ToList();
                var sets = data.Answer(executeSql ? null : name, text, named);
                Log($"{(executeSql ? "sp_executesql: " + Compact(text) : name)}{string.Concat(named.Select(p => $" {p.Name}={TdsValues.Display(p.Value)}"))}{Summary(sets)}");

                ResultSets(sets, 0xFF);
                w.Write((byte)0x79); // RETURNSTATUS 0
                w.Write(0);
                for (var i = 0; i < parameters.Count; i++)
                {
                    if (parameters[i].Output) // RETURNVALUE: the value as sent
                    {
                        w.Write((byte)0xAC);
                        w.Write((ushort)i);
                        w.Write(Varchar(parameters[i].Name));
                        w.Write((byte)0x01);
                        w.Write(0);
                        w.Write((ushort)0);
                        w.Write(parameters[i].Raw);
                    }
                }

                var more = r.More && r.U8() is 0xFF or 0x80;
                Done(0xFE, (ushort)(more ? 0x0001 : 0), 0);
            }
        }

        void TransactionManager(TdsReader r)
        {
            r.SkipAllHeaders();
            var request = r.U16();
            switch (request)
            {
                case 5: // TM_BEGIN_XACT
                    r.U8();
                    Begin(r.BVarChar());
                    break;
                case 7: case 8: // TM_COMMIT_XACT, TM_ROLLBACK_XACT
                    var name = r.BVarChar();
                    var beginAgain = r.More && (r.U8() & 0x01) != 0;
                    Log($"{(request == 7 ? "commit" : "rollback")} transaction {transaction} {name}".TrimEnd());
                    EnvChange((byte)(request == 7 ? 9 : 10), Array.Empty<byte>(), BitConverter.GetBytes(transaction));
                    transaction = 0;
                    if (beginAgain)
                    {
                        r.U8();
                        Begin(r.BVarChar());
                    }

                    break;
                default: // TM_GET_DTC_ADDRESS, TM_PROPAGATE_XACT, TM_PROMOTE_XACT, TM_SAVE_XACT
                    // Savepoints and distributed transactions therefore end in the error reply
                    // that Handle builds, where SQL Server would carry them out.
                    throw new NotSupportedException($"transaction manager request {request} is refused by the stand-in");
            }

            Done(0xFD, 0, 0);
        }

        void Begin(string name)
        {
            transaction = Interlocked.Increment(ref lastTransaction);
            Log($"begin transaction {transaction} {name}".TrimEnd());
            EnvChange(8, BitConverter.GetBytes(transaction), Array.Empty<byte>());
        }

        /// <summary>Each result set: COLMETADATA, its rows, DONE or DONEINPROC with MORE and COUNT.</summary>
        void ResultSets(List<ResultSet> sets, byte doneToken)
        {
            foreach (var set in sets ?? new List<ResultSet>())
            {
                w.Write((byte)0x81);
                w.Write((ushort)set.Columns.Count);
                foreach (var (name, type) in set.Columns)
                {
                    w.Write(0);
                    w.Write((ushort)0x0001); // nullable
                    TdsValues.WriteType(w, type);
                    w.Write(Varchar(name));
                }

                foreach (var row in set.Rows)
                {
                    w.Write((byte)0xD1);
                    for (var i = 0; i < row.Length; i++)
                    {
                        TdsValues.WriteValue(w, set.Columns[i].Type, row[i], packetSize - 8);
                    }
                }

                Done(doneToken, 0x0011, set.Rows.Count);
            }
        }

        void EnvChange(byte type, byte[] newValue, byte[] oldValue)
        {
            var lengthPrefixed = type is 8 or 9 or 10 or 18;
            w.Write((byte)0xE3);
            w.Write((ushort)(1 + newValue.Length + oldValue.Length + (lengthPrefixed ? 2 : 0)));
            w.Write(type);
            if (lengthPrefixed)
            {
                w.Write((byte)newValue.Length);
            }

            w.Write(newValue);
            if (lengthPrefixed)
            {
                w.Write((byte)oldValue.Length);
            }

            w.Write(oldValue);
        }

        void Done(byte token, ushort status, long count)
        {
            w.Write(token);
            w.Write(status);
            w.Write((ushort)0);
            w.Write(count);
        }

        void Error(string message)
        {
            var body = new MemoryStream();
            var b = new BinaryWriter(body, Encoding.Unicode);
            // Every failure is reported as error 50000, state 1, severity 16, whatever its cause,
            // where SQL Server sends a number and severity specific to the error.
            b.Write(50000);
            b.Write((byte)1);
            b.Write((byte)16);
            b.Write((ushort)message.Length);
            b.Write(Encoding.Unicode.GetBytes(message));
            b.Write(Varchar("SqlServer.StandIn"));
            b.Write((byte)0);
            b.Write(1);
            w.Write((byte)0xAA);
            w.Write((ushort)body.Length);
            w.Write(body.ToArray());
        }

        static byte[] Varchar(string text) => new[] { (byte)text.Length }.Concat(Encoding.Unicode.GetBytes(text)).ToArray();

        static string Compact(string text)
        {
            var compact = string.Join(" ", text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
            return compact.Length > 1000 ? compact.Substring(0, 1000) + "…" : compact;
        }

        static string Summary(List<ResultSet> sets) =>
            sets == null ? "  -> no entry" : "  -> " + string.Join(", ", sets.Select(s => $"{s.Rows.Count} row{(s.Rows.Count == 1 ? "" : "s")}"));

        /// <summary>Sends what was written as a tabular result, in packets of the agreed size.</summary>
        void Send()
        {
            var bytes = output.ToArray();
            output.SetLength(0);
            for (var at = 0; at < bytes.Length; at += packetSize - 8)
            {
                var length = Math.Min(packetSize - 8, bytes.Length - at);
                var packet = new byte[length + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(at + length == bytes.Length ? 0x01 : 0x00);
                BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(2), (ushort)packet.Length);
                BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(4), (ushort)(50 + id));
                packet[6] = ++packetId;
                Array.Copy(bytes, at, packet, 8, length);
                stream.Write(packet);
            }
        }
    }
}
