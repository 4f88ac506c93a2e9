/*
 * Version timestamps and label; the times are non-nullable, so missing values become
 * DateTime.MinValue.
 */
using System;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.LogicApps.WorkflowsVersions
{
	public class WorkflowVersionProperties
	{
		[JsonProperty("createdTime")]
		public DateTime CreatedTime { get; set; }

		[JsonProperty("changedTime")]
		public DateTime ChangedTime { get; set; }

		[JsonProperty("version")]
		public string Version { get; set; }
	}
}
