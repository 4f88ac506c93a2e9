/*
 * One metric category in a diagnostic setting, like LogSettings but also carrying a time grain
 * string.
 */
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.Monitor.DiagnosticSettings
{
	public class MetricSettings
	{
		[JsonProperty("category")]
		public string Category { get; set; }

		[JsonProperty("enabled")]
		public bool Enabled { get; set; }

		[JsonProperty("retentionPolicy")]
		public RetentionPolicy RetentionPolicy { get; set; }

		[JsonProperty("timeGrain")]
		public string TimeGrain { get; set; }
	}
}
