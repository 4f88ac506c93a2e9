/*
 * Attribute that is serialized to JSON under the key ngHide and holds an expression pointing at a
 * checkbox property on $data.
 */
using VALRITO.Libraries.Models.Generic.AutoFields.Attributes.Interfaces;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Models.Generic.AutoFields.Attributes
{
    public class AttributeHideOnCheckbox : IAttribute
    {
        public AttributeHideOnCheckbox(string checkbox)
        {
            // The name is joined as given, so "enabled" yields "$data.enabled".
            NgHide = "$data." + checkbox;
        }
        
        [JsonProperty("ngHide")]
        public string NgHide { get; set; }
    }
}
