/*
 * One log category in a diagnostic setting: whether it is enabled and its retention policy.
 */
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.Monitor.DiagnosticSettings
{
	public class LogSettings
	{
		[JsonProperty("category")]
		public string Category { get; set; }

		[JsonProperty("enabled")]
		public bool Enabled { get; set; }

		[JsonProperty("retentionPolicy")]
		public RetentionPolicy RetentionPolicy { get; set; }
	}
}
