/*
 * Accordion container node that groups child schemas under a display name; SchemaContainers builds
 * one per section when its container type is accordion.
 */
using System;
using System.Collections.Generic;
using VALRITO.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;
using Newtonsoft.Json;
using VALRITO.Libraries.Models.Generic.AutoFields.Types;
using VALRITO.Libraries.Models.Generic.AutoFields.Containers.Interfaces;

namespace VALRITO.Libraries.Models.Generic.AutoFields.Schemas
{
    public class SchemaAcordion : Schema, ISchemaContainer
    {
        public override string property { get; set; }

        /// <summary>
        /// The constructor fixes this to accordion; it is left out of JSON, and type carries its
        /// name instead.
        /// </summary>
        [JsonIgnore]
        public ContainerType fieldType { get; private set; }

        /// <summary>
        /// Yields the enum member's name, which here is "accordion".
        /// </summary>
        public override string type { get => Enum.GetName(typeof(ContainerType), fieldType); set => throw new NotImplementedException(); }
        public override string description { get; set; }

        public string name { get; set; }

        public List<ISchema> schema { get; set; }

        public SchemaAcordion(string property, string name)
        {
            this.property = property;
            this.name = name;
            fieldType = ContainerType.accordion;
            description = description;
            // Starts empty; callers such as SchemaContainers.AddSchemaInContainer fill it with
            // AddRange after construction.
            schema = new List<ISchema>();
        }
    }
}
