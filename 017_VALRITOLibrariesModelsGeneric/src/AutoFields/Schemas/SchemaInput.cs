/*
 * General input field schema whose field type is chosen by the caller, so one class covers any
 * FieldType; subclasses add attributes, messages and placeholders.
 */
using VALRITO.Libraries.Models.Generic.AutoFields.Types;
using Newtonsoft.Json;
using System;

namespace VALRITO.Libraries.Models.Generic.AutoFields.Schemas
{
    public class SchemaInput : Schema
    {
        public override string property { get; set; }

        /// <summary>
        /// Emits the name of the caller's enum member; for example, FieldType.select gives
        /// "select".
        /// </summary>
        public override string type { get => Enum.GetName(typeof(FieldType), fieldType); set => throw new NotImplementedException(); }

        [JsonIgnore]
        public FieldType fieldType { get; set; }

        public string label { get; set; }

        public override string description { get; set; }

        public SchemaInput(string property, FieldType fieldType, string label, string description)
        {
            this.property = property;
            this.fieldType = fieldType;
            this.label = label;
            this.description = description;
        }
    }
}
