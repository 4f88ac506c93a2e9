/*
 * Input schema that also carries an attribute and a message object, serialized under the property
 * names attr and msgs; both are stored as given, including null.
 */
using VALRITO.Libraries.Models.Generic.AutoFields.Attributes.Interfaces;
using VALRITO.Libraries.Models.Generic.AutoFields.Messages.Interfaces;
using VALRITO.Libraries.Models.Generic.AutoFields.Types;

namespace VALRITO.Libraries.Models.Generic.AutoFields.Schemas
{
    public class  SchemaInputAttrMsgs : SchemaInput
    {
        public IAttribute attr { get; set; }

        public IMessage msgs { get; set; }

        public SchemaInputAttrMsgs(string property, FieldType fieldType, string label, string description, IAttribute attr, IMessage msgs) : base(property, fieldType, label, description)
        {
            this.attr = attr;
            this.msgs = msgs;
        }
    }
}
