/*
 * Generic wrapper for the "records" array of an event hub payload.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.ResourceLogs
{
	public class EventHubRecords<T>
	{
		[JsonProperty("records")]
		public List<T> Records { get; set; }
	}
}
