/*
 * Select schema that takes an attribute object as a constructor argument and stores it in its own
 * attr property.
 */
namespace VALRITO.Models.Generic.AutoFields.Schemas
{
    public class SchemaSelectAttr : SchemaSelect
    {
        public Attributes.Interfaces.IAttribute attr { get; set; }
        public SchemaSelectAttr(string property, string label, string description, string list, Attributes.Interfaces.IAttribute attr) : base(property, label, description, list)
        {
            this.attr = attr;
        }
    }
}
