/*
 * Form field attribute carrying only ngShow, set to the checkbox path; for example, "advanced"
 * gives "$data.advanced".
 */
using VALRITO.Models.Generic.AutoFields.Attributes.Interfaces;
using Newtonsoft.Json;

namespace VALRITO.Models.Generic.AutoFields.Attributes
{
  public class AttributeShowOnCheckbox : IAttribute
  {
    /// <example>VALRITO.Models.Generic.AutoFields.Attributes.AttributeShowOnCheckbox("@type.checkbox")</example>
    public AttributeShowOnCheckbox(string checkbox)
    {
      NgShow = "$data." + checkbox;
    }

    [JsonProperty("ngShow")]
    public string NgShow { get; set; }
  }
}
