/*
 * Maps one pipeline run from a runs response: its id, the pipeline name, run parameters, what
 * invoked it, timing, status and annotations. Parameters and RunDimension each model a single key,
 * so under default Newtonsoft.Json settings any other keys in those JSON objects are dropped.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.DataFactory.DataFactoryPipeline.PipelineRuns;

public class Parameters
{
    [JsonProperty("OutputBlobNameList")]
    public string OutputBlobNameList { get; set; }
}

public class InvokedBy
{
    [JsonProperty("id")]
    public string Id { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; }
}

public class RunDimension
{
    [JsonProperty("JobId")]
    public string JobId { get; set; }
}

public class PipelineRun
{
    [JsonProperty("runId")]
    public string RunId { get; set; }

    [JsonProperty("pipelineName")]
    public string PipelineName { get; set; }

    [JsonProperty("parameters")]
    public Parameters Parameters { get; set; }

    [JsonProperty("invokedBy")]
    public InvokedBy InvokedBy { get; set; }

    [JsonProperty("runStart")]
    public DateTime RunStart { get; set; }

    /// <summary>
    /// This is nullable, like DurationInMs, so a run with no end keeps null here rather than
    /// DateTime.MinValue.
    /// </summary>
    [JsonProperty("runEnd")]
    public DateTime? RunEnd { get; set; }

    [JsonProperty("durationInMs")]
    public int? DurationInMs { get; set; }

    [JsonProperty("status")]
    public string Status { get; set; }

    [JsonProperty("message")]
    public string Message { get; set; }

    [JsonProperty("lastUpdated")]
    public DateTime LastUpdated { get; set; }

    [JsonProperty("annotations")]
    public List<object> Annotations { get; set; }

    [JsonProperty("runDimension")]
    public RunDimension RunDimension { get; set; }
}
