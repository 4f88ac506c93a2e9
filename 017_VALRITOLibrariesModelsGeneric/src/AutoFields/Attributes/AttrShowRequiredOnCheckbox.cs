/*
 * Attribute set that shows a field and makes it required while the named $data checkbox is set,
 * with an empty focus expression.
 */
using Newtonsoft.Json;

namespace VALRITO.Libraries.Models.Generic.AutoFields.Attributes
{
	public class AttrShowRequiredOnCheckbox : Interfaces.IAttribute
	{
		public AttrShowRequiredOnCheckbox(string checkbox)
		{
			NgFocus = "";
			NgRequired = "$data." + checkbox;
			NgShow = "$data." + checkbox;
		}

		[JsonProperty("ngRequired")]
		public string NgRequired { get; set; }
		[JsonProperty("ngShow")]
		public string NgShow { get; set; }
		[JsonProperty("ngFocus")]
		public string NgFocus { get; set; }
	}
}
