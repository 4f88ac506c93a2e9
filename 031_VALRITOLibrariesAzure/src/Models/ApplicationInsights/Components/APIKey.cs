/*
 * Models an Application Insights API key: when it was created and last used, and which properties
 * it can read or write. Helpers take the resource group and subscription out of the Id path.
 */
using System;
using System.Collections.Generic;
using VALRITO.Libraries.Azure.Models.Base;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.ApplicationInsights.Components;

public class APIKey : AzureResourceReference
{
    [JsonProperty("lastUsed")]
    public string LastUsed { get; set; }

    [JsonProperty("createdDate")]
    public string CreatedDate { get; set; }

    [JsonProperty("linkedReadProperties")]
    public List<string> LinkedReadProperties { get; set; }

    [JsonProperty("linkedWriteProperties")]
    public List<string> LinkedWriteProperties { get; set; }

    public string ResourceGroupName
    {
        get
        {
            if (!string.IsNullOrWhiteSpace(Id) && Id.Contains("/"))
            {
                // Index 4 of the split Id, e.g. "rg1". When the Id is blank or has no slash, this
                // falls back to Name rather than null.
                return Id.Split('/')[4];
            }
            return Name;
        }
    }

    // The subscription Id is taken from the Id when split by / which is based on the format:
    // /subscriptions/subscriptionId/resourceGroups/resourceGroupName/providers/resourceType/resourceName
    public string SubscriptionId
    {
        get
        {
            if (!string.IsNullOrWhiteSpace(Id) && Id.Contains("/"))
            {
                // Index 2 of the split Id, e.g. "s1"; a blank or slash-free Id is returned
                // unchanged.
                return Id.Split('/')[2];
            }
            return Id;
        }
    }
}
