// A stand-in for SQL Server (the config, log and BizTalk tracking databases), for running the
// back end's programs where no SQL Server can be had. A small TDS 7.4 server on 127.0.0.1 (plain
// sockets, no TLS, no MARS): it accepts any SQL login, prints every call it gets and answers each
// call from a JSON data file, read anew whenever the file changes. It is no database: SQL text is
// not run and writes change nothing.
//
// Start: dotnet run --project stubs/SqlServer/SqlServer.StandIn.csproj -- --port 1433 --DataFile stubs/SqlServer/data.json
// Both are optional: port 1433, data.json beside the app (the project's data.json, copied on build).
//
// Data file: a JSON object; each key is a stored procedure's name or a fragment of SQL text, and
// its value the list of result sets the call gets, each with its columns (name: SQL type) and rows:
//   { "cnfg_SystemParameters_SelectByKey": [
//       { "columns": { "SystemParameterId": "int", "Key": "nvarchar", "Value": "nvarchar" },
//         "rows": [ [1, "CleanUpTimerInterval", "60000"] ] } ] }
// - A stored procedure call takes the entry named as the procedure (case-insensitive; brackets and
//   schema ignored: [dbo].[X] is X). sp_executesql and SQL batches take the first entry, in file
//   order, whose key their SQL text contains (case-insensitive). A call with no entry gets no result set.
// - Column types: int, bigint, smallint, tinyint, bit, float, real, decimal(p,s) (default (18,2)),
//   nvarchar (sent as nvarchar(max)), uniqueidentifier, datetime, datetime2, datetimeoffset, date,
//   time, varbinary (sent as varbinary(max)). Values: JSON numbers, strings (dates and times as ISO
//   strings, guids as strings, varbinary as base64), booleans, null.
// - A row is returned only if, for each parameter of the call whose name (without @, case-insensitive)
//   is a column's name, the column holds the parameter's value, compared as text, case-insensitive
//   (bits as 1/0, dates as yyyy-MM-ddTHH:mm:ss plus a fraction only when not zero, decimals with the
//   parameter's scale). A null parameter and a table-valued parameter match every row.
// - Each result set is sent with its column metadata, also when no row is left.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading;

namespace SqlServer.StandIn
{
    static class Program
    {
        static void Main(string[] args)
        {
            var port = 1433;
            var dataFile = Path.Combine(AppContext.BaseDirectory, "data.json");
            for (var i = 0; i < args.Length; i += 2)
            {
                var value = i + 1 < args.Length ? args[i + 1] : throw new ArgumentException($"{args[i]} needs a value");
                switch (args[i].TrimStart('-').ToLowerInvariant())
                {
                    case "port": port = int.Parse(value); break;
                    case "datafile": dataFile = Path.GetFullPath(value); break;
                    default: throw new ArgumentException($"unknown argument {args[i]} (known: --port, --DataFile)");
                }
            }

            var data = new DataFile(dataFile);
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine($"SQL Server stand-in on 127.0.0.1:{port}, data file {dataFile}");
            for (var id = 1; ; id++)
            {
                var connection = new Connection(id, listener.AcceptTcpClient(), data);
                new Thread(connection.Run) { IsBackground = true }.Start();
            }
        }
    }

    /// <summary>A result set to send: its columns (name, SQL type) and the rows left after filtering.</summary>
    sealed record ResultSet(List<(string Name, string Type)> Columns, List<JsonElement[]> Rows);

    /// <summary>The data file, parsed again whenever its time of last write changes.</summary>
    sealed class DataFile
    {
        readonly string path;
        DateTime readTime;
        JsonElement root;

        internal DataFile(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// The result sets for a stored procedure (by name) or for SQL text (procedure null), filtered
        /// by the parameters; null when the file has no entry for the call.
        /// </summary>
        internal List<ResultSet> Answer(string procedure, string sqlText, List<Param> parameters)
        {
            JsonProperty? entry;
            lock (this)
            {
                var time = File.GetLastWriteTimeUtc(path);
                if (time != readTime)
                {
                    root = JsonDocument.Parse(File.ReadAllText(path)).RootElement;
                    readTime = time;
                    Console.WriteLine($"(data file read: {root.EnumerateObject().Count()} entries)");
                }

                var name = procedure?.Replace("[", "").Replace("]", "");
                entry = root.EnumerateObject().Cast<JsonProperty?>().FirstOrDefault(p => name != null
                    ? name.Equals(p.Value.Name, StringComparison.OrdinalIgnoreCase) || name.EndsWith("." + p.Value.Name, StringComparison.OrdinalIgnoreCase)
                    : sqlText.Contains(p.Value.Name, StringComparison.OrdinalIgnoreCase));
            }

            if (entry == null)
            {
                return null;
            }

            var sets = new List<ResultSet>();
            foreach (var set in entry.Value.Value.EnumerateArray())
            {
                var columns = set.GetProperty("columns").EnumerateObject().Select(c => (c.Name, c.Value.GetString())).ToList();
                var rows = new List<JsonElement[]>();
                foreach (var row in set.GetProperty("rows").EnumerateArray())
                {
                    var cells = row.EnumerateArray().ToArray();
                    if (cells.Length != columns.Count)
                    {
                        throw new InvalidDataException($"data file: a row of {entry.Value.Name} has {cells.Length} values for {columns.Count} columns");
                    }

                    if (parameters.All(p => Matches(p, columns, cells)))
                    {
                        rows.Add(cells);
                    }
                }

                sets.Add(new ResultSet(columns, rows));
            }

            return sets;
        }

        static bool Matches(Param parameter, List<(string Name, string Type)> columns, JsonElement[] cells)
        {
            var i = columns.FindIndex(c => c.Name.Equals(parameter.Name.TrimStart('@'), StringComparison.OrdinalIgnoreCase));
            return i < 0 || parameter.Value == null || parameter.Value is Tvp
                || string.Equals(TdsValues.Text(cells[i]), TdsValues.Text(parameter.Value), StringComparison.OrdinalIgnoreCase);
        }
    }
}
