/*
 * Attribute set that shows a field, and requires it, while a select property equals one of one to
 * three values; the required expression reuses the show expression.
 */
using Newtonsoft.Json;

namespace VALRITO.Libraries.Models.Generic.AutoFields.Attributes
{
	public class AttrShowRequiredMaxMinOnSelect : Interfaces.IAttribute
	{
		public AttrShowRequiredMaxMinOnSelect(string select, string selectValue)
		{
			NgShow = "$data." + select + " == " + selectValue;
			NgRequired = NgShow;
		}
		public AttrShowRequiredMaxMinOnSelect(string select, string selectValue1, string selectValue2)
		{
			// Values are inserted unquoted and joined with ||, so select "mode" with "1" and "2"
			// gives "$data.mode == 1 || $data.mode == 2"; NgFocus, Max and Min are not set here
			// and stay null and 0.
			NgShow = "$data." + select + " == " + selectValue1 + " || $data." + select + " == " + selectValue2;
			NgRequired = NgShow;
		}
		public AttrShowRequiredMaxMinOnSelect(string select, string selectValue1, string selectValue2, string selectValue3)
		{
			NgShow = "$data." + select + " == " + selectValue1 + " || $data." + select + " == " + selectValue2 + " || $data." + select + " == " + selectValue3;
			NgRequired = NgShow;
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
