/*
 * Holds attribute values that tie a field's required and shown states to one checkbox property,
 * and leaves ngFocus empty.
 */
namespace VALRITO.Models.Generic.AutoFields.Attributes
{
    using System;

    
    /// <summary>
    /// Passing true makes every reference to this class a compile error.
    /// </summary>
    [Obsolete("AttrShowRequierdOnCheckbox is deprecated, use AttrShowRequiredOnCheckbox instead", true)]
    public class AttrShowRequierdOnCheckbox : Interfaces.IAttribute
    {
        public AttrShowRequierdOnCheckbox(string checkbox)
        {  
            this.ngFocus = "";     
            this.ngRequired = $"$data.{checkbox}";
            this.ngShow = $"$data.{checkbox}";
        }
        public string ngRequired { get; set; }
        public string ngShow { get; set; }
        public string ngFocus { get; set; }          
    }
}
