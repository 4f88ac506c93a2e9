/*
 * Adds placeholder text to the attribute-and-message input. The base constructor runs first and
 * sets property, type, label, description, attr and msgs; placeholder is then stored as given.
 */
using VALRITO.Libraries.Models.Generic.AutoFields.Attributes.Interfaces;
using VALRITO.Libraries.Models.Generic.AutoFields.Messages.Interfaces;
using VALRITO.Libraries.Models.Generic.AutoFields.Types;

namespace VALRITO.Libraries.Models.Generic.AutoFields.Schemas
{
    public class SchemaInputPlaceholderAttrMsgs : SchemaInputAttrMsgs
    {
        public string placeholder { get; set; }

        public SchemaInputPlaceholderAttrMsgs(string property, FieldType fieldType, string label, string description, string placeholder, IAttribute attr, IMessage msgs) : base(property, fieldType, label, description, attr, msgs)
        {
            this.placeholder = placeholder;
        }
    }
}
