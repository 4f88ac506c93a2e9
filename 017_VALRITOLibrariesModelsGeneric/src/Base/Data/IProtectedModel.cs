/*
 * Contract for models that carry a name-to-value map of protected values, marked to serialize last
 * and to be omitted when null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Models.Generic.Base.Data
{
	public interface IProtectedModel
	{
		[JsonProperty(Order = int.MaxValue, NullValueHandling = NullValueHandling.Ignore)]
		Dictionary<string, string> ProtectedValues { get; set; }
	}
}
