/*
 * Repeating group schema: it holds the child schemas for one repeated entry, a label and
 * description, and a modelTemplate string built from an example object. fieldType is fixed to
 * repeat, so type reads "repeat".
 */
using VALRITO.Models.Generic.AutoFields.Attributes.Interfaces;
using VALRITO.Models.Generic.AutoFields.Schemas.Interfaces;
using VALRITO.Models.Generic.AutoFields.Types;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace VALRITO.Models.Generic.AutoFields.Schemas
{
    public class SchemaRepeat : Schema
    {
        /// <summary>
        /// The schema list is kept by reference, so later changes to the caller's list show in this
        /// schema; a null modelTemplate serializes to the text null.
        /// </summary>
        public SchemaRepeat(string property, string label, string description, List<ISchema> schema, object modelTemplate)
        {
            this.property = property;
            fieldType = FieldType.repeat;
            this.label = label;
            this.description = description;
            // Double quotes become single quotes, so {"a":"b"} is stored as {'a':'b'}; the first
            // Replace escapes apostrophes already present so they stay inside their strings.
            this.modelTemplate = JsonConvert.SerializeObject(modelTemplate).Replace("'", "\\'").Replace('"', '\'');
            this.schema = schema;
        }

        public override string property { get; set; }
        public override string type
        {
            get { return Enum.GetName(typeof(FieldType), fieldType); }
            set { throw new NotImplementedException(); }
        }
        [JsonIgnore]
        public FieldType fieldType { get; set; }
        public string label { get; set; }
        public override string description { get; set; }
        public string modelTemplate { get; set; }
        public List<ISchema> schema { get; set; }
    }
}
