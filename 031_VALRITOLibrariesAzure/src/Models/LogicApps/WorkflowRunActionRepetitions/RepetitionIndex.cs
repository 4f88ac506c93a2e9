/*
 * JSON model placing one repetition: an item index within a named scope.
 */
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.LogicApps.WorkflowRunActionRepetitions
{
	public class RepetitionIndex
	{
		[JsonProperty("itemIndex")]
		public int ItemIndex { get; set; }

		[JsonProperty("scopeName")]
		public string ScopeName { get; set; }
	}
}
