/*
 * Standard workflow resource that takes its workflow and site names from the segments of Id.
 */
using VALRITO.Libraries.Azure.Models.Base;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.LogicApps.Standard.Workflows
{
	public class Workflow : AzureResource
	{
		public string ShortName
		{
			get
			{
				if (!string.IsNullOrWhiteSpace(Id) && Id.Contains("/"))
				{
					// Splitting
					// "/subscriptions/s/resourceGroups/g/providers/Microsoft.Web/sites/app/workflows/wf"
					// on '/' gives "app" at index 8 and "wf" at index 10; fewer segments throw,
					// and an Id without '/' is returned unchanged.
					return Id.Split('/')[10];
				}
				else
				{
					return Id;
				}
			}
		}

		public string SiteName
		{
			get
			{
				if (!string.IsNullOrWhiteSpace(Id) && Id.Contains("/"))
				{
					return Id.Split('/')[8];
				}
				else
				{
					return Id;
				}
			}
		}

		[JsonProperty("nextLink")]
		public string NextLink { get; set; }

		[JsonProperty("properties")]
		public Properties Properties { get; set; }
	}
}
