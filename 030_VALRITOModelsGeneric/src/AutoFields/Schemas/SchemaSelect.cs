/*
 * Select field schema: the constructor fixes fieldType to select and stores label, description and
 * list, where list is a single string rather than a collection.
 */
using VALRITO.Models.Generic.AutoFields.Messages.Interfaces;
using VALRITO.Models.Generic.AutoFields.Schemas.Interfaces;
using VALRITO.Models.Generic.AutoFields.Types;
using Newtonsoft.Json;
using System;

namespace VALRITO.Models.Generic.AutoFields.Schemas
{
    public class SchemaSelect : Schema
    {
        public SchemaSelect(string property, string label, string description, string list)
        {
            this.property = property;
            fieldType = FieldType.select;
            this.label = label;
            this.description = description;
            this.list = list;
        }

        /// <summary>
        /// attr and msgs are not set by the constructor, so they stay null until assigned.
        /// </summary>
        public Attributes.Interfaces.IAttribute attr { get; set; }
        public IMessage msgs { get; set; }
        public override string property { get; set; }
        public override string type
        {
            // Reads "select"; assigning it throws NotImplementedException.
            get { return Enum.GetName(typeof(FieldType), fieldType); }
            set { throw new NotImplementedException(); }
        }
        public override string description { get; set; }

        [JsonIgnore]
        public FieldType fieldType { get; set; }
        public string label { get; set; }
        public string list { get; set; }
    }
}
