/*
 * Details of one action repetition, like WorkflowRunActionProperties but with a list of repetition
 * indexes and a tracking id instead of a repetition count.
 */
using System;
using System.Collections.Generic;
using VALRITO.Libraries.Azure.Models.LogicApps.Common;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.LogicApps.WorkflowRunActionRepetitions
{
	public class WorkflowRunActionRepetitionProperties
	{
		/// <summary>
		/// Each entry pairs a scope name with an item index; the list is null when the JSON omits
		/// it.
		/// </summary>
		[JsonProperty("repetitionIndexes")]
		public List<RepetitionIndex> RepetitionIndexes { get; set; }

		[JsonProperty("trackingId")]
		public string TrackingId { get; set; }

		[JsonProperty("trackedProperties")]
		public Dictionary<string, object> TrackedProperties { get; set; }

		[JsonProperty("inputsLink")]
		public ContentLink InputsLink { get; set; }

		[JsonProperty("outputsLink")]
		public ContentLink OutputsLink { get; set; }

		/// <summary>
		/// Nullable, so a missing or null time reads as null rather than DateTime.MinValue.
		/// </summary>
		[JsonProperty("startTime")]
		public DateTime? StartTime { get; set; }

		[JsonProperty("endTime")]
		public DateTime? EndTime { get; set; }

		[JsonProperty("correlation")]
		public ActionCorrelation Correlation { get; set; }

		[JsonProperty("status")]
		public string Status { get; set; }

		[JsonProperty("code")]
		public string Code { get; set; }

		[JsonProperty("error")]
		public SimpleError Error { get; set; }
	}
}
