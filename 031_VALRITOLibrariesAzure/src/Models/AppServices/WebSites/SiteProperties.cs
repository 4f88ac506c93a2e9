/*
 * Groups site metadata and app settings, both kept as raw strings, with a list of NameValue pairs
 * read from the properties key.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.AppServices.WebSites;

public class SiteProperties
{
    [JsonProperty("metadata")]
    public string Metadata { get; set; }

    [JsonProperty("properties")]
    public List<NameValue> Properties { get; set; }

    [JsonProperty("appSettings")]
    public string AppSettings { get; set; }
}
