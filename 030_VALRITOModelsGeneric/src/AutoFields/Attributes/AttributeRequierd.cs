/*
 * Holds a required flag and an empty ngFocus, and a subclass adds int max and min bounds; both
 * types are marked obsolete as errors.
 */
namespace VALRITO.Models.Generic.AutoFields.Attributes
{
    using System;

    [Obsolete("AttributeRequierd is deprecated, use AttributeRequired instead",true)]
    public class AttributeRequierd : Interfaces.IAttribute
    {
        public AttributeRequierd()
        {
            this.ngFocus = "";
        }

        /// <summary>
        /// The constructor does not set this, so it stays false until assigned.
        /// </summary>
        public bool required { get; set; }
        public string ngFocus { get; set; }
    }


    [Obsolete("AttributeRequierdMaxMin is deprecated, use AttributeRequiredMaxMin instead", true)]
    public class AttributeRequierdMaxMin : AttributeRequierd
    {
        public int max { get; set; }
        public int min { get; set; }
    }
}
