/*
 * Adds a placeholder string to the attribute-and-message input schema; every other argument goes
 * straight to the SchemaInputAttrMsgs constructor, so the field type stays caller-chosen.
 */
using VALRITO.Models.Generic.AutoFields.Attributes.Interfaces;
using VALRITO.Models.Generic.AutoFields.Messages.Interfaces;
using VALRITO.Models.Generic.AutoFields.Types;

namespace VALRITO.Models.Generic.AutoFields.Schemas
{
    public class SchemaInputPlaceholderAttrMsgs :SchemaInputAttrMsgs
    {
        public SchemaInputPlaceholderAttrMsgs(string property, FieldType fieldType, string label, string description, string placeholder, IAttribute attr, IMessage msgs) : base(property, fieldType, label,description, attr, msgs)
        {
            this.placeholder = placeholder;
        }

        public string placeholder { get; set; }
    }
}
