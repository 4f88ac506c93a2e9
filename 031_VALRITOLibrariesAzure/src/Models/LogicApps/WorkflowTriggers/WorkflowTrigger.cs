/*
 * Trigger resource: base resource reference plus properties naming its workflow.
 */
using VALRITO.Libraries.Azure.Models.Base;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.LogicApps.WorkflowTriggers
{
	public class WorkflowTrigger : AzureResourceReference
	{
		[JsonProperty("properties")]
		public WorkflowTriggerProperties Properties { get; set; }
	}
}
