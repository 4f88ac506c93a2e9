/*
 * Repeat schema with one extra attribute under attr; every other field, including the quoted
 * modelTemplate, comes from the SchemaRepeat constructor.
 */
using System.Collections.Generic;
using VALRITO.Libraries.Models.Generic.AutoFields.Attributes.Interfaces;
using VALRITO.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;

namespace VALRITO.Libraries.Models.Generic.AutoFields.Schemas
{
    public class SchemaRepeatAttr : SchemaRepeat
    {
        public IAttribute attr { get; set; }

        public SchemaRepeatAttr(string property, string label, string description, List<ISchema> schema, object modelTemplate, IAttribute attr) : base(property, label, description, schema, modelTemplate)
        {
            this.attr = attr;
        }
    }
}
