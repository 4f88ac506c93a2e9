/*
 * Maps a tabular query response: a result holds tables, and each table has named, typed columns
 * and rows whose cell values are kept as strings.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.ApplicationInsights.Query.Response;

public class Column
{
    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("type")]
    public string Type { get; set; }
}

public class Table
{
    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("columns")]
    public List<Column> Columns { get; set; }

    /// <summary>
    /// Each inner list is one row, with its cells in the same order as Columns.
    /// </summary>
    [JsonProperty("rows")]
    public List<List<string>> Rows { get; set; }
}

public class PrimaryResult
{
    [JsonProperty("tables")]
    public List<Table> Tables { get; set; }
}
