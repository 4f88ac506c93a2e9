using VALRITO.Libraries.Models.Generic.AutoFields.Types;
using Newtonsoft.Json;
using System;

namespace VALRITO.Libraries.Models.Generic.AutoFields.Schemas
{
    /// <summary>
    /// Code editor field schema with a label, a description and a mode string; the constructor sets
    /// fieldType to codemirror, and that name is emitted as type.
    /// </summary>
    public class SchemaCodemirror : Schema
    {
        public override string property { get; set; }

        public override string type { get => Enum.GetName(typeof(FieldType), fieldType); set => throw new NotImplementedException(); }

        [JsonIgnore]
        public FieldType fieldType { get; set; }
        
        public string label { get; set; }

        public override string description { get; set; }

        /// <summary>
        /// Passed into JSON unchanged; nothing here checks it against a set of modes.
        /// </summary>
        public string mode { get; set; }

        public SchemaCodemirror(string property, string label, string description, string mode)
        {
            this.property = property;
            this.fieldType = FieldType.codemirror;
            this.label = label;
            this.description = description;
            this.mode = mode;
        }
    }
}
