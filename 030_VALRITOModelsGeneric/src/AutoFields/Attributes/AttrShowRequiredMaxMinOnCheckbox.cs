/*
 * Form field attribute whose ngShow and ngRequired are both the checkbox path, with max and min
 * bounds and an empty ngFocus.
 */
using VALRITO.Models.Generic.AutoFields.Attributes.Interfaces;
using Newtonsoft.Json;

namespace VALRITO.Models.Generic.AutoFields.Attributes
{
  public class AttrShowRequiredMaxMinOnCheckbox : IAttribute
  {
    public AttrShowRequiredMaxMinOnCheckbox(string checkbox, long max, long min)
    {
      NgFocus = "";
      // For example, checkbox "enabled" gives "$data.enabled" for both; max and min are stored as
      // passed.
      NgRequired = "$data." + checkbox;
      NgShow = "$data." + checkbox;
      Max = max;
      Min = min;
    }

    [JsonProperty("ngRequired")]
    public string NgRequired { get; set; }

    [JsonProperty("ngShow")]
    public string NgShow { get; set; }

    [JsonProperty("ngFocus")]
    public string NgFocus { get; set; }

    [JsonProperty("max")]
    public long Max { get; set; }

    [JsonProperty("min")]
    public long Min { get; set; }
  }
}
