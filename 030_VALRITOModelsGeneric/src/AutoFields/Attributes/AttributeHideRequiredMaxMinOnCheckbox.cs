using VALRITO.Models.Generic.AutoFields.Attributes.Interfaces;
using Newtonsoft.Json;

namespace VALRITO.Models.Generic.AutoFields.Attributes
{
  public class AttributeHideRequiredMaxMinOnCheckbox : IAttribute
  {
    /// <example>new VALRITO.Models.Generic.AutoFields.Attributes.AttributeHideRequiredMaxMinOnCheckbox("@type.checkbox", 0, 0)</example>
    public AttributeHideRequiredMaxMinOnCheckbox(string checkbox, long max, long min)
    {
      // An empty ngFocus disables the item highlighter, as in AttributeRequired.
      NgFocus = "";
      // Required and hidden follow the same checkbox inversely, e.g. "!$data.enabled" and "$data.enabled".
      // Max and Min are stored exactly as passed.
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
