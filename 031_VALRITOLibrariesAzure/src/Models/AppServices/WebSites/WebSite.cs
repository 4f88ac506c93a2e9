/*
 * Web site resource model; the subscription and the resource group are cut out of the inherited Id
 * path.
 */
using VALRITO.Libraries.Azure.Models.Base;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.AppServices.WebSites;

public class WebSite : AzureResource
{
    [JsonProperty("properties")]
    public WebSiteProperties Properties { get; set; }

    public string ResourceGroupName => string.IsNullOrWhiteSpace(Id) || !Id.Contains("/") ? null : Id.Split('/')[4];

    /// <summary>
    /// Unlike ResourceGroupName, this returns Id as it is, rather than null, when Id is blank or
    /// contains no slash.
    /// </summary>
    public string SubscriptionId => string.IsNullOrWhiteSpace(Id) || !Id.Contains("/") ? Id : Id.Split('/')[2];
}
