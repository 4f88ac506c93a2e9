/*
 * Adds a topic's properties JSON object, typed as TopicProperties, to what AzureResource carries.
 */
using VALRITO.Libraries.Azure.Models.Base;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.ServiceBus.Topics
{
    public class Topic : AzureResource
    {
        [JsonProperty("properties")]
        public TopicProperties Properties { get; set; }
    }
}
