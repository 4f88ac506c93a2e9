// Part of the SQL Server stand-in: reads the TYPE_INFO and values of the parameters SqlClient sends
// (TDS 7.4, including table-valued parameters) and writes the column metadata and row values of the
// data file's result sets.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Text;
using System.Text.Json;

namespace SqlServer.StandIn
{
    /// <summary>An RPC parameter: name (with @, empty for sp_executesql's own), value, and its raw TYPE_INFO and value for an output echo.</summary>
    sealed record Param(string Name, object Value, bool Output, byte[] Raw);

    /// <summary>A table-valued parameter, kept as its type name and row count.</summary>
    sealed record Tvp(string TypeName, int Rows);

    /// <summary>A TYPE_INFO as far as reading a value needs it.</summary>
    sealed record TypeInfo(byte Type, int Length, byte Scale, bool Plp, string TvpName = null);

    /// <summary>Reads a TDS message: little-endian numbers, UCS-2 strings.</summary>
    sealed class TdsReader
    {
        readonly byte[] data;
        internal int Pos;

        internal TdsReader(byte[] data)
        {
            this.data = data;
        }

        internal bool More => Pos < data.Length;
        internal byte Peek => data[Pos];
        internal byte U8() => data[Pos++];
        internal ushort U16() { Pos += 2; return BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(Pos - 2)); }
        internal int I32() { Pos += 4; return BinaryPrimitives.ReadInt32LittleEndian(data.AsSpan(Pos - 4)); }
        internal long I64() { Pos += 8; return BinaryPrimitives.ReadInt64LittleEndian(data.AsSpan(Pos - 8)); }
        internal byte[] Bytes(int count) { Pos += count; return data.AsSpan(Pos - count, count).ToArray(); }
        internal byte[] Slice(int from) => data.AsSpan(from, Pos - from).ToArray();
        internal string Chars(int count) => Encoding.Unicode.GetString(Bytes(count * 2));
        internal string BVarChar() => Chars(U8());
        internal string UsVarChar() => Chars(U16());
        internal string Rest() => Chars((data.Length - Pos) / 2);

        /// <summary>ALL_HEADERS (transaction descriptor, outstanding requests, trace activity): skipped.</summary>
        internal void SkipAllHeaders() { var start = Pos; Pos = start + I32(); }
    }

    static class TdsValues
    {
        /// <summary>SQL_Latin1_General_CP1_CI_AS.</summary>
        internal static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        internal static Param ReadParam(TdsReader r)
        {
            var name = r.BVarChar();
            var output = (r.U8() & 0x01) != 0;
            var start = r.Pos;
            var type = ReadTypeInfo(r);
            var value = type.Type == 0xF3 ? ReadTvp(r, type.TvpName) : ReadValue(r, type);
            return new Param(name, value, output, r.Slice(start));
        }

        internal static TypeInfo ReadTypeInfo(TdsReader r)
        {
            var type = r.U8();
            switch (type)
            {
                case 0x1F: case 0x30: case 0x32: case 0x34: case 0x38: case 0x3A: case 0x3B: case 0x3D: case 0x3E: case 0x7F:
                    return new TypeInfo(type, FixedLength(type), 0, false);
                case 0x24: case 0x26: case 0x68: case 0x6D: case 0x6F: // guid, intn, bitn, fltn, datetimen
                    return new TypeInfo(type, r.U8(), 0, false);
                case 0x37: case 0x3F: case 0x6A: case 0x6C: // decimal, numeric
                    var length = r.U8();
                    r.U8();
                    return new TypeInfo(type, length, r.U8(), false);
                case 0x28: // date
                    return new TypeInfo(type, 3, 0, false);
                case 0x29: case 0x2A: case 0x2B: // time, datetime2, datetimeoffset
                    return new TypeInfo(type, 0, r.U8(), false);
                case 0xA5: case 0xAD: // varbinary, binary
                    var binaryLength = r.U16();
                    return new TypeInfo(type, binaryLength, 0, binaryLength == 0xFFFF);
                case 0xA7: case 0xAF: case 0xE7: case 0xEF: // varchar, char, nvarchar, nchar
                    var charLength = r.U16();
                    // The five collation bytes are skipped, so Decode always reads a char or
                    // varchar value as Latin-1, while SQL Server uses the code page of the
                    // collation that was sent.
                    r.Bytes(5);
                    return new TypeInfo(type, charLength, 0, charLength == 0xFFFF);
                case 0xF3: // table-valued parameter: database, schema and type name
                    var parts = new[] { r.BVarChar(), r.BVarChar(), r.BVarChar() };
                    return new TypeInfo(type, 0, 0, false, string.Join(".", parts.Where(p => p.Length > 0)));
                // Other types, including money, smallmoney, xml, text, ntext, image and
                // sql_variant, are refused with NotSupportedException, whereas SQL Server accepts
                // them as parameters.
                default:
                    throw new NotSupportedException($"parameter type 0x{type:X2} is not read by the stand-in");
            }
        }

        static int FixedLength(byte type) => type switch
        {
            0x1F => 0,
            0x30 or 0x32 => 1,
            0x34 => 2,
            0x38 or 0x3A or 0x3B => 4,
            _ => 8,
        };

        /// <summary>Reads TVP_COLMETADATA, the optional ordering tokens, and the rows, which are counted.</summary>
        static Tvp ReadTvp(TdsReader r, string typeName)
        {
            var columns = new List<TypeInfo>();
            var count = r.U16();
            for (var i = 0; count != 0xFFFF && i < count; i++)
            {
                r.I32();
                var isDefault = (r.U16() & 0x0200) != 0;
                var column = ReadTypeInfo(r);
                r.BVarChar();
                columns.Add(isDefault ? null : column);
            }

            for (var token = r.U8(); token != 0; token = r.U8())
            {
                r.Bytes(r.U16() * (token == 0x10 ? 3 : 2)); // TVP_ORDER_UNIQUE, TVP_COLUMN_ORDERING
            }

            // Row values are read only to move past them and are then dropped. A TVP reaches the
            // data file as its type name and row count alone, not as the table contents that SQL
            // Server would receive.
            var rows = 0;
            for (var token = r.U8(); token == 0x01; token = r.U8(), rows++)
            {
                foreach (var column in columns.Where(c => c != null))
                {
                    ReadValue(r, column);
                }
            }

            return new Tvp(typeName, rows);
        }

        internal static object ReadValue(TdsReader r, TypeInfo t)
        {
            byte[] bytes;
            if (t.Plp)
            {
                if (r.I64() == -1)
                {
                    return null;
                }

                var all = new MemoryStream();
                for (var chunk = r.I32(); chunk != 0; chunk = r.I32())
                {
                    all.Write(r.Bytes(chunk));
                }

                bytes = all.ToArray();
            }
            else if (t.Type is 0xA5 or 0xAD or 0xA7 or 0xAF or 0xE7 or 0xEF)
            {
                var length = r.U16();
                if (length == 0xFFFF)
                {
                    return null;
                }

                bytes = r.Bytes(length);
            }
            else
            {
                var length = IsFixed(t.Type) ? t.Length : r.U8();
                if (length == 0)
                {
                    return null;
                }

                bytes = r.Bytes(length);
            }

            return Decode(t, bytes);
        }

        static bool IsFixed(byte type) => type is 0x1F or 0x30 or 0x32 or 0x34 or 0x38 or 0x3A or 0x3B or 0x3D or 0x3E or 0x7F;

        static object Decode(TypeInfo t, byte[] b)
        {
            switch (t.Type)
            {
                case 0x30: case 0x34: case 0x38: case 0x7F: case 0x26:
                    return b.Length switch { 1 => b[0], 2 => BitConverter.ToInt16(b), 4 => BitConverter.ToInt32(b), _ => (object)BitConverter.ToInt64(b) };
                case 0x32: case 0x68:
                    return b[0] != 0;
                case 0x3B: case 0x3E: case 0x6D:
                    return b.Length == 4 ? BitConverter.ToSingle(b) : BitConverter.ToDouble(b);
                case 0x3A: case 0x3D: case 0x6F:
                    return b.Length == 4
                        ? new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(b)).AddMinutes(BitConverter.ToUInt16(b, 2))
                        : new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(b)).AddTicks((long)Math.Round(BitConverter.ToUInt32(b, 4) * (TimeSpan.TicksPerSecond / 300.0)));
                case 0x24:
                    return new Guid(b);
                case 0x37: case 0x3F: case 0x6A: case 0x6C:
                    var digits = new BigInteger(b.AsSpan(1), isUnsigned: true).ToString().PadLeft(t.Scale + 1, '0');
                    var text = (b[0] == 0 ? "-" : "") + (t.Scale == 0 ? digits : digits.Insert(digits.Length - t.Scale, "."));
                    return decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out var number) ? number : text;
                case 0x28:
                    return Date(b, 0);
                case 0x29:
                    return Time(b, b.Length, t.Scale);
                case 0x2A:
                    return Date(b, b.Length - 3) + Time(b, b.Length - 3, t.Scale);
                case 0x2B:
                    var offset = TimeSpan.FromMinutes(BitConverter.ToInt16(b, b.Length - 2));
                    return new DateTimeOffset(Date(b, b.Length - 5) + Time(b, b.Length - 5, t.Scale) + offset, offset);
                case 0xA7: case 0xAF:
                    return Encoding.Latin1.GetString(b);
                case 0xE7: case 0xEF:
                    return Encoding.Unicode.GetString(b).TrimStart('\uFEFF');
                default:
                    return b;
            }
        }

        static DateTime Date(byte[] b, int at) => DateTime.MinValue.AddDays(b[at] | b[at + 1] << 8 | b[at + 2] << 16);

        static TimeSpan Time(byte[] b, int length, int scale)
        {
            long units = 0;
            for (var i = length - 1; i >= 0; i--)
            {
                units = units << 8 | b[i];
            }

            return TimeSpan.FromTicks(units * (long)Math.Pow(10, 7 - scale));
        }

        /// <summary>A parameter's value or a data file's cell as text, for comparing them.</summary>
        internal static string Text(object value) => value switch
        {
            null => null,
            JsonElement { ValueKind: JsonValueKind.Null } => null,
            JsonElement { ValueKind: JsonValueKind.String } e => e.GetString(),
            JsonElement { ValueKind: JsonValueKind.True } => "1",
            JsonElement { ValueKind: JsonValueKind.False } => "0",
            JsonElement e => e.GetRawText(),
            bool b => b ? "1" : "0",
            DateTime d => d.ToString("yyyy-MM-ddTHH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture),
            DateTimeOffset d => d.ToString("yyyy-MM-ddTHH:mm:ss.FFFFFFFzzz", CultureInfo.InvariantCulture),
            byte[] b => Convert.ToBase64String(b),
            Tvp t => $"TVP {t.TypeName}({t.Rows} rows)",
            IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
            _ => value.ToString(),
        };

        /// <summary>A parameter's value as the console shows it.</summary>
        internal static string Display(object value)
        {
            var text = value is byte[] bytes ? $"0x{Convert.ToHexString(bytes.AsSpan(0, Math.Min(bytes.Length, 16)))}{(bytes.Length > 16 ? $"…({bytes.Length} bytes)" : "")}" : Text(value) ?? "null";
            text = text.Length > 1000 ? text.Substring(0, 1000) + "…" : text;
            return value is string or Guid or DateTime or DateTimeOffset or TimeSpan ? "'" + text + "'" : text;
        }

        /// <summary>Writes a result column's TYPE_INFO.</summary>
        internal static void WriteType(BinaryWriter w, string sqlType)
        {
            var (name, precision, scale) = ParseType(sqlType);
            switch (name)
            {
                case "int": w.Write(new byte[] { 0x26, 4 }); break;
                case "bigint": w.Write(new byte[] { 0x26, 8 }); break;
                case "smallint": w.Write(new byte[] { 0x26, 2 }); break;
                case "tinyint": w.Write(new byte[] { 0x26, 1 }); break;
                case "bit": w.Write(new byte[] { 0x68, 1 }); break;
                case "float": w.Write(new byte[] { 0x6D, 8 }); break;
                case "real": w.Write(new byte[] { 0x6D, 4 }); break;
                case "decimal": case "numeric": w.Write(new byte[] { 0x6A, 17, precision, scale }); break;
                case "nvarchar": w.Write(new byte[] { 0xE7, 0xFF, 0xFF }); w.Write(Collation); break;
                case "uniqueidentifier": w.Write(new byte[] { 0x24, 16 }); break;
                case "datetime": w.Write(new byte[] { 0x6F, 8 }); break;
                case "datetime2": w.Write(new byte[] { 0x2A, 7 }); break;
                case "datetimeoffset": w.Write(new byte[] { 0x2B, 7 }); break;
                case "date": w.Write((byte)0x28); break;
                case "time": w.Write(new byte[] { 0x29, 7 }); break;
                case "varbinary": w.Write(new byte[] { 0xA5, 0xFF, 0xFF }); break;
                // Result columns support only the types above, so char, varchar, money, xml and
                // the others are rejected. nvarchar and varbinary are always sent as their max,
                // PLP forms, whatever length the data file names.
                default: throw new InvalidDataException($"data file: unknown column type {sqlType}");
            }
        }

        static (string Name, byte Precision, byte Scale) ParseType(string sqlType)
        {
            var parts = sqlType.ToLowerInvariant().Split('(', ',', ')');
            var name = parts[0].Trim();
            // Without an explicit precision and scale, a decimal or numeric column is sent as (18,
            // 2). SQL Server's own default for these types is (18, 0).
            return parts.Length >= 3 && (name is "decimal" or "numeric")
                ? (name, byte.Parse(parts[1]), byte.Parse(parts[2]))
                : (name, (byte)18, (byte)2);
        }

        /// <summary>Writes a data file's cell as a value of the column's type; packetData is the room for data in a packet.</summary>
        internal static void WriteValue(BinaryWriter w, string sqlType, JsonElement cell, int packetData)
        {
            var (name, _, scale) = ParseType(sqlType);
            var text = Text(cell);
            if (text == null)
            {
                w.Write(name is "nvarchar" or "varbinary" ? new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF } : new byte[] { 0 });
                return;
            }

            var invariant = CultureInfo.InvariantCulture;
            switch (name)
            {
                case "int": w.Write((byte)4); w.Write(int.Parse(text, invariant)); break;
                case "bigint": w.Write((byte)8); w.Write(long.Parse(text, invariant)); break;
                case "smallint": w.Write((byte)2); w.Write(short.Parse(text, invariant)); break;
                case "tinyint": w.Write((byte)1); w.Write(byte.Parse(text, invariant)); break;
                case "bit": w.Write((byte)1); w.Write(text is "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase)); break;
                case "float": w.Write((byte)8); w.Write(double.Parse(text, invariant)); break;
                case "real": w.Write((byte)4); w.Write(float.Parse(text, invariant)); break;
                case "decimal": case "numeric":
                    var number = decimal.Parse(text, NumberStyles.Float, invariant);
                    var scaled = decimal.Round(Math.Abs(number) * (decimal)Math.Pow(10, scale));
                    var bits = decimal.GetBits(scaled);
                    w.Write((byte)17);
                    w.Write((byte)(number < 0 ? 0 : 1));
                    w.Write(bits[0]);
                    w.Write(bits[1]);
                    w.Write(bits[2]);
                    w.Write(0);
                    break;
                case "nvarchar": WritePlp(w, Encoding.Unicode.GetBytes(text), packetData); break;
                case "varbinary": WritePlp(w, Convert.FromBase64String(text), packetData); break;
                case "uniqueidentifier": w.Write((byte)16); w.Write(Guid.Parse(text).ToByteArray()); break;
                case "datetime":
                    var dateTime = DateTime.Parse(text, invariant, DateTimeStyles.RoundtripKind);
                    w.Write((byte)8);
                    w.Write((dateTime.Date - new DateTime(1900, 1, 1)).Days);
                    w.Write((uint)Math.Round(dateTime.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond));
                    break;
                case "datetime2":
                    w.Write((byte)8);
                    WriteDateTime(w, DateTime.Parse(text, invariant, DateTimeStyles.RoundtripKind));
                    break;
                case "datetimeoffset":
                    var dateTimeOffset = DateTimeOffset.Parse(text, invariant);
                    w.Write((byte)10);
                    WriteDateTime(w, dateTimeOffset.UtcDateTime);
                    w.Write((short)dateTimeOffset.Offset.TotalMinutes);
                    break;
                case "date":
                    w.Write((byte)3);
                    WriteDays(w, DateTime.Parse(text, invariant, DateTimeStyles.RoundtripKind));
                    break;
                case "time":
                    w.Write((byte)5);
                    w.Write(BitConverter.GetBytes(TimeSpan.Parse(text, invariant).Ticks), 0, 5);
                    break;
            }
        }

        static void WriteDateTime(BinaryWriter w, DateTime value)
        {
            w.Write(BitConverter.GetBytes(value.TimeOfDay.Ticks), 0, 5);
            WriteDays(w, value);
        }

        static void WriteDays(BinaryWriter w, DateTime value) => w.Write(BitConverter.GetBytes((value.Date - DateTime.MinValue).Days), 0, 3);

        /// <summary>
        /// A PLP value: total length, chunks, terminator. Each chunk ends where its packet ends, so that no
        /// UTF-16 character is split by a packet boundary inside a chunk (SqlClient 7 fails on that).
        /// </summary>
        static void WritePlp(BinaryWriter w, byte[] bytes, int packetData)
        {
            w.Write((long)bytes.Length);
            for (var at = 0; at < bytes.Length;)
            {
                var length = Math.Min(bytes.Length - at, packetData - (int)((w.BaseStream.Position + 4) % packetData));
                w.Write(length);
                w.Write(bytes, at, length);
                at += length;
            }

            w.Write(0);
        }
    }
}
