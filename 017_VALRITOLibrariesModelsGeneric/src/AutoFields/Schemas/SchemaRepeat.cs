/*
 * Repeating field schema: a list of child schemas plus a template for each new item, stored as a
 * single-quoted JSON string.
 */
using VALRITO.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;
using VALRITO.Libraries.Models.Generic.AutoFields.Types;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace VALRITO.Libraries.Models.Generic.AutoFields.Schemas
{
    public class SchemaRepeat : Schema
    {
        public override string property { get; set; }

        public override string type { get => Enum.GetName(typeof(FieldType), fieldType); set => throw new NotImplementedException(); }

        [JsonIgnore]
        public FieldType fieldType { get; set; }

        public string label { get; set; }

        public override string description { get; set; }

        public string modelTemplate { get; set; }

        public List<ISchema> schema { get; set; }

        public SchemaRepeat(string property, string label, string description, List<ISchema> schema, object modelTemplate)
        {
            this.property = property;
            this.fieldType = FieldType.repeat;
            this.label = label;
            this.description = description;
            // Existing single quotes are escaped before double quotes are turned into single ones,
            // so only the original quotes get escapes: {"a":"it's"} becomes {'a':'it\'s'}. A null
            // template becomes the text null.
            this.modelTemplate = JsonConvert.SerializeObject(modelTemplate).Replace("'", "\\'").Replace('"', '\'');
            // Keeps a reference to the caller's list, so later changes to that list show up here.
            this.schema = schema;
        }
    }
}
