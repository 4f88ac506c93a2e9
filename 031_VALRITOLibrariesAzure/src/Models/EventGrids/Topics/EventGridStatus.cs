/*
 * Base type carrying the provisioningState string, shared by the topic and subscription property
 * blocks.
 */
namespace VALRITO.Libraries.Azure.Models.EventGrids.Topics
{
    using Newtonsoft.Json;

    public class EventGridStatus
    {
        [JsonProperty(PropertyName = "provisioningState")]
        public string ProvisioningState { get; set; }
    }
}
