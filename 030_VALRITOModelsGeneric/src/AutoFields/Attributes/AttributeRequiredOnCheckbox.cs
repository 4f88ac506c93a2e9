/*
 * Form field attribute whose ngRequired is a checkbox path, optionally negated, with an empty
 * ngFocus.
 */
using VALRITO.Models.Generic.AutoFields.Attributes.Interfaces;
using Newtonsoft.Json;

namespace VALRITO.Models.Generic.AutoFields.Attributes
{
  public class AttributeRequiredOnCheckbox : IAttribute
  {
    /// <example>VALRITO.Models.Generic.AutoFields.Attributes.AttributeRequiredOnCheckbox("@type.checkbox")</example>
    public AttributeRequiredOnCheckbox(string checkbox, bool invertCheckboxValue = false)
    {
      NgFocus = "";

      // For example, checkbox "skip" gives "!$data.skip" when inverted and "$data.skip" by
      // default.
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
