/*
 * Attribute that shows a field only while the named $data checkbox is set.
 */
using Newtonsoft.Json;

namespace VALRITO.Libraries.Models.Generic.AutoFields.Attributes
{
	public class AttributeShowOnCheckbox : Interfaces.IAttribute
	{
		public AttributeShowOnCheckbox(string checkbox)
		{
			NgShow = "$data." + checkbox;
		}

		[JsonProperty("ngShow")]
		public string NgShow { get; set; }
	}
}
