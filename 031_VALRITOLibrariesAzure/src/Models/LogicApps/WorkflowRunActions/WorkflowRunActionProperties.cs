/*
 * JSON model of one action in a workflow run: times, status, code, error, correlation, tracked
 * properties, and links to its input and output content.
 */
using System;
using System.Collections.Generic;
using VALRITO.Libraries.Azure.Models.LogicApps.Common;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.LogicApps.WorkflowRunActions
{
	public class WorkflowRunActionProperties
	{
		/// <summary>
		/// Stays null when the JSON has no repetitionCount.
		/// </summary>
		[JsonProperty("repetitionCount")]
		public int? RepetitionCount { get; set; }

		/// <summary>
		/// Values keep the JSON's shape; with Newtonsoft, nested objects arrive as JObject.
		/// </summary>
		[JsonProperty("trackedProperties")]
		public Dictionary<string, object> TrackedProperties { get; set; }

		[JsonProperty("inputsLink")]
		public ContentLink InputsLink { get; set; }

		[JsonProperty("outputsLink")]
		public ContentLink OutputsLink { get; set; }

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
