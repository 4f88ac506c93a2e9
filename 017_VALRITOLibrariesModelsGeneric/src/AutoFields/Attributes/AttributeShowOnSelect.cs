/*
 * Attribute that shows a field while a select property equals any of one to three values.
 */
using Newtonsoft.Json;

namespace VALRITO.Libraries.Models.Generic.AutoFields.Attributes
{
	public class AttributeShowOnSelect : Interfaces.IAttribute
	{
		public AttributeShowOnSelect(string select, string selectValue)
		{
			NgShow = "$data." + select + " == " + selectValue;
		}
		public AttributeShowOnSelect(string select, string selectValue1, string selectValue2)
		{
			// The values are inserted unquoted and joined with ||: "kind", "2" and "3" give
			// "$data.kind == 2 || $data.kind == 3".
			NgShow = "$data." + select + " == " + selectValue1 + " || $data." + select + " == " + selectValue2;
		}
		public AttributeShowOnSelect(string select, string selectValue1, string selectValue2, string selectValue3)
		{
			NgShow = "$data." + select + " == " + selectValue1 + " || $data." + select + " == " + selectValue2 + " || $data." + select + " == " + selectValue3;
		}

		[JsonProperty("ngShow")]
		public string NgShow { get; set; }
	}
}
