using Newtonsoft.Json;

namespace VALRITO.Libraries.Models.Generic.AutoFields.Attributes
{
	/// <summary>
	/// Checkbox drives hide, required and focus; max and min are emitted as given.
	/// </summary>
	public class AttributeHideRequiredMaxMinOnCheckbox : Interfaces.IAttribute
	{
		public AttributeHideRequiredMaxMinOnCheckbox(string checkbox, long max, long min)
		{
			NgFocus = "";
			// Required is the negation of the hide expression, so the field is required exactly while
			// it is visible.
			NgRequired = "!$data." + checkbox;
			NgHide = "$data." + checkbox;
			Max = max;
			Min = min;
		}

		[JsonProperty("ngRequired")]
		public string NgRequired { get; set; }
		[JsonProperty("ngHide")]
		public string NgHide { get; set; }
		[JsonProperty("ngFocus")]
		public string NgFocus { get; set; }
		[JsonProperty("max")]
		public long Max { get; set; }
		[JsonProperty("min")]
		public long Min { get; set; }
	}
}
