/*
 * Carries one publishing profile as flat JSON strings: the publish method and target, the user
 * name and password, the destination URL, database connection strings and two links. Every field
 * is a string, so any absent key leaves its field null.
 */
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.AppServices.WebSites;

public class PublishingProfile
{
    [JsonProperty("profileName")]
    public string ProfileName { get; set; }

    [JsonProperty("publishMethod")]
    public string PublishMethod { get; set; }

    [JsonProperty("publishUrl")]
    public string PublishUrl { get; set; }

    [JsonProperty("msdeploySite")]
    public string MSDeploySite { get; set; }

    [JsonProperty("userName")]
    public string UserName { get; set; }

    [JsonProperty("userPWD")]
    public string UserPWD { get; set; }

    [JsonProperty("destinationAppUrl")]
    public string DestinationAppUrl { get; set; }

    /// <summary>
    /// This JSON key starts with an upper-case SQL, unlike the camel-case keys around it, so a
    /// rename must keep the attribute text unchanged.
    /// </summary>
    [JsonProperty("SQLServerDBConnectionString")]
    public string SQLServerDBConnectionString { get; set; }

    [JsonProperty("mySQLDBConnectionString")]
    public string MySQLDBConnectionString { get; set; }

    [JsonProperty("hostingProviderForumLink")]
    public string HostingProviderForumLink { get; set; }

    [JsonProperty("controlPanelLink")]
    public string ControlPanelLink { get; set; }

    [JsonProperty("webSystem")]
    public string WebSystem { get; set; }
}
