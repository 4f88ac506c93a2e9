/*
 * Maps the properties object of a web site: its name and state strings, its host name lists, owner
 * and usage fields, two flags and a nested SiteProperties.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.AppServices.WebSites;

public class WebSiteProperties
{
    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("state")]
    public string State { get; set; }

    [JsonProperty("hostNames")]
    public List<string> HostNames { get; set; }

    [JsonProperty("webSpace")]
    public string WebSpace { get; set; }

    [JsonProperty("selfLink")]
    public string SelfLink { get; set; }

    [JsonProperty("repositorySiteName")]
    public string RepositorySiteName { get; set; }

    [JsonProperty("owner")]
    public string Owner { get; set; }

    [JsonProperty("usageState")]
    public string UsageState { get; set; }

    /// <summary>
    /// This is a non-nullable bool, so a missing enabled key reads as false, as does a missing
    /// adminEnabled key.
    /// </summary>
    [JsonProperty("enabled")]
    public bool Enabled { get; set; }

    [JsonProperty("adminEnabled")]
    public bool AdminEnabled { get; set; }

    [JsonProperty("enabledHostNames")]
    public List<string> EnabledHostNames { get; set; }

    /// <summary>
    /// This is a nested object, so it stays null when the JSON has no siteProperties key.
    /// </summary>
    [JsonProperty("siteProperties")]
    public SiteProperties SiteProperties { get; set; }

    [JsonProperty("availabilityState")]
    public string AvailabilityState { get; set; }
}
