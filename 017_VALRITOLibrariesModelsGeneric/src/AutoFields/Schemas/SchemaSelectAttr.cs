/*
 * Select schema built with an attribute; it sets the inherited attr after the base constructor
 * runs and leaves msgs null.
 */
using VALRITO.Libraries.Models.Generic.AutoFields.Attributes.Interfaces;

namespace VALRITO.Libraries.Models.Generic.AutoFields.Schemas
{
    public class SchemaSelectAttr : SchemaSelect
    {
        public SchemaSelectAttr(string property, string label, string description, string list, IAttribute attr) : base(property, label, description, list)
        {
            this.attr = attr;
        }
    }
}
