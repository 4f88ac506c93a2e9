/*
 * Typed fields that FunctionAppLog fills from a log message's text. Each JsonProperty name is the
 * key looked for in the message, and the property's type picks the conversion: Guid parse, direct
 * conversion for string, int and long, or JSON for the other types.
 */
using System;
using VALRITO.Libraries.Azure.Models.LogicApps.Common;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.LogicApps.ResourceLogs
{
	public class FunctionAppLogMessageProperties
	{
		[JsonProperty("flowName")]
		public string FlowName { get; set; }

		[JsonProperty("actionName")]
		public string ActionName { get; set; }

		[JsonProperty("flowId")]
		public string FlowId { get; set; }

		[JsonProperty("flowRunSequenceId")]
		public string FlowRunSequenceId { get; set; }

		/// <summary>
		/// Guid fields stay Guid.Empty when the message has no value, or an empty value, for them.
		/// </summary>
		[JsonProperty("correlationId")]
		public Guid CorrelationId { get; set; }

		[JsonProperty("status")]
		public string Status { get; set; }

		[JsonProperty("statusCode")]
		public string StatusCode { get; set; }

		[JsonProperty("error")]
		public SimpleError Error { get; set; }

		[JsonProperty("durationInMilliseconds")]
		public long DurationInMilliseconds { get; set; }

		[JsonProperty("inputsContentSize")]
		public long InputsContentSize { get; set; }

		[JsonProperty("outputsContentSize")]
		public int OutputsContentSize { get; set; }

		[JsonProperty("extensionVersion")]
		public string ExtensionVersion { get; set; }

		[JsonProperty("siteName")]
		public string SiteName { get; set; }

		[JsonProperty("slotName")]
		public string SlotName { get; set; }

		[JsonProperty("actionTrackingId")]
		public Guid ActionTrackingId { get; set; }

		[JsonProperty("clientTrackingId")]
		public string ClientTrackingId { get; set; }

		/// <summary>
		/// Filled from a '{...}' value after its inner quotes are rewritten, then deserialized as
		/// JSON.
		/// </summary>
		[JsonProperty("properties")]
		public WorkflowRuntimeLogProperties Properties { get; set; }

		[JsonProperty("actionType")]
		public string ActionType { get; set; }

		/// <summary>
		/// Lookup is case-sensitive, so the message must spell this key "SequencerType" with a
		/// capital S.
		/// </summary>
		[JsonProperty("SequencerType")]
		public string SequencerType { get; set; }

		[JsonProperty("flowScaleUnit")]
		public string FlowScaleUnit { get; set; }

		[JsonProperty("platformOptions")]
		public string PlatformOptions { get; set; }

		[JsonProperty("retryHistory")]
		public string RetryHistory { get; set; }

		[JsonProperty("failureCause")]
		public string FailureCause { get; set; }

		[JsonProperty("overrideUsageConfigurationName")]
		public string OverrideUsageConfigurationName { get; set; }

		[JsonProperty("activityId")]
		public Guid ActivityId { get; set; }
	}
}
