/*
 * Groups child schemas into tab or accordion sections. Callers create it with a ContainerType and
 * then call AddSchemaInContainer once per section. Each call builds a new SchemaTab or
 * SchemaAcordion, fills it with the given schemas and appends it to containers in call order.
 * Property and description are empty strings, and type carries the container kind's enum name.
 */
using System;
using System.Collections.Generic;
using VALRITO.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;
using Newtonsoft.Json;
using VALRITO.Libraries.Models.Generic.AutoFields.Types;
using VALRITO.Libraries.Models.Generic.AutoFields.Containers.Interfaces;

namespace VALRITO.Libraries.Models.Generic.AutoFields.Schemas
{
    public class SchemaContainers : Schema
    {
        public override string property { get; set; }

        public override string type { get => Enum.GetName(typeof(ContainerType), containerType); set => throw new NotImplementedException(); }
       
        [JsonIgnore]
        public ContainerType containerType { get; set; }

        public override string description { get; set; }

        public List<ISchemaContainer> containers { get; set; }

        /// <summary>
        /// Wraps the single schema in a one-item list and passes it to the list overload, so both
        /// overloads build sections the same way.
        /// </summary>
        public void AddSchemaInContainer(string containerId, string containerName, ISchema schema)
        {
            var schemaList = new List<ISchema>();
            schemaList.Add(schema);
            
            AddSchemaInContainer(containerId, containerName, schemaList);
        }

        /// <summary>
        /// Every call appends a new section, even when containerId is already in use; sections with
        /// the same id are not merged.
        /// </summary>
        public void AddSchemaInContainer(string containerId, string containerName, List<ISchema> schemas)
        {
            ISchemaContainer schemaContainer = null;
            
            if (containerType == ContainerType.tab)
            {
                var tabSchema = new SchemaTab(containerId, containerName);
                tabSchema.schema.AddRange(schemas);

                schemaContainer = tabSchema;
            }
            else if (containerType == ContainerType.accordion)
            {
                var acordionSchema = new SchemaAcordion(containerId, containerName);
                acordionSchema.schema.AddRange(schemas);

                schemaContainer = acordionSchema;
            }
            else
            {
                // Any ContainerType other than tab or accordion throws here, and nothing is added.
                throw new Exception("Missing Container Type In Schema Containers AddSchemaInContainer method!");
            }

            if (schemaContainer != null)
            {
                containers.Add(schemaContainer);
            }
        }

        public SchemaContainers(ContainerType fieldType)
        {
            property = "";
            containerType = fieldType;
            description = "";
            containers = new List<ISchemaContainer>();
        }
    }
}
