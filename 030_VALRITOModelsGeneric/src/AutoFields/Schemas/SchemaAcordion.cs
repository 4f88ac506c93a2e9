/*
 * Accordion container for a form schema: it holds a property id, a display name and its own list
 * of child schemas, and SchemaContainers builds one for each AddSchemaInContainer call when set to
 * accordion.
 */
using VALRITO.Libraries.Models.Generic.AutoFields.Containers.Interfaces;
using VALRITO.Models.Generic.AutoFields.Schemas.Interfaces;
using VALRITO.Models.Generic.AutoFields.Types;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace VALRITO.Models.Generic.AutoFields.Schemas
{
    public class SchemaAcordion : Schema, ISchemaContainer
    {
        /// <summary>
        /// Kept out of JSON; type exposes it as text instead.
        /// </summary>
        [JsonIgnore()]
        public ContainerType fieldType { get; private set; }

        public SchemaAcordion(string property, string name)
        {
            this.property = property;
            this.name = name;
            fieldType = ContainerType.accordion;
            this.description = description;
            schema = new List<ISchema>();
        }

        public override string property { get; set; }
        /// <summary>
        /// Reads as the enum name, so JSON carries "accordion"; assigning it throws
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
