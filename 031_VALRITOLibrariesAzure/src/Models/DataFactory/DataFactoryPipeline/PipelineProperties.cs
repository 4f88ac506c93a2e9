/*
 * Maps a pipeline's properties: annotations and activities as untyped arrays, concurrency,
 * description, folder, named parameters and variables, policy and run dimensions.
 */
using System.Collections.Generic;
using VALRITO.Libraries.Azure.Models.DataFactory.DataFactoryPipeline.PropertiesClasses;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.DataFactory.DataFactoryPipeline;

public class PipelineProperties
{
    [JsonProperty("annotations")]
    public object[] Annotations { get; set; }

    [JsonProperty("activities")]
    public object[] Activities { get; set; }

    /// <summary>
    /// This is a non-nullable int, so an absent concurrency key reads as 0.
    /// </summary>
    [JsonProperty("concurrency")]
    public int Concurrency { get; set; }

    [JsonProperty("description")]
    public string Description { get; set; }

    [JsonProperty("folder")]
    public Folder Folder { get; set; }

    /// <summary>
    /// Keyed by parameter name; each entry gives a type string and a default value left untyped.
    /// </summary>
    [JsonProperty("parameters")]
    public Dictionary<string, ParameterSpecification> Parameters { get; set; }

    [JsonProperty("policy")]
    public PipelinePolicy Policy { get; set; }

    [JsonProperty("runDimensions")]
    public object RunDimensions { get; set; }

    [JsonProperty("variables")]
    public Dictionary<string, VariableSpecification> Variables { get; set; }

    [JsonProperty("type")]
    public string Type { get; set; }
}
