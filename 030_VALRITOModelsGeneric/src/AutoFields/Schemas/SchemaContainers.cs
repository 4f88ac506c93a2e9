/*
 * Groups child schemas into tabs or accordion sections, depending on the ContainerType passed to
 * the constructor. Each AddSchemaInContainer call wraps the given schemas in a new SchemaTab or
 * SchemaAcordion and appends it to containers, so two calls with the same id add two containers
 * rather than merging. The group itself has an empty property and description, and type reports
 * the container kind's enum name.
 */
using VALRITO.Libraries.Models.Generic.AutoFields.Containers.Interfaces;
using VALRITO.Models.Generic.AutoFields.Schemas.Interfaces;
using VALRITO.Models.Generic.AutoFields.Types;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace VALRITO.Models.Generic.AutoFields.Schemas
{
    public class SchemaContainers : Schema
    {


        [JsonIgnore]
        public ContainerType containerType { get; set; }

        public SchemaContainers(ContainerType fieldType)
        {
            property = "";
            containerType = fieldType;
            description = "";
            containers = new List<ISchemaContainer>();
        }

        public override string property { get; set; }
        public override string type
        {
            get { return Enum.GetName(typeof(ContainerType), containerType); }
            set { throw new NotImplementedException(); }
        }
        public override string description { get; set; }

        public List<ISchemaContainer> containers { get; set; }


        /// <summary>
        /// Wraps the one schema in a single-item list and defers to the list overload.
        /// </summary>
        public void AddSchemaInContainer(string containerId, string containerName, ISchema schema)
        {
            List<ISchema> schemas = new List<ISchema>();
            schemas.Add(schema);
            AddSchemaInContainer(containerId, containerName, schemas);
        }

        /// <summary>
        /// Example: with containerType tab, adding id "t1", name "General" and two schemas appends
        /// one SchemaTab holding both; the items are copied into the tab's own list, not the list
        /// object.
        /// </summary>
        public void AddSchemaInContainer(string containerId, string containerName, List<ISchema> schemas)
        {
            ISchemaContainer newContainer = null;
            if (containerType == ContainerType.tab)
            {
                SchemaTab tab = new SchemaTab(containerId, containerName);
                tab.schema.AddRange(schemas);
                newContainer = tab;
            }
            else if (containerType == ContainerType.accordion)
            {
                SchemaAcordion acordion = new SchemaAcordion(containerId, containerName);
                acordion.schema.AddRange(schemas);
                newContainer = acordion;
            }
            else
            {
                throw new Exception("Missing Container Type In Schema Containers AddSchemaInContainer method!");
            }

            if (newContainer != null)
            {
                containers.Add(newContainer);
            }

        }
    }
}
