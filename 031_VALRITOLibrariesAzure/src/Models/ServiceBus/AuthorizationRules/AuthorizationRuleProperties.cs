/*
 * Rights granted by the rule, as the raw strings of the "rights" array.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.ServiceBus.AuthorizationRules
{
	public class AuthorizationRuleProperties
	{
		[JsonProperty("rights")]
		public List<string> Rights { get; set; }
	}
}
