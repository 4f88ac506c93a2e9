/*
 * Select field schema whose options come from the list string; fieldType starts as select. The
 * constructor does not set attr or msgs, so they stay null unless a caller or a subclass such as
 * SchemaSelectAttr assigns them.
 */
using System;
using VALRITO.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;
using Newtonsoft.Json;
using VALRITO.Libraries.Models.Generic.AutoFields.Messages.Interfaces;
using VALRITO.Libraries.Models.Generic.AutoFields.Attributes.Interfaces;
using VALRITO.Libraries.Models.Generic.AutoFields.Containers.Interfaces;
using VALRITO.Libraries.Models.Generic.AutoFields.Types;

namespace VALRITO.Libraries.Models.Generic.AutoFields.Schemas
{
    public class SchemaSelect : Schema
    {
        public IAttribute attr { get; set; }

        public IMessage msgs { get; set; }

        public override string property { get; set; }

        public override string type { get => Enum.GetName(typeof(FieldType), fieldType); set => throw new NotImplementedException(); }

        [JsonIgnore]
        public FieldType fieldType { get; set; }

        public string label { get; set; }

        public override string description { get; set; }
        /// <summary>
        /// Stored and emitted as given; nothing here parses or checks it.
        /// </summary>
        public string list { get; set; }

        public SchemaSelect(string property, string label, string description, string list)
        {
            this.property = property;
            this.fieldType = FieldType.select;
            this.label = label;
            this.description = description;
            this.list = list;
        }
    }
}
