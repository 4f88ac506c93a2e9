/*
 * Pipeline policy that holds only the elapsed time metric setting.
 */
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.DataFactory.DataFactoryPipeline.PropertiesClasses;

public class PipelinePolicy
{
    [JsonProperty("elapsedTimeMetric")]
    public PipelineElapsedTimeMetricPolicy ElapsedTimeMetric { get; set; }
}
