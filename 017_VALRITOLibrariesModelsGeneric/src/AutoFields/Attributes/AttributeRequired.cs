/*
 * AttributeRequiredMaxMin adds max and min bounds to AttributeRequired, whose constructor leaves
 * required false and sets an empty focus expression.
 */
using Newtonsoft.Json;

namespace VALRITO.Libraries.Models.Generic.AutoFields.Attributes
{
	public class AttributeRequiredMaxMin : AttributeRequired
	{
		[JsonProperty("max")]
		public long Max { get; set; }
		[JsonProperty("min")]
		public long Min { get; set; }
	}

	public class AttributeRequired : Interfaces.IAttribute
	{
		public AttributeRequired()
		{
			NgFocus = "";
		}

		[JsonProperty("required")]
		public bool Required { get; set; }
		[JsonProperty("ngFocus")]
		public string NgFocus { get; set; }
	}
}
