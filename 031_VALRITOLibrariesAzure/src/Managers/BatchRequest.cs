/*
 * Plain property classes nest into one batch payload: BatchRequest holds Request items, each
 * carrying Content with subscriptions, a query and Options.
 */
using System.Collections.Generic;

namespace VALRITO.Libraries.Azure.Managers
{
	public class Options
	{
		/// <summary>
		/// Newtonsoft.Json writes this property under the key "$top", since a C# identifier cannot
		/// contain a dollar sign.
		/// </summary>
		[Newtonsoft.Json.JsonProperty("$top")]
		public int top { get; set; }

		public string dataset { get; set; }
	}

	public class Content
	{
		public List<string> subscriptions { get; set; }
		public string query { get; set; }
		public Options options { get; set; }
	}

	public class RequestHeaderDetails
	{
		public string commandName { get; set; }
	}

	public class Request
	{
		public Content content { get; set; }
		public string httpMethod { get; set; }
		public string name { get; set; }
		public string url { get; set; }
	}

	public class BatchRequest
	{
		public List<Request> requests { get; set; }
	}
}
