/*
 * Data factory resource with FactoryProperties; the subscription and resource group come from
 * splitting Id, and SubscriptionId returns Id as it is when Id is blank or has no slash.
 */
using VALRITO.Libraries.Azure.Models.Base;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.DataFactory;

public class Factory : AzureResource
{
    [JsonProperty("properties")]
    public FactoryProperties Properties { get; set; }

    public string ResourceGroupName => string.IsNullOrWhiteSpace(Id) || !Id.Contains("/") ? null : Id.Split('/')[4];

    public string SubscriptionId => string.IsNullOrWhiteSpace(Id) || !Id.Contains("/") ? Id : Id.Split('/')[2];
}
