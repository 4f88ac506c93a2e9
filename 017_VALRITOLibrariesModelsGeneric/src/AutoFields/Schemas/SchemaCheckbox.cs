/*
 * Checkbox field schema that binds a property and shows a label and description; fieldType starts
 * as checkbox.
 */
using VALRITO.Libraries.Models.Generic.AutoFields.Types;
using Newtonsoft.Json;
using System;

namespace VALRITO.Libraries.Models.Generic.AutoFields.Schemas
{
    public class SchemaCheckbox : Schema
    {
        public override string property { get; set; }
        /// <summary>
        /// Written to JSON in place of fieldType as the enum member's name, so FieldType.checkbox
        /// becomes "checkbox".
        /// </summary>
        public override string type { get => Enum.GetName(typeof(FieldType), fieldType); set => throw new NotImplementedException(); }

        [JsonIgnore]
        public FieldType fieldType { get; set; }

        public string label { get; set; }

        public override string description { get; set; }

        public SchemaCheckbox(string property, string label, string description)
        {
            this.property = property;
            this.fieldType = FieldType.checkbox;
            this.label = label;
            this.description = description;
        }
    }
}
