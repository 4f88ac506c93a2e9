/*
 * Repeat schema that also carries an attribute object; everything else, including the
 * modelTemplate conversion, runs in the SchemaRepeat constructor before attr is set.
 */
using System.Collections.Generic;
using VALRITO.Models.Generic.AutoFields.Attributes.Interfaces;
using VALRITO.Models.Generic.AutoFields.Schemas.Interfaces;
using VALRITO.Models.Generic.AutoFields.Types;

namespace VALRITO.Models.Generic.AutoFields.Schemas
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
