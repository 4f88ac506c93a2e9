/*
 * Attribute that shows a field and requires it while a select property matches one to three
 * values; it has no focus, max or min keys.
 */
using Newtonsoft.Json;

namespace VALRITO.Libraries.Models.Generic.AutoFields.Attributes
{
	public class AttributeShowRequiredOnSelect : Interfaces.IAttribute
	{
		public AttributeShowRequiredOnSelect(string select, string selectValue)
		{
			NgShow = "$data." + select + " == " + selectValue;
			// Required uses the same expression as show, so the field is required exactly while it
			// is shown; "s" and "1" give "$data.s == 1".
			NgRequired = NgShow;
		}
		public AttributeShowRequiredOnSelect(string select, string selectValue1, string selectValue2)
		{
			NgShow = "$data." + select + " == " + selectValue1 + " || $data." + select + " == " + selectValue2;
			NgRequired = NgShow;
		}
		public AttributeShowRequiredOnSelect(string select, string selectValue1, string selectValue2, string selectValue3)
		{
			NgShow = "$data." + select + " == " + selectValue1 + " || $data." + select + " == " + selectValue2 + " || $data." + select + " == " + selectValue3;
			NgRequired = NgShow;
		}

		[JsonProperty("ngShow")]
		public string NgShow { get; set; }
		[JsonProperty("ngRequired")]
		public string NgRequired { get; set; }
	}
}
