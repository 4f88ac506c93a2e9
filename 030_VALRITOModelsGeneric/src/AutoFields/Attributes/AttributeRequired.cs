/*
 * Form field attribute with a required flag and an empty ngFocus; AttributeRequiredMaxMin builds
 * on it.
 */
using VALRITO.Models.Generic.AutoFields.Attributes.Interfaces;
using Newtonsoft.Json;

namespace VALRITO.Models.Generic.AutoFields.Attributes
{
  public class AttributeRequired : IAttribute
  {
    public AttributeRequired()
    {
      NgFocus = ""; //Disable item highlighter in auto fields
    }

    /// <summary>
    /// False until set after construction.
    /// </summary>
    [JsonProperty("required")]
    public bool Required { get; set; }

    [JsonProperty("ngFocus")]
    public string NgFocus { get; set; }
  }
}
