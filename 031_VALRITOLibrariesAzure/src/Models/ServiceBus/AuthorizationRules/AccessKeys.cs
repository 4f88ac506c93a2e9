/*
 * JSON model of a Service Bus authorization rule's keys: the key name, the primary and secondary
 * keys, and the matching primary and secondary connection strings.
 */
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.ServiceBus.AuthorizationRules
{
	public class AccessKeys
	{
		[JsonProperty("keyName")]
		public string KeyName { get; set; }

		[JsonProperty("primaryConnectionString")]
		public string PrimaryConnectionString { get; set; }

		[JsonProperty("primaryKey")]
		public string PrimaryKey { get; set; }

		[JsonProperty("secondaryConnectionString")]
		public string SecondaryConnectionString { get; set; }

		[JsonProperty("secondaryKey")]
		public string SecondaryKey { get; set; }
	}
}
