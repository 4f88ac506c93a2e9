/*
 * Tab container node that holds child schemas under a display name; SchemaContainers creates one
 * per section when its container type is tab.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System;
using VALRITO.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;
using VALRITO.Libraries.Models.Generic.AutoFields.Containers.Interfaces;
using VALRITO.Libraries.Models.Generic.AutoFields.Types;

namespace VALRITO.Libraries.Models.Generic.AutoFields.Schemas
{
    public class SchemaTab : Schema, ISchemaContainer
    {
        public override string property { get; set; }

        /// <summary>
        /// The constructor sets this to tab and it is hidden from JSON; type emits its name, "tab",
        /// instead.
        /// </summary>
        [JsonIgnore]
        public ContainerType fieldType { get; private set; }

        public override string type { get => Enum.GetName(typeof(ContainerType), fieldType); set => throw new NotImplementedException(); }
        public override string description { get; set; }

        public string name { get; set; }

        public List<ISchema> schema { get; set; }

        public SchemaTab(string property, string name)
        {
            this.property = property;
            this.name = name;
            fieldType = ContainerType.tab;
            description = description;
            // Starts empty, so callers can AddRange child schemas right after construction.
            schema = new List<ISchema>();
        }
    }
}
