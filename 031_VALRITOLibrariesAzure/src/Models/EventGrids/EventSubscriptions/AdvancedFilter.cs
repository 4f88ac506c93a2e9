/*
 * Holds one advanced filter rule of an Event Grid subscription as JSON. The rule has a key, an
 * operator type string and the list of values it compares against.
 */
namespace VALRITO.Libraries.Azure.Models.EventGrids.EventSubscriptions
{
    using Newtonsoft.Json;
    using System.Collections.Generic;

    public class AdvancedFilter
    {
        [JsonProperty(PropertyName = "values")]
        public List<string> Values { get; set; }

        [JsonProperty(PropertyName = "operatorType")]
        public string OperatorType { get; set; }

        [JsonProperty(PropertyName = "key")]
        public string Key { get; set; }
    }
}
