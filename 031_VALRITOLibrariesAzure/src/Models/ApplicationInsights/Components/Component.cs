/*
 * Describes an Application Insights component as returned in JSON. Component adds a resource-group
 * helper over the resource Id. ComponentProperties carries the instrumentation key, connection
 * string, retention, sampling and network-access settings.
 */
using System;
using VALRITO.Libraries.Azure.Models.Base;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.ApplicationInsights.Components;

public class Component : AzureResource
{
    [JsonProperty("properties")]
    public ComponentProperties Properties { get; set; }

    public string ResourceGroupName
    {
        get
        {
            if (!string.IsNullOrWhiteSpace(Id) && Id.Contains("/"))
            {
                // Index 4 of the '/'-split Id, e.g. "rg1" from
                // "/subscriptions/s1/resourceGroups/rg1/...". A blank or slash-free Id gives null.
                return Id.Split('/')[4];
            }
            return null;
        }
    }
}

public class ComponentProperties
{
    /// <summary>
    /// Most keys here are bound in PascalCase exactly as named; provisioningState and the two
    /// publicNetworkAccess keys are camelCase.
    /// </summary>
    [JsonProperty("ApplicationId")]
    public string ApplicationId { get; set; }

    [JsonProperty("AppId")]
    public string AppId { get; set; }

    [JsonProperty("Application_Type")]
    public string Application_Type { get; set; }

    [JsonProperty("Request_Source")]
    public string Request_Source { get; set; }

    [JsonProperty("Flow_Type")]
    public string Flow_Type { get; set; }

    [JsonProperty("InstrumentationKey")]
    public string InstrumentationKey { get; set; }

    [JsonProperty("ConnectionString")]
    public string ConnectionString { get; set; }

    /// <summary>
    /// Non-nullable, so an absent CreationDate reads as DateTime.MinValue.
    /// </summary>
    [JsonProperty("CreationDate")]
    public DateTime CreationDate { get; set; }

    [JsonProperty("TenantId")]
    public string TenantId { get; set; }

    [JsonProperty("provisioningState")]
    public string ProvisioningState { get; set; }

    /// <summary>
    /// SamplingPercentage and RetentionInDays are nullable, so a missing key stays null rather than
    /// reading as zero.
    /// </summary>
    [JsonProperty("SamplingPercentage")]
    public double? SamplingPercentage { get; set; }

    [JsonProperty("RetentionInDays")]
    public int? RetentionInDays { get; set; }

    [JsonProperty("IngestionMode")]
    public string IngestionMode { get; set; }

    [JsonProperty("publicNetworkAccessForIngestion")]
    public string PublicNetworkAccessForIngestion { get; set; }

    [JsonProperty("publicNetworkAccessForQuery")]
    public string PublicNetworkAccessForQuery { get; set; }
}
