/*
 * Input schema where the caller supplies both the attribute and message objects; both are stored
 * as given and serialize under their property names, attr and msgs.
 */
using VALRITO.Models.Generic.AutoFields.Attributes.Interfaces;
using VALRITO.Models.Generic.AutoFields.Messages.Interfaces;
using VALRITO.Models.Generic.AutoFields.Types;

namespace VALRITO.Models.Generic.AutoFields.Schemas
{
    public class SchemaInputAttrMsgs : SchemaInput
    {
        public SchemaInputAttrMsgs(string property, FieldType fieldType, string lable,string description, IAttribute attr, IMessage msgs) : base(property, fieldType, lable, description) {
            this.attr = attr;
            this.msgs = msgs;
        }

        public IAttribute attr { get; set; }
        public IMessage msgs { get; set; }
    }
}
