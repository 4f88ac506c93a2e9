/*
 * JSON model of one action repetition in a workflow run, pairing its id, name and type with the
 * repetition's properties.
 */
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.LogicApps.WorkflowRunActionRepetitions
{
	/// <summary>
	///     Workflow Run Action Repetition.
	/// </summary>
	public class WorkflowRunActionRepetition
	{
		[JsonProperty("id")]
		public string Id { get; set; }

		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("type")]
		public string Type { get; set; }

		[JsonProperty("properties")]
		public WorkflowRunActionRepetitionProperties Properties { get; set; }
	}
}
