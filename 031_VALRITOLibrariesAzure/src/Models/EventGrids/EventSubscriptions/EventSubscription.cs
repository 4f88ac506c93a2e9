/*
 * Wraps an Event Grid subscription resource and derives its resource group name from the resource
 * id path.
 */
namespace VALRITO.Libraries.Azure.Models.EventGrids.EventSubscriptions
{
    using Base;
    using Newtonsoft.Json;

    public class EventSubscription : AzureResourceReference
    {
        [JsonProperty(PropertyName = "properties")]
        public EventSubscriptionProperties Properties { get; set; }

        public string ResourceGroupName
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(Id) && Id.Contains("/"))
                    return Id.Split('/')[4];

                return null;
            }
        }
    }
}
