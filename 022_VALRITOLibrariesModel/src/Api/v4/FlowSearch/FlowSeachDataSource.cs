/*
 * Names the configuration entities a flow search draws from: seven id lists, each paired with a
 * Load flag of the same entity name.
 */
using System.Collections.Generic;

namespace VALRITO.Libraries.Model.Api.v4.FlowSearch
{
	public class FlowSeachDataSource
	{
		public List<int> IntegrationIds { get; set; }
		public List<int> ServiceIds { get; set; }
		public List<int> SystemIds { get; set; }
		public List<int> ContractIds { get; set; }
		public List<int> MessageTypeIds { get; set; }
		public List<int> EndPointIds { get; set; }
		public List<int> LogAgentIds { get; set; }

		/// <summary>
		/// The flags are plain booleans kept apart from the lists, so setting a flag leaves its
		/// list untouched.
		/// </summary>
		public bool LoadIntegrationIds { get; set; }
		public bool LoadServiceIds { get; set; }
		public bool LoadSystemIds { get; set; }
		public bool LoadContractIds { get; set; }
		public bool LoadMessageTypeIds { get; set; }
		public bool LoadEndPointIds { get; set; }
		public bool LoadLogAgentIds { get; set; }
	}
}
