/*
 * One pipeline parameter: a type string and a default value left untyped as object.
 */
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.DataFactory.DataFactoryPipeline.PropertiesClasses;

public class ParameterSpecification
{
    [JsonProperty("defaultValue")]
    public object DefaultValue { get; set; }

    [JsonProperty("type")]
    public string Type { get; set; }
}
