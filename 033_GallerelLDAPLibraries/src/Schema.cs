/*
 * Reports directory schema information per operation element: all schema classes, or the mandatory
 * or optional attributes of one named class. Execute follows the same pattern as the OU batch: a
 * record per element with a running index, dispatch by element name, timing, and on failure the
 * record is marked Failed and the exception rethrown, ending the batch. Each handler fills a
 * SearchResult with one response entry per schema object, carrying its name, its position and its
 * descriptive flags as string-valued properties. The schema data itself comes from
 * ActiveDirectoryHelper calls.
 */
using Gallerel.LDAP.Libraries.Common;
using Gallerel.LDAP.Libraries.Response;
using System;
using System.Diagnostics;
using System.DirectoryServices.ActiveDirectory;
using System.Linq;
using System.Xml.Linq;

namespace Gallerel.LDAP.Libraries
{
    public class Schema : LDAPHelper
    {
        public XElement Operations { get; set; }

        public void Execute(Gallerel.LDAP.Libraries.Response.Entity entity, ActiveDirectoryHelper adHelper)
        {
            if (Operations != null)
            {
                int operationIndex = 0;

                foreach (var operationXElement in Operations.Elements())
                {
                    var operationResponse = CreateOperationRecord(entity, operationIndex, operationXElement);

                    var stopWatch = Stopwatch.StartNew();

                    try
                    {
                        switch (operationXElement.Name.ToString())
                        {
                            case "GetAllClasses":
                                GetAllClasses(adHelper, operationResponse);
                                // Handlers here do not set a status themselves, so success is set
                                // after each returns.
                                operationResponse.ReturnStatus = ReturnStatusEnum.Success;
                                break;
                            case "GetAllMandatoryAttributes":
                                // The class whose attributes are listed is read from the className
                                // attribute of the operation element.
                                string className = XElementHelper.Attribute(operationXElement, "className", true);

                                GetAllProperties(className, adHelper, operationResponse, SCHEMA_PROPERTIES_ENUM.Mandatory);

                                // The count of entries just added; it equals the value
                                // GetAllProperties returns, which is not used.
                                operationResponse.RecordsFoundCount = operationResponse.SearchResult.DirectoryEntries.Entries.Count();

                                operationResponse.ReturnStatus = ReturnStatusEnum.Success;
                                break;
                            case "GetAllOptionalAttributes":
                                string className2 = XElementHelper.Attribute(operationXElement, "className", true);
                                GetAllProperties(className2, adHelper, operationResponse, SCHEMA_PROPERTIES_ENUM.Optional);

                                operationResponse.RecordsFoundCount = operationResponse.SearchResult.DirectoryEntries.Entries.Count();


                                operationResponse.ReturnStatus = ReturnStatusEnum.Success;
                                break;
                            default:
                                // Unknown names are marked Failed directly; the catch below sets
                                // the same status.
                                operationResponse.ReturnStatus = ReturnStatusEnum.Failed;
                                throw new NotImplementedException(
                                    string.Format(
                                        "Schema Batch operation failed. Invalid operation provided. Operation '{0}' is not recognized and cannot be executed.",
                                        operationXElement.Name));
                        }
                    }
                    catch (Exception e)
                    {
                        operationResponse.ReturnStatus = ReturnStatusEnum.Failed;
                        // Unlike the OU batch, the message replaces any earlier text rather than
                        // being appended, while the extended text is still appended.
                        operationResponse.ExceptionMessage = e.Message;
                        operationResponse.ExceptionMessageExtended += e.ToString().Replace(e.Message, "").Replace(@"&", @"&amp;");
                        throw;
                    }
                    finally
                    {
                        stopWatch.Stop();
                        operationResponse.ExecutionDuration = stopWatch.ElapsedMilliseconds;
                        // The index advances in finally, but a failure rethrows out of the loop,
                        // so only completed operations are followed by another.
                        operationIndex++;
                    }
                }
            }
        }

        /// <summary>
        /// Lists the mandatory or optional attributes of one schema class as response entries
        /// numbered from 0, and returns how many were added.
        /// </summary>
        private int GetAllProperties(string className, ActiveDirectoryHelper adHelper, Response.Operation operation, SCHEMA_PROPERTIES_ENUM propertiesToReturn)
        {
            var schema = adHelper.GetActiveDirectorySchema();

            var properties = adHelper.GetActiveDirectorySchemaProperties(schema, propertiesToReturn, className);

            var index = 0;

            operation.SearchResult = new SearchResult();

            foreach (ActiveDirectorySchemaProperty property in properties)
            {
                // This is the response DirectoryEntry, with Name, index and Properties, not a
                // directory-services object.
                DirectoryEntry directoryEntry = new DirectoryEntry();

                // The entry is added before it is filled; the list holds the same object, so the
                // assignments below still show up in the result.
                operation.SearchResult.DirectoryEntries.Add(directoryEntry);

                directoryEntry.Name = property.Name;
                directoryEntry.index = index;

                if (!string.IsNullOrEmpty(property.Description))
                    directoryEntry.Properties.Add(new Property() { name = "Description", value = property.Description });

                // Boolean flags are stored as their ToString form, "True" or "False".
                directoryEntry.Properties.Add(new Property() { name = "IsDefunct", value = property.IsDefunct.ToString() });
                directoryEntry.Properties.Add(new Property() { name = "IsIndexed", value = property.IsIndexed.ToString() });
                directoryEntry.Properties.Add(new Property() { name = "IsInAnr", value = property.IsInAnr.ToString() });
                directoryEntry.Properties.Add(new Property() { name = "IsIndexedOverContainer", value = property.IsIndexedOverContainer.ToString() });
                directoryEntry.Properties.Add(new Property() { name = "IsInGlobalCatalog", value = property.IsInGlobalCatalog.ToString() });
                directoryEntry.Properties.Add(new Property() { name = "IsOnTombstonedObject", value = property.IsOnTombstonedObject.ToString() });
                directoryEntry.Properties.Add(new Property() { name = "IsSingleValued", value = property.IsSingleValued.ToString() });
                directoryEntry.Properties.Add(new Property() { name = "IsTupleIndexed", value = property.IsTupleIndexed.ToString() });

                // With no Oid the Oid property is left out, as Description is.
                if (!string.IsNullOrEmpty(property.Oid))
                    directoryEntry.Properties.Add(new Property() { name = "Oid", value = property.Oid.ToString() });

                directoryEntry.Properties.Add(new Property() { name = "SchemaGuid", value = property.SchemaGuid.ToString() });
                // The syntax is stored as its enum member name; Enum.GetName returns null for a
                // value with no named member.
                directoryEntry.Properties.Add(new Property() { name = "Syntax", value = Enum.GetName(typeof(ActiveDirectorySyntax), property.Syntax) });

                index++;

                // Each schema property is disposed once its values are copied into the response
                // entry.
                property.Dispose();
            }

            return index;
        }

        /// <summary>
        /// Lists every schema class as a response entry with its object's schema class name, name,
        /// index, description when present, defunct flag, Oid and schema GUID.
        /// </summary>
        private void GetAllClasses(ActiveDirectoryHelper adHelper, Gallerel.LDAP.Libraries.Response.Operation operationResponse)
        {
            var schemaClasses = adHelper.GetAllSchemaClasses();

            int index = 0;

            // SearchResult and the found count are only set when the helper returned a collection.
            if (schemaClasses is object)
            {
                operationResponse.SearchResult = new SearchResult();
                operationResponse.RecordsFoundCount = schemaClasses.Count;
            }

            foreach (ActiveDirectorySchemaClass schemaClass in schemaClasses)
            {
                var directoryEntry =
                    new Libraries.Response.DirectoryEntry();

                operationResponse.SearchResult.DirectoryEntries.Add(directoryEntry);

                // The class's underlying directory entry is opened only to read its
                // SchemaClassName.
                var entry = schemaClass.GetDirectoryEntry();

                directoryEntry.SchemaClassName = entry.SchemaClassName;

                directoryEntry.Name = schemaClass.Name;
                directoryEntry.index = index;

                if (!string.IsNullOrEmpty(schemaClass.Description))
                    directoryEntry.Properties.Add(new Property() { name = "Description", value = schemaClass.Description });

                directoryEntry.Properties.Add(new Property() { name = "IsDefunct", value = schemaClass.IsDefunct.ToString() });
                // Unlike attribute listings, Oid is always added here, even when empty.
                directoryEntry.Properties.Add(new Property() { name = "Oid", value = schemaClass.Oid });
                // Format "D" writes the GUID as 32 hex digits in hyphen-separated groups without
                // braces.
                directoryEntry.Properties.Add(new Property() { name = "SchemaGuid", value = schemaClass.SchemaGuid.ToString("D") });

                index++;

                // Each schema class is disposed once its values have been copied.
                schemaClass.Dispose();
            }
        }
    }
}
