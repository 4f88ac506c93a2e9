/*
 * Adds float, int, object and secureString string properties to the array, bool and string
 * properties of VariableType.
 */
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.DataFactory.DataFactoryPipeline.PropertiesClasses;

public class ParameterType : VariableType
{
    [JsonProperty("float")]
    public string Float { get; set; }

    [JsonProperty("int")]
    public string Int { get; set; }

    [JsonProperty("object")]
    public string Object { get; set; }

    [JsonProperty("secureString")]
    public string SecureString { get; set; }
}
