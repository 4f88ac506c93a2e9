/*
 * Checkbox field schema whose constructor fixes fieldType to checkbox, so type reads "checkbox";
 * it carries a label and description next to the property key.
 */
using VALRITO.Models.Generic.AutoFields.Schemas.Interfaces;
using VALRITO.Models.Generic.AutoFields.Types;
using Newtonsoft.Json;
using System;

namespace VALRITO.Models.Generic.AutoFields.Schemas
{
    public class SchemaCheckbox : Schema
    {
        public SchemaCheckbox(string property, string label,string description)
        {
            this.property = property;
            fieldType = FieldType.checkbox;
            this.label = label;
            this.description = description;
        }

        public override string property { get; set; }
        /// <summary>
        /// Derived from fieldType through Enum.GetName; assigning it throws
        /// NotImplementedException.
        /// </summary>
        public override string type
        {
            get { return Enum.GetName(typeof(FieldType), fieldType); }
            set { throw new NotImplementedException(); }
        }
        public override string description { get; set; }

        /// <summary>
        /// Hidden from JSON; type carries it as text instead.
        /// </summary>
        [JsonIgnore]
        public FieldType fieldType { get; set; }
        public string label { get; set; }
    }
}
