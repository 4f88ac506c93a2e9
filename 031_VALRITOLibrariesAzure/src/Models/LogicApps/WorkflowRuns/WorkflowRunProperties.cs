/*
 * JSON model of a workflow run's details: code, status, start, end and wait times, error,
 * correlation, trigger, the workflow version that ran, and the properties of each action.
 */
using System;
using System.Collections.Generic;
using VALRITO.Libraries.Azure.Models.LogicApps.Common;
using VALRITO.Libraries.Azure.Models.LogicApps.WorkflowRunActions;
using VALRITO.Libraries.Azure.Models.LogicApps.WorkflowsVersions;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.LogicApps.WorkflowRuns
{
	public class WorkflowRunProperties
	{
		[JsonProperty("code")]
		public string Code { get; set; }

		[JsonProperty("correlation")]
		public Correlation Correlation { get; set; }

		/// <summary>
		/// A separate JSON field from the structured Correlation above; each is read on its own.
		/// </summary>
		[JsonProperty("correlationId")]
		public string CorrelationId { get; set; }

		[JsonProperty("endTime")]
		public DateTime? EndTime { get; set; }

		[JsonProperty("error")]
		public SimpleError Error { get; set; }

		[JsonProperty("startTime")]
		public DateTime? StartTime { get; set; }

		/// <summary>
		///     Gets or sets the status.
		/// </summary>
		/// <value>The status.</value>
		[JsonProperty("status")]
		public string Status { get; set; }

		[JsonProperty("trigger")]
		public WorkflowRunPropertiesTrigger Trigger { get; set; }

		[JsonProperty("waitEndTime")]
		public DateTime? WaitEndTime { get; set; }

		[JsonProperty("workflow")]
		public WorkflowVersion Workflow { get; set; }

		/// <summary>
		/// NullValueHandling.Ignore skips a null "actions" value, so the dictionary is null both
		/// when the field is absent and when it is null; check before enumerating.
		/// </summary>
		[JsonProperty("actions", NullValueHandling = NullValueHandling.Ignore)]
		public Dictionary<string, WorkflowRunActionProperties> Actions { get; set; }
	}
}
