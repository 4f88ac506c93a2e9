/*
 * Form field attribute that sets ngShow and ngRequired to the same checkbox path and writes an
 * empty ngFocus.
 */
using VALRITO.Models.Generic.AutoFields.Attributes.Interfaces;
using Newtonsoft.Json;

namespace VALRITO.Models.Generic.AutoFields.Attributes
{
  public class AttrShowRequiredOnCheckbox : IAttribute
  {
    /// <example>VALRITO.Models.Generic.AutoFields.Attributes.AttrShowRequiredOnCheckbox("@type.checkbox")</example>
    public AttrShowRequiredOnCheckbox(string checkbox)
    {
      NgFocus = "";
      // For example, checkbox "active" gives "$data.active" for both keys.
      NgRequired = "$data." + checkbox;
      NgShow = "$data." + checkbox;
    }

    [JsonProperty("ngRequired")]
    public string NgRequired { get; set; }

    [JsonProperty("ngShow")]
    public string NgShow { get; set; }

    [JsonProperty("ngFocus")]
    public string NgFocus { get; set; }
  }
}
