/*
 * Tab container for a form schema, built the same way as the accordion one: a property id, a
 * display name and a child schema list that starts empty; SchemaContainers creates it when set to
 * tab.
 */
using VALRITO.Libraries.Models.Generic.AutoFields.Containers.Interfaces;
using VALRITO.Models.Generic.AutoFields.Schemas.Interfaces;
using VALRITO.Models.Generic.AutoFields.Types;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace VALRITO.Models.Generic.AutoFields.Schemas
{
    public class SchemaTab : Schema, ISchemaContainer
    {
        [JsonIgnore]
        public ContainerType fieldType { get; private set; }

        public SchemaTab(string property, string name)
        {
            this.property = property;
            this.name = name;
            fieldType = ContainerType.tab;
            this.description = description;
            schema = new List<ISchema>();
        }

        public override string property { get; set; }
        /// <summary>
        /// Reads "tab" from the private fieldType, which JSON skips; assigning type throws
        /// NotImplementedException.
        /// </summary>
        public override string type
        {
            get { return Enum.GetName(typeof(ContainerType), fieldType); }
            set { throw new NotImplementedException(); }
        }
        public override string description { get; set; }

        public string name { get; set; }
        public List<ISchema> schema { get; set; }
    }
}
