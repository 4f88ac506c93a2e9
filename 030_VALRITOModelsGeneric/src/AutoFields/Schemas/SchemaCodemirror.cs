/*
 * Code-editor field schema: the constructor fixes fieldType to codemirror and stores a label, a
 * description and a caller-supplied mode string as given.
 */
using VALRITO.Models.Generic.AutoFields.Schemas.Interfaces;
using VALRITO.Models.Generic.AutoFields.Types;
using Newtonsoft.Json;
using System;

namespace VALRITO.Models.Generic.AutoFields.Schemas
{
    public class SchemaCodemirror : Schema
    {
        public SchemaCodemirror(string property, string label, string description,string mode)
        {
            this.property = property;
            fieldType = FieldType.codemirror;
            this.label = label;
            this.description = description;
            this.mode = mode;
        }

        public override string property { get; set; }
        /// <summary>
        /// Serializes as the enum name "codemirror" because fieldType itself is kept out of JSON;
        /// setting it throws NotImplementedException.
        /// </summary>
        public override string type
        {
            get { return Enum.GetName(typeof(FieldType), fieldType); }
            set { throw new NotImplementedException(); }
        }
        public override string description { get; set; }

        [JsonIgnore]
        public FieldType fieldType { get; set; }
        public string label { get; set; }
        public string mode { get; set; }
    }
}
