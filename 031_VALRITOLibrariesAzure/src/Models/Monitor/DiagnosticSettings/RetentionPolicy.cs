/*
 * How many days data is kept, and whether retention is enabled.
 */
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.Monitor.DiagnosticSettings
{
	public class RetentionPolicy
	{
		[JsonProperty("Days")]
		public int Days { get; set; }

		[JsonProperty("enabled")]
		public bool Enabled { get; set; }
	}
}
