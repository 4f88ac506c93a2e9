/*
 * Holds an App Service site's application settings as a flat name-to-value dictionary. Helpers
 * read the subscription and resource group out of the resource Id, and get or set the Application
 * Insights instrumentation key setting.
 */
using System;
using System.Collections.Generic;
using VALRITO.Libraries.Azure.Models.Base;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.AppServices.WebSites.Config;

public class AppSettings : AzureResource
{
    /// <summary>
    /// Properties starts as an empty dictionary, so the key helper below works on a new instance
    /// before anything is loaded.
    /// </summary>
    public AppSettings()
    {
        Properties = new();
    }

    [JsonProperty("properties")]
    public Dictionary<string, string> Properties { get; set; }

    public string ResourceGroupName
    {
        get
        {
            if (!string.IsNullOrWhiteSpace(Id) && Id.Contains("/"))
            {
                // Index 4 of the '/'-split Id is the resource group, e.g. "rg1". A blank or
                // slash-free Id yields null.
                return Id.Split('/')[4];
            }
            return null;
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
                // Index 2 is the subscription, e.g. "s1" from "/subscriptions/s1/...". Unlike
                // ResourceGroupName, a slash-free Id is returned unchanged.
                return Id.Split('/')[2];
            }
            return Id;
        }
    }

    // Additional helpers to get common fields out of the properties
    public string APPINSIGHTS_INSTRUMENTATIONKEY
    {
        get
        {
            // Returns null when the key is absent, where the indexer alone would throw.
            if (Properties.ContainsKey("APPINSIGHTS_INSTRUMENTATIONKEY"))
            {
                return Properties["APPINSIGHTS_INSTRUMENTATIONKEY"];
            }
            return null;
        }
        set
        {
            // Overwrites an existing entry or adds a new one, so the setter never throws on a
            // duplicate key.
            if (Properties.ContainsKey("APPINSIGHTS_INSTRUMENTATIONKEY"))
            {
                Properties["APPINSIGHTS_INSTRUMENTATIONKEY"] = value;
            }
            else
            {
                Properties.Add("APPINSIGHTS_INSTRUMENTATIONKEY", value);
            }
        }
    }
}
