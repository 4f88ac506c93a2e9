/*
 * Wraps an Event Grid topic resource and takes its resource group name from the id path.
 */
namespace VALRITO.Libraries.Azure.Models.EventGrids.Topics
{
    using Base;
    using Newtonsoft.Json;

    public class EventGridTopic : AzureResource
    {
        [JsonProperty(PropertyName = "properties")]
        public EventGridTopicProperties Properties { get; set; }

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
