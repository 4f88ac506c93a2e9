/*
 * Form field attribute whose ngShow compares a select field with one, two or three values joined
 * by ||, with ngRequired set to the same string. It has no ngFocus.
 */
using VALRITO.Models.Generic.AutoFields.Attributes.Interfaces;
using Newtonsoft.Json;

namespace VALRITO.Models.Generic.AutoFields.Attributes
{
  public class AttributeShowRequiredOnSelect : IAttribute
  {
    /// <example>VALRITO.Models.Generic.AutoFields.Attributes.AttributeShowRequiredOnSelect("@type.select", "'test'")</example>
    public AttributeShowRequiredOnSelect(string select, string selectValue)
    {
      // For example, ("kind", "'sql'") gives "$data.kind == 'sql'" for both keys; values are
      // inserted verbatim.
      NgShow = "$data." + select + " == " + selectValue;
      NgRequired = NgShow;
    }

    /// <example>VALRITO.Models.Generic.AutoFields.Attributes.AttributeShowRequiredOnSelect("@type.select", "'test'", "'test2'")</example>
    public AttributeShowRequiredOnSelect(string select, string selectValue1, string selectValue2)
    {
      // Two values give "$data.kind == 'a' || $data.kind == 'b'".
      NgShow = "$data." + select + " == " + selectValue1 + " || $data." + select + " == " + selectValue2;
      NgRequired = NgShow;
    }

    /// <example>VALRITO.Models.Generic.AutoFields.Attributes.AttributeShowRequiredOnSelect("@type.select", "'test'", "'test2'", "'test3'")</example>
    public AttributeShowRequiredOnSelect(string select, string selectValue1, string selectValue2, string selectValue3)
    {
      // Three values chain three comparisons; more values need another overload.
      NgShow = "$data." + select + " == " + selectValue1 + " || $data." + select + " == " + selectValue2 +
               " || $data." + select + " == " + selectValue3;
      NgRequired = NgShow;
    }

    [JsonProperty("ngShow")]
    public string NgShow { get; set; }

    [JsonProperty("ngRequired")]
    public string NgRequired { get; set; }
  }
}
