/*
 * Base type carrying the status string of the Event Hub and namespace property blocks.
 */
namespace VALRITO.Libraries.Azure.Models.EventHubs
{
    using Newtonsoft.Json;

    public class EventHubStatus
    {
        [JsonProperty(PropertyName = "status")]
        public string Status { get; set; }
    }
}
