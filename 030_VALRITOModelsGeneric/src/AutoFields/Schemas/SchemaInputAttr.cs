/*
 * Input schema with an attribute object and a message object, serialized under "attr" and "msgs"
 * through JsonProperty, the same keys SchemaInputAttrMsgs gets from its property names.
 */
using VALRITO.Models.Generic.AutoFields.Attributes.Interfaces;
using VALRITO.Models.Generic.AutoFields.Messages.Interfaces;
using VALRITO.Models.Generic.AutoFields.Types;
using Newtonsoft.Json;
using System;

namespace VALRITO.Models.Generic.AutoFields.Schemas
{
    public class SchemaInputAttr : SchemaInput
    {
        public SchemaInputAttr(string property, FieldType fieldType, string lable, string description, IAttribute attribute) : base(property, fieldType, lable, description)
        {
            Attribute = attribute;
            // Message can only be set here, since its setter is private.
            Message = new Messages.Interfaces.IMessage();
        }

        [JsonProperty("attr")]
        public IAttribute Attribute { get; set; }
        [JsonProperty("msgs")]
        public IMessage Message { get; private set; }
    }
}
