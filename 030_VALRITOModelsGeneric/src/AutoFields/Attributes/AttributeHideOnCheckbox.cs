/*
 * Form field attribute carrying only ngHide, set to the checkbox path; for example, "isLocal"
 * gives "$data.isLocal".
 */
using VALRITO.Models.Generic.AutoFields.Attributes.Interfaces;
using Newtonsoft.Json;

namespace VALRITO.Models.Generic.AutoFields.Attributes
{
  public class AttributeHideOnCheckbox : IAttribute
  {
    /// <example>VALRITO.Models.Generic.AutoFields.Attributes.AttributeHideOnCheckbox("@type.checkbox")</example>
    public AttributeHideOnCheckbox(string checkbox)
    {
      NgHide = "$data." + checkbox;
    }

    [JsonProperty("ngHide")]
    public string NgHide { get; set; }
  }
}
