/*
 * Adds max and min bounds to AttributeRequired; both stay 0 unless set.
 */
using Newtonsoft.Json;

namespace VALRITO.Models.Generic.AutoFields.Attributes
{
  public class AttributeRequiredMaxMin : AttributeRequired
  {
    [JsonProperty("max")]
    public long Max { get; set; }

    [JsonProperty("min")]
    public long Min { get; set; }
  }
}
