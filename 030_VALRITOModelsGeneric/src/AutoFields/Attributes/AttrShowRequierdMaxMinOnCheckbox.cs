/*
 * Holds attribute values for a field linked to a checkbox, with the max and min bounds stored
 * without any check between them.
 */
namespace VALRITO.Models.Generic.AutoFields.Attributes
{
    using System;

    /// <summary>
    /// Passing true turns any use of this class into a compile error rather than a warning.
    /// </summary>
    [Obsolete("AttributeRequierd is deprecated, use AttributeRequired instead", true)]
    public class AttrShowRequierdMaxMinOnCheckbox : Interfaces.IAttribute
    {
        public AttrShowRequierdMaxMinOnCheckbox(string checkbox, long max, long min)
        {
            this.ngFocus = "";     
            // ngRequired and ngShow get the same expression, so for checkbox "agree" both read
            // "$data.agree".
            this.ngRequired = $"$data.{checkbox}";
            this.ngShow = $"$data.{checkbox}";
            this.max = max;
            this.min = min;
        }
        public string ngRequired { get; set; }
        public string ngShow { get; set; }
        public string ngFocus { get; set; }
        public long max { get; set; }
        public long min { get; set; }
    }
}
