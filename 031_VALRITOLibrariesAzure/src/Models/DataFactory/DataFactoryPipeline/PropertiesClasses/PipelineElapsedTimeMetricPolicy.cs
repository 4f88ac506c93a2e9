/*
 * Holds the elapsed time metric duration, kept untyped as object.
 */
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.DataFactory.DataFactoryPipeline.PropertiesClasses;

public class PipelineElapsedTimeMetricPolicy
{
    [JsonProperty("duration")]
    public object Duration { get; set; }
}
