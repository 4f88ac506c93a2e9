/*
 * Wraps an Event Hub resource and derives the namespace name from its resource id.
 */
namespace VALRITO.Libraries.Azure.Models.EventHubs
{
    using Base;
    using Newtonsoft.Json;

    public class EventHub : AzureResource
    {
        [JsonProperty(PropertyName = "properties")]
        public EventHubProperties Properties { get; set; }

        public string NamespaceName
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(Id) && Id.Contains("/"))
                    return Id.Split('/')[8];

                return Name;
            }
        }
    }
}
