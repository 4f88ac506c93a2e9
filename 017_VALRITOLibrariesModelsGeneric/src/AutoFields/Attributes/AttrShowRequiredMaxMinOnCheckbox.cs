/*
 * Attribute set for a field that is shown and required while the named checkbox is set, with max
 * and min bounds; the checkbox name is prefixed with "$data.", so "active" gives "$data.active".
 */
using Newtonsoft.Json;

namespace VALRITO.Libraries.Models.Generic.AutoFields.Attributes
{
	public class AttrShowRequiredMaxMinOnCheckbox : Interfaces.IAttribute
	{
		public AttrShowRequiredMaxMinOnCheckbox(string checkbox, long max, long min)
		{
			NgFocus = "";
			NgRequired = "$data." + checkbox;
			NgShow = "$data." + checkbox;
			Max = max;
			Min = min;
		}

		[JsonProperty("ngRequired")]
		public string NgRequired { get; set; }
		[JsonProperty("ngShow")]
		public string NgShow { get; set; }
		[JsonProperty("ngFocus")]
		public string NgFocus { get; set; }
		[JsonProperty("max")]
		public long Max { get; set; }
		[JsonProperty("min")]
		public long Min { get; set; }
	}
}
