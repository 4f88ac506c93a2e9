/*
 * JSON model of one workflow run with its properties and a list of tracked property strings.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.LogicApps.WorkflowRuns
{
	public class WorkflowRun
	{
		[JsonProperty("id")]
		public string Id { get; set; }

		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("type")]
		public string Type { get; set; }

		[JsonProperty("properties")]
		public WorkflowRunProperties Properties { get; set; }

		/// <summary>
		/// Not read from or written to JSON; starts empty so callers can add without a null check.
		/// </summary>
		[JsonIgnore]
		public List<string> TrackedProperties { get; set; } = new List<string>();
	}
}
