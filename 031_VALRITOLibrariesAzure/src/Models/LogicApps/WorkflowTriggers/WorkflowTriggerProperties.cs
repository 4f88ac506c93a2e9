/*
 * Trigger properties: the shared base resource properties plus a reference to the parent workflow.
 */
using VALRITO.Libraries.Azure.Models.Base;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.LogicApps.WorkflowTriggers
{
	public class WorkflowTriggerProperties : BaseResourceProperties
	{
		[JsonProperty("workflow")]
		public AzureResourceReference Workflow { get; set; }
	}
}
