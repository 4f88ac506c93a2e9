/*
 * Input schema that adds one attribute under the JSON key attr and a message object under the key
 * msgs.
 */
using VALRITO.Libraries.Models.Generic.AutoFields.Attributes.Interfaces;
using Newtonsoft.Json;
using VALRITO.Libraries.Models.Generic.AutoFields.Types;
using VALRITO.Libraries.Models.Generic.AutoFields.Messages.Interfaces;

namespace VALRITO.Libraries.Models.Generic.AutoFields.Schemas
{
    public class SchemaInputAttr : SchemaInput
    {
        [JsonProperty("attr")]
        public IAttribute Attribute { get; set; }

        [JsonProperty("msgs")]
        public IMessage Message { get; private set; }

        public SchemaInputAttr(string property, FieldType fieldType, string label, string description, IAttribute attribute) : base(property, fieldType, label, description)
        {
            Attribute = attribute;
            // Always set to an empty IMessage, which serializes as {}; the private setter keeps
            // callers from replacing it.
            Message = new IMessage();
        }
    }
}
