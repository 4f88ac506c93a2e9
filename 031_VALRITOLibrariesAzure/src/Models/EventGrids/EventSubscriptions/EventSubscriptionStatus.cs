/*
 * Holds only the provisioning state string reported for an Event Grid subscription, read from the
 * provisioningState JSON key.
 */
namespace VALRITO.Libraries.Azure.Models.EventGrids.EventSubscriptions
{
    using Newtonsoft.Json;

    public class EventSubscriptionStatus
    {
        [JsonProperty(PropertyName = "provisioningState")]
        public string ProvisioningState { get; set; }
    }
}
