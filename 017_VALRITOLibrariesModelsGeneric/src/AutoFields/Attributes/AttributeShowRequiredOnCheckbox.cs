/*
 * Attribute that shows and requires a field together, keyed on a checkbox, optionally negated with
 * "!".
 */
using Newtonsoft.Json;

namespace VALRITO.Libraries.Models.Generic.AutoFields.Attributes
{
	public class AttributeShowRequiredOnCheckbox : Interfaces.IAttribute
	{
		public AttributeShowRequiredOnCheckbox(string checkbox, bool invertCheckboxValue = false)
		{
			NgFocus = "";
			if (invertCheckboxValue)
				NgShow = "!$data." + checkbox;
			else
				NgShow = "$data." + checkbox;

			// Copying the show expression keeps the field required exactly while it is visible.
			NgRequired = NgShow;
		}

		[JsonProperty("ngShow")]
		public string NgShow { get; set; }
		[JsonProperty("ngRequired")]
		public string NgRequired { get; set; }
		[JsonProperty("ngFocus")]
		public string NgFocus { get; set; }
	}
}
