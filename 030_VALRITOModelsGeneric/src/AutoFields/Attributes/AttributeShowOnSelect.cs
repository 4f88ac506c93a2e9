/*
 * Form field attribute whose only key, ngShow, compares a select field with one, two or three
 * values joined by ||.
 */
using VALRITO.Models.Generic.AutoFields.Attributes.Interfaces;
using Newtonsoft.Json;

namespace VALRITO.Models.Generic.AutoFields.Attributes
{
  public class AttributeShowOnSelect : IAttribute
  {
    /// <example>VALRITO.Models.Generic.AutoFields.Attributes.AttributeShowOnSelect("@type.select", "'test'")</example>
    public AttributeShowOnSelect(string select, string selectValue)
    {
      // For example, ("mode", "'x'") gives "$data.mode == 'x'". Values are inserted verbatim, so
      // quoting is up to the caller.
      NgShow = "$data." + select + " == " + selectValue;
    }

    /// <example>VALRITO.Models.Generic.AutoFields.Attributes.AttributeShowOnSelect("@type.select", "'test'", "'test2'")</example>
    public AttributeShowOnSelect(string select, string selectValue1, string selectValue2)
    {
      // Two values give "$data.mode == 'x' || $data.mode == 'y'".
      NgShow = "$data." + select + " == " + selectValue1 + " || $data." + select + " == " + selectValue2;
    }

    /// <example>VALRITO.Models.Generic.AutoFields.Attributes.AttributeShowOnSelect("@type.select", "'test'", "'test2'", "'test3'")</example>
    public AttributeShowOnSelect(string select, string selectValue1, string selectValue2, string selectValue3)
    {
      // Three values chain three comparisons; more values need another overload.
      NgShow = "$data." + select + " == " + selectValue1 + " || $data." + select + " == " + selectValue2 +
               " || $data." + select + " == " + selectValue3;
    }

    [JsonProperty("ngShow")]
    public string NgShow { get; set; }
  }
}
