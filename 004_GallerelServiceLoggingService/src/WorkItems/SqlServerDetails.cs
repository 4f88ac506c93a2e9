/*
 * Describes a SQL Server: whether it is a cloud server, plus its server, host, linked server name,
 * port and protocol.
 */
using Newtonsoft.Json;
using System.Text.Json.Serialization;
using VALRITO.Libraries.Service.Contracts;
using VALRITO.Libraries.Service.Models;
using VALRITO.Libraries.Service.WorkItems;


namespace Gallerel.Service.LoggingService.WorkItems
{
    public class SqlServerDetails
    {
        /// <summary>
        /// Each key is named for both Newtonsoft.Json and System.Text.Json, so either serializer
        /// reads and writes the same keys.
        /// </summary>
        [JsonProperty("IsCloudServer")]
        [JsonPropertyName("IsCloudServer")]
        public bool IsCloudServer { get; set; }

        [JsonProperty("Server")]
        [JsonPropertyName("Server")]
        public string Server { get; set; }
        
        [JsonProperty("Host")]
        [JsonPropertyName("Host")]
        public string Host { get; set; }

        [JsonProperty("LinkedServerName")]
        [JsonPropertyName("LinkedServerName")]
        public string LinkedServerName { get; set; }
        
        /// <summary>
        /// Port and Protocol carry no attributes, so each serializer names them by its own
        /// configured policy.
        /// </summary>
        public string Port { get; set; }
        
        public string Protocol { get; set; }
    }
}
