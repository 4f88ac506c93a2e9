/*
 * JSON model of a Standard workflow's flow state and its nested health.
 */
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.LogicApps.Standard.Workflows
{
	public class Properties
	{
		[JsonProperty("flowState")]
		public string FlowState { get; set; }

		[JsonProperty("health")]
		public Health Health { get; set; }
	}
}
