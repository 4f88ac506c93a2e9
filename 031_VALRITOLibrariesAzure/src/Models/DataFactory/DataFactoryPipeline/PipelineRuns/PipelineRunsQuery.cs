/*
 * Request body for querying pipeline runs: an update time window given as two strings, a list of
 * filters and a list of sort keys.
 */
using System.Collections.Generic;
using VALRITO.Libraries.Azure.Models.DataFactory.DataFactoryPipeline.PipelineRuns.Filters;
using VALRITO.Libraries.Azure.Models.DataFactory.DataFactoryPipeline.PipelineRuns.OrderBy;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.DataFactory.DataFactoryPipeline.PipelineRuns;

public class PipelineRunsQuery
{
    [JsonProperty("lastUpdatedAfter")]
    public string LastUpdatedAfter { get; set; }

    [JsonProperty("lastUpdatedBefore")]
    public string LastUpdatedBefore { get; set; }

    [JsonProperty("filters")]
    public List<RunQueryFilter> Filters { get; set; }

    /// <summary>
    /// RunQueryOrderBy entries carry no JsonProperty attributes, so their keys are written as Order
    /// and OrderBy unless serializer settings rename them.
    /// </summary>
    [JsonProperty("orderBy")]
    public List<RunQueryOrderBy> OrderBy { get; set; }
}
