/*
 * Form field attribute whose ngShow and ngRequired share one checkbox expression, optionally
 * negated, with an empty ngFocus.
 */
using VALRITO.Models.Generic.AutoFields.Attributes.Interfaces;
using Newtonsoft.Json;

namespace VALRITO.Models.Generic.AutoFields.Attributes
{
  public class AttributeShowRequiredOnCheckbox : IAttribute
  {
    /// <example>VALRITO.Models.Generic.AutoFields.Attributes.AttributeShowRequiredOnCheckbox("@type.checkbox")</example>
    public AttributeShowRequiredOnCheckbox(string checkbox, bool invertCheckboxValue = false)
    {
      NgFocus = "";

      // For example, checkbox "manual" with invert true gives "!$data.manual"; otherwise it gives
      // "$data.manual".
      if (invertCheckboxValue)
        NgShow = "!$data." + checkbox;
      else
        NgShow = "$data." + checkbox;

      // Copied after the branch so that required always matches visibility, negation included.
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
