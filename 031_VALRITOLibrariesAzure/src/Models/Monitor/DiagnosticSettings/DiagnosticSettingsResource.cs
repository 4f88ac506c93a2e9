/*
 * Diagnostic setting resource: base resource fields plus where its logs and metrics go.
 */
using VALRITO.Libraries.Azure.Models.Base;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.Monitor.DiagnosticSettings
{
	public class DiagnosticSettingsResource : AzureResource
	{
		[JsonProperty("properties")]
		public DiagnosticSettingsResourceProperties Properties { get; set; }
	}
}
