/*
 * JSON model holding a workflow's health state string.
 */
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.LogicApps.Standard.Workflows
{
	public class Health
	{
		[JsonProperty("state")]
		public string State { get; set; }
	}
}
