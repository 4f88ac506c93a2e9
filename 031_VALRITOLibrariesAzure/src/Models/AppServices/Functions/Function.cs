using System;
using System.Collections.Generic;
using VALRITO.Libraries.Azure.Models.Base;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.AppServices.Functions;

/// <summary>
/// Function resource. SiteName is derived from Name.
/// </summary>
public class Function : AzureResource
{
    public string SiteName
    {
        get
        {
            // This will return a value where the format starts with {appName}/{functionName} for Windows hosting
            // but for Linux it will just be {appName} at index 0 - so if there is no '/' in the string
            // then just return the name
            if (!string.IsNullOrWhiteSpace(Name) && Name.Contains("/"))
            {
                // "myapp/HttpTrigger1" gives "myapp".
                return Name.Split('/')[0];
            }
            // A null or blank Name is returned unchanged.
            return Name;
        }
    }
    
    [JsonProperty("properties")]
    public FunctionProperties Properties { get; set; }
}

/// <summary>
/// Function key resource. The key's name and value sit under "properties".
/// </summary>
public class FunctionKey : AzureResource
{
    [JsonProperty("properties")]
    public NameValue Properties { get; set; }
}

public class NameValue
{
    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("value")]
    public string Value { get; set; }
}

/// <summary>
/// Function details. The keys mix snake_case with the camelCase "isDisabled".
/// </summary>
public class FunctionProperties
{
    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("function_app_id")]
    public string FunctionAppId { get; set; }

    [JsonProperty("script_root_path_href")]
    public string ScriptRootPathHref { get; set; }

    [JsonProperty("script_href")]
    public string ScriptHref { get; set; }

    [JsonProperty("config_href")]
    public string ConfigHref { get; set; }

    [JsonProperty("test_data_href")]
    public string TestDataHref { get; set; }

    [JsonProperty("secrets_file_href")]
    public string SecretsFileHref { get; set; }

    [JsonProperty("href")]
    public string Href { get; set; }

    [JsonProperty("config")]
    public Config Config { get; set; }

    /// <summary>
    /// Typed as object, so whatever JSON shape arrives is kept without a typed mapping.
    /// </summary>
    [JsonProperty("files")]
    public object Files { get; set; }

    [JsonProperty("test_data")]
    public string TestData { get; set; }

    [JsonProperty("invoke_url_template")]
    public string InvokeUrlTemplate { get; set; }

    [JsonProperty("language")]
    public string Language { get; set; }

    /// <summary>
    /// Non-nullable, so a missing key reads as false, i.e. enabled.
    /// </summary>
    [JsonProperty("isDisabled")]
    public bool IsDisabled { get; set; }
}

/// <summary>
/// Holds the function's binding list.
/// </summary>
public class Config
{
    [JsonProperty("bindings")]
    public List<Binding> Bindings { get; set; }
}

/// <summary>
/// Union of fields across binding types. Fields that a given binding does not use stay null.
/// </summary>
public class Binding
{
    [JsonProperty("authLevel")]
    public string AuthLevel { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("type")]
    public string Type { get; set; }

    [JsonProperty("direction")]
    public string Direction { get; set; }

    [JsonProperty("methods")]
    public List<string> Methods { get; set; }

    [JsonProperty("queueName")]
    public string QueueName { get; set; }

    [JsonProperty("topicName")]
    public string TopicName { get; set; }

    [JsonProperty("subscriptionName")]
    public string SubscriptionName { get; set; }

    [JsonProperty("connection")]
    public string Connection { get; set; }

    [JsonProperty("path")]
    public string Path { get; set; }

    [JsonProperty("schedule")]
    public string Schedule { get; set; }

    [JsonProperty("eventHubName")]
    public string EventHubName { get; set; }

    [JsonProperty("cardinality")]
    public string Cardinality { get; set; }

    [JsonProperty("consumerGroup")]
    public string ConsumerGroup { get; set; }

    [JsonProperty("leaseCollectionName")]
    public string LeaseCollectionName { get; set; }

    [JsonProperty("connectionStringSetting")]
    public string ConnectionStringSetting { get; set; }

    [JsonProperty("databaseName")]
    public string DatabaseName { get; set; }

    [JsonProperty("collectionName")]
    public string CollectionName { get; set; }

    /// <summary>
    /// Reads as false when the key is absent.
    /// </summary>
    [JsonProperty("createLeaseCollectionIfNotExists")]
    public bool CreateLeaseCollectionIfNotExists { get; set; }
}

/// <summary>
/// Used to collect stats about function execution from the host.log
/// </summary>
public class FunctionsHistoryByPeriod
{
    /// <summary>
    /// The optional last cleard DateTime for purging host.log
    /// </summary>
    public DateTime? LastClearDateTimeUTC { get; set; }

    /// <summary>
    /// The time period to look behind from - under normal circumstances you would typically only look back 
    /// since the last comparison when hitting this on a regular schedule such as 30 mins
    /// </summary>
    public int LookBehindPeriodInMinutes { get; set; }

    public List<string> FunctionNames { get; set; }
}
