/*
 * Workflow resource: base resource fields plus version and access endpoint properties.
 */
using VALRITO.Libraries.Azure.Models.Base;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.LogicApps.Workflows
{
	public class Workflow : AzureResource
	{
		[JsonProperty("properties")]
		public WorkflowProperties Properties { get; set; }
	}
}
