/*
 * Three string properties named array, bool and string; ParameterType derives from this class and
 * adds four more.
 */
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.DataFactory.DataFactoryPipeline.PropertiesClasses;

public class VariableType
{
    [JsonProperty("array")]
    public string Array { get; set; }

    [JsonProperty("bool")]
    public string Bool { get; set; }

    [JsonProperty("string")]
    public string String { get; set; }
}
