/*
 * Service Bus authorization rule resource: base resource fields plus the rights it grants.
 */
using VALRITO.Libraries.Azure.Models.Base;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.ServiceBus.AuthorizationRules
{
	public class AuthorizationRule : AzureResource
	{
		[JsonProperty("properties")]
		public AuthorizationRuleProperties Properties { get; set; }
	}
}
