/*
 * Run action resource: the base resource reference plus the action's properties.
 */
using VALRITO.Libraries.Azure.Models.Base;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.LogicApps.WorkflowRunActions
{
	public class WorkflowRunAction : AzureResourceReference
	{
		[JsonProperty("properties")]
		public WorkflowRunActionProperties Properties { get; set; }
	}
}
