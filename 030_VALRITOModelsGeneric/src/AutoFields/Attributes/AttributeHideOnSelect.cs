/*
 * Form field attribute whose only key, ngHide, compares a select field with one, two or three
 * values joined by ||.
 */
using VALRITO.Models.Generic.AutoFields.Attributes.Interfaces;
using Newtonsoft.Json;

namespace VALRITO.Models.Generic.AutoFields.Attributes
{
  public class AttributeHideOnSelect : IAttribute
  {
    /// <example>VALRITO.Models.Generic.AutoFields.Attributes.AttributeHideOnSelect("@type.select", "'test'")</example>
    public AttributeHideOnSelect(string select, string selectValue)
    {
      // For example, ("mode", "'x'") gives "$data.mode == 'x'". Values are inserted verbatim, so
      // quoting is up to the caller.
      NgHide = "$data." + select + " == " + selectValue;
    }

    /// <example>VALRITO.Models.Generic.AutoFields.Attributes.AttributeHideOnSelect("@type.select", "'test'", "'test2'")</example>
    public AttributeHideOnSelect(string select, string selectValue1, string selectValue2)
    {
      // Two values give "$data.mode == 'x' || $data.mode == 'y'".
      NgHide = "$data." + select + " == " + selectValue1 + " || $data." + select + " == " + selectValue2;
    }

    /// <example>VALRITO.Models.Generic.AutoFields.Attributes.AttributeHideOnSelect("@type.select", "'test'", "'test2'", "'test3'")</example>
    public AttributeHideOnSelect(string select, string selectValue1, string selectValue2, string selectValue3)
    {
      // Three values chain three comparisons; more values need another overload.
      NgHide = "$data." + select + " == " + selectValue1 + " || $data." + select + " == " + selectValue2 +
               " || $data." + select + " == " + selectValue3;
    }

    [JsonProperty("ngHide")]
    public string NgHide { get; set; }
  }
}
