/*
 * Data factory pipeline resource; ResourceGroupName and SubscriptionId split Id the same way
 * WebSite does, and SubscriptionId returns Id as it is when Id has no slash.
 */
using VALRITO.Libraries.Azure.Models.Base;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.DataFactory.DataFactoryPipeline;

public class Pipeline : AzureResource
{
    [JsonProperty("properties")]
    public PipelineProperties Properties { get; set; }

    public string ResourceGroupName => string.IsNullOrWhiteSpace(Id) || !Id.Contains("/") ? null : Id.Split('/')[4];

    public string SubscriptionId => string.IsNullOrWhiteSpace(Id) || !Id.Contains("/") ? Id : Id.Split('/')[2];
}
