/*
 * The folder a pipeline sits in, given by name only.
 */
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.DataFactory.DataFactoryPipeline.PropertiesClasses;

public class Folder
{
    [JsonProperty("name")]
    public string Name { get; set; }
}
