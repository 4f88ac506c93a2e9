/*
 * Generic input field schema: unlike the checkbox and select schemas, the caller picks the
 * FieldType, which type then reports by enum name; the attribute and message variants build on it.
 */
using VALRITO.Models.Generic.AutoFields.Schemas.Interfaces;
using VALRITO.Models.Generic.AutoFields.Types;
using Newtonsoft.Json;
using System;

namespace VALRITO.Models.Generic.AutoFields.Schemas
{
    public class SchemaInput : Schema
    {
        public SchemaInput(string property, FieldType fieldType, string label,string description)
        {
            this.property = property;
            this.fieldType = fieldType;
            this.label = label;
            this.description = description;
        }

        public override string property { get; set; }
        public override string type
        {
            // Assigning type throws NotImplementedException; change fieldType instead.
            get { return Enum.GetName(typeof(FieldType), fieldType); }
            set { throw new NotImplementedException(); }
        }

        [JsonIgnore()]
        public FieldType fieldType { get; set; }
        public string label { get; set; }

        public override string description { get; set; }
    }
}
