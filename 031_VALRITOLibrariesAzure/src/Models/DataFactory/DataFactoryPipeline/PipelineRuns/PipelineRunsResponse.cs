/*
 * Reads the value array of a runs response into a list of PipelineRun objects.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.DataFactory.DataFactoryPipeline.PipelineRuns;

public class PipelineRunsResponse
{
    [JsonProperty("value")]
    public List<PipelineRun> PipelineRun { get; set; }
}
