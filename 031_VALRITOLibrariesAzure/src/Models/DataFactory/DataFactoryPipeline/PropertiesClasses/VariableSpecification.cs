/*
 * One pipeline variable: a type string and an untyped default value, shaped like
 * ParameterSpecification.
 */
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.DataFactory.DataFactoryPipeline.PropertiesClasses;

public class VariableSpecification
{
    [JsonProperty("defaultValue")]
    public object DefaultValue { get; set; }

    [JsonProperty("type")]
    public string Type { get; set; }
}
