/*
 * Attribute that makes a field required according to a checkbox, with an empty focus expression.
 */
using Newtonsoft.Json;

namespace VALRITO.Libraries.Models.Generic.AutoFields.Attributes
{
	public class AttributeRequiredOnCheckbox : Interfaces.IAttribute
	{
		public AttributeRequiredOnCheckbox(string checkbox, bool invertCheckboxValue = false)
		{
			NgFocus = "";
			// Inverting prefixes "!", giving "!$data.x" instead of "$data.x", so the field is
			// required while the checkbox is unset.
			if (invertCheckboxValue)
				NgRequired = "!$data." + checkbox;
			else
				NgRequired = "$data." + checkbox;
		}

		[JsonProperty("ngRequired")]
		public string NgRequired { get; set; }
		[JsonProperty("ngFocus")]
		public string NgFocus { get; set; }
	}
}
