/*
 * Attribute that hides a field when a select property equals any of one to three given values.
 */
using Newtonsoft.Json;

namespace VALRITO.Libraries.Models.Generic.AutoFields.Attributes
{
	public class AttributeHideOnSelect : Interfaces.IAttribute
	{
		public AttributeHideOnSelect(string select, string selectValue)
		{
			NgHide = "$data." + select + " == " + selectValue;
		}
		public AttributeHideOnSelect(string select, string selectValue1, string selectValue2)
		{
			// Each value gets its own equality test, joined by ||: "type" with "a" and "b" gives
			// "$data.type == a || $data.type == b".
			NgHide = "$data." + select + " == " + selectValue1 + " || $data." + select + " == " + selectValue2;
		}
		public AttributeHideOnSelect(string select, string selectValue1, string selectValue2, string selectValue3)
		{
			NgHide = "$data." + select + " == " + selectValue1 + " || $data." + select + " == " + selectValue2 + " || $data." + select + " == " + selectValue3;
		}

		[JsonProperty("ngHide")]
		public string NgHide { get; set; }
	}
}
