/*
 * JSON model of the trigger that started a run: its name, status, code, tracking id, correlation,
 * times, and links to its inputs and outputs.
 */
using System;
using VALRITO.Libraries.Azure.Models.LogicApps.Common;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.LogicApps.WorkflowRuns
{
	public class WorkflowRunPropertiesTrigger
	{
		[JsonProperty("code")]
		public string Code { get; set; }

		[JsonProperty("correlation")]
		public Correlation Correlation { get; set; }

		[JsonProperty("endTime")]
		public DateTime? EndTime { get; set; }

		[JsonProperty("inputsLink")]
		public ContentLink InputsLink { get; set; }

		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("outputsLink")]
		public ContentLink OutputsLink { get; set; }

		/// <summary>
		/// The times are nullable, so fields missing from the JSON stay null.
		/// </summary>
		[JsonProperty("scheduledTime")]
		public DateTime? ScheduledTime { get; set; }

		[JsonProperty("startTime")]
		public DateTime? StartTime { get; set; }

		[JsonProperty("status")]
		public string Status { get; set; }

		[JsonProperty("trackingId")]
		public string TrackingId { get; set; }
	}
}
