/*
 * Workflow properties that add a version string and an access endpoint string to the shared base
 * resource properties.
 */
using VALRITO.Libraries.Azure.Models.Base;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.LogicApps.Workflows
{
	public class WorkflowProperties : BaseResourceProperties
	{
		[JsonProperty("version")]
		public string Version { get; set; }

		[JsonProperty("accessEndpoint")]
		public string AccessEndpoint { get; set; }
	}
}
