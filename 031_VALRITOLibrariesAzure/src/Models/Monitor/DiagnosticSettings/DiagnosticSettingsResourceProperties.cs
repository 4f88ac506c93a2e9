/*
 * Destinations of a diagnostic setting, given as event hub, service bus, storage account and
 * workspace ids or names, plus the settings for each log and metric category.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.Monitor.DiagnosticSettings
{
	public class DiagnosticSettingsResourceProperties
	{
		[JsonProperty("eventHubAuthorizationRuleId")]
		public string EventHubAuthorizationRuleId { get; set; }

		[JsonProperty("eventHubName")]
		public string EventHubName { get; set; }

		[JsonProperty("logAnalyticsDestinationType")]
		public string LogAnalyticsDestinationType { get; set; }

		/// <summary>
		/// Both lists stay null when the JSON omits them.
		/// </summary>
		[JsonProperty("logs")]
		public List<LogSettings> Logs { get; set; }

		[JsonProperty("metrics")]
		public List<MetricSettings> Metrics { get; set; }

		[JsonProperty("serviceBusRuleId")]
		public string ServiceBusRuleId { get; set; }

		[JsonProperty("storageAccountId")]
		public string StorageAccountId { get; set; }

		[JsonProperty("workspaceId")]
		public string WorkspaceId { get; set; }
	}
}
