/*
 * Holds an authorization rule's key name, its primary and secondary keys, and the connection
 * strings built from them, including the alias variants.
 */
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.ServiceBus.ServiceBusPolicies
{
    public class ServiceBusPolicy
    {
        [JsonProperty("aliasPrimaryConnectionString")]
        public string AliasPrimaryConnectionString { get; set; }

        [JsonProperty("aliasSecondaryConnectionString")]
        public string AliasSecondaryConnectionString { get; set; }

        [JsonProperty("keyName")]
        public string KeyName { get; set; }

        [JsonProperty("primaryConnectionString")]
        public string PrimaryConnectionString { get; set; }

        /// <summary>
        /// Named in lowercase unlike the other properties, but the JsonProperty attribute still
        /// binds it to the primaryKey key.
        /// </summary>
        [JsonProperty("primaryKey")]
        public string primaryKey { get; set; }

        [JsonProperty("secondaryConnectionString")]
        public string SecondaryConnectionString { get; set; }

        [JsonProperty("secondaryKey")]
        public string SecondaryKey { get; set; }
    }
}
