/*
 * Form field attribute whose ngShow compares a select field with one, two or three values joined
 * by ||, and whose ngRequired repeats that string.
 */
using VALRITO.Models.Generic.AutoFields.Attributes.Interfaces;
using Newtonsoft.Json;

namespace VALRITO.Models.Generic.AutoFields.Attributes
{
  public class AttrShowRequiredMaxMinOnSelect : IAttribute
  {
    /// <example>new VALRITO.Models.Generic.AutoFields.Attributes.AttrShowRequiredMaxMinOnSelect("@type.select", "'test'")</example>
    public AttrShowRequiredMaxMinOnSelect(string select, string selectValue)
    {
      // For example, ("type", "'a'") gives "$data.type == 'a'". Values are inserted verbatim, so
      // string values need their own quotes.
      NgShow = "$data." + select + " == " + selectValue;
      NgRequired = NgShow;
    }

    /// <example>new VALRITO.Models.Generic.AutoFields.Attributes.AttrShowRequiredMaxMinOnSelect("@type.select", "'test'", "'test2'")</example>
    public AttrShowRequiredMaxMinOnSelect(string select, string selectValue1, string selectValue2)
    {
      // Two values give "$data.type == 'a' || $data.type == 'b'".
      NgShow = "$data." + select + " == " + selectValue1 + " || $data." + select + " == " + selectValue2;
      NgRequired = NgShow;
    }

    /// <example>new VALRITO.Models.Generic.AutoFields.Attributes.AttrShowRequiredMaxMinOnSelect("@type.select", "'test'", "'test2'", "'test3'")</example>
    public AttrShowRequiredMaxMinOnSelect(string select, string selectValue1, string selectValue2, string selectValue3)
    {
      // Three values chain three comparisons; more values need another overload.
      NgShow = "$data." + select + " == " + selectValue1 + " || $data." + select + " == " + selectValue2 +
               " || $data." + select + " == " + selectValue3;
      NgRequired = NgShow;
    }

    [JsonProperty("ngRequired")]
    public string NgRequired { get; set; }

    [JsonProperty("ngShow")]
    public string NgShow { get; set; }

    /// <summary>
    /// No constructor sets NgFocus, Max or Min, so they serialize as null, 0 and 0 unless assigned
    /// later.
    /// </summary>
    [JsonProperty("ngFocus")]
    public string NgFocus { get; set; }

    [JsonProperty("max")]
    public long Max { get; set; }

    [JsonProperty("min")]
    public long Min { get; set; }
  }
}
