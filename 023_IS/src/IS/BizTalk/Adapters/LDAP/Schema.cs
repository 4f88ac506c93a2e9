/*
 * Runs a batch of schema queries, each described by one XML element, and records the answers in a
 * response entity. Execute walks the Operations elements, creates an Operation record for each and
 * dispatches GetAllClasses, GetAllMandatoryAttributes or GetAllOptionalAttributes. Each query
 * turns schema classes, or the attributes of one named class, into DirectoryEntry records in
 * SearchResult, with their flags and identifiers as name/value Property pairs. A failure marks the
 * record Failed, stores the messages and rethrows, which ends the batch.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Xml.Linq;
using VALRITO.LDAPAdapter.Common.ActiveDirectory;
using IS.BizTalk.Adapters.LDAP.Response;
using ResponseEntity = IS.BizTalk.Adapters.LDAP.Response.Entity;

namespace IS.BizTalk.Adapters.LDAP
{
    public class Schema : LDAPHelper
    {
        /// <summary>
        /// Each child element is one query, run in document order. When this is null, Execute does
        /// nothing.
        /// </summary>
        public XElement Operations { get; set; }

        public void Execute(ResponseEntity entity, ActiveDirectoryHelper adHelper)
        {
            if (Operations != null)
            {
                int executionSequenceNumber = 0;
                foreach (XElement operationXElement in Operations.Elements()) // For each activity
                {
                    // The record is made before the try so the catch and finally blocks can write
                    // the status and duration into it.
                    Operation operationResponse = CreateOperationRecord(entity, executionSequenceNumber, operationXElement);
                    System.Diagnostics.Stopwatch stopwatch = System.Diagnostics.Stopwatch.StartNew();

                    try
                    {
                        // Shared by both attribute queries, which read it from the required
                        // "className" attribute.
                        string className;
                        switch (operationXElement.Name.ToString())
                        {
                            case "GetAllClasses":
                                GetAllClasses(adHelper, operationResponse);
                                operationResponse.ReturnStatus = ReturnStatusEnum.Success;
                                break;
                            case "GetAllMandatoryAttributes":
                                className = XElementHelper.Attribute(operationXElement, "className", true);
                                GetAllProperties(className, adHelper, operationResponse, SCHEMA_PROPERTIES_ENUM.Mandatory);
                                // The count is taken from the entries just collected into
                                // SearchResult.
                                operationResponse.RecordsFoundCount = operationResponse.SearchResult.DirectoryEntries.Entries.Count();
                                operationResponse.ReturnStatus = ReturnStatusEnum.Success;
                                break;
                            case "GetAllOptionalAttributes":
                                className = XElementHelper.Attribute(operationXElement, "className", true);
                                GetAllProperties(className, adHelper, operationResponse, SCHEMA_PROPERTIES_ENUM.Optional);
                                operationResponse.RecordsFoundCount = operationResponse.SearchResult.DirectoryEntries.Entries.Count();
                                operationResponse.ReturnStatus = ReturnStatusEnum.Success;
                                break;
                            default:
                                operationResponse.ReturnStatus = ReturnStatusEnum.Failed;
                                throw new NotImplementedException(string.Format("Schema Batch operation failed. Invalid operation provided. Operation '{0}' is not recognized and cannot be executed.", operationXElement.Name));
                        }
                    }
                    catch (Exception e)
                    {
                        operationResponse.ReturnStatus = ReturnStatusEnum.Failed;
                        // Assignment replaces any earlier message, while the extended text below
                        // is appended. Ampersands are escaped there, so "a&b" becomes "a&amp;b".
                        operationResponse.ExceptionMessage = e.Message;
                        operationResponse.ExceptionMessageExtended += e.ToString().Replace(e.Message, "").Replace("&", "&amp;");

                        throw;
                    }
                    finally
                    {
                        stopwatch.Stop();
                        operationResponse.ExecutionDuration = stopwatch.ElapsedMilliseconds;
                        // The sequence number advances in finally, on failure too, but a failure
                        // rethrows and leaves the loop.
                        executionSequenceNumber++;
                    }

                }

            }
        }

        /// <summary>
        /// Reads the schema, asks for the mandatory or optional attributes of className, and adds
        /// one entry per attribute with a zero-based index. Boolean flags become "True" or "False".
        /// Description and Oid are left out when empty. Returns the number of entries added.
        /// </summary>
        private int GetAllProperties(string className, ActiveDirectoryHelper adHelper, Operation operation, SCHEMA_PROPERTIES_ENUM propertiesToReturn)
        {
            System.DirectoryServices.ActiveDirectory.ActiveDirectorySchemaPropertyCollection properties = adHelper.GetActiveDirectorySchemaProperties(adHelper.GetActiveDirectorySchema(), propertiesToReturn, className);
            int resultCounter = 0;

            operation.SearchResult = new SearchResult();
            foreach (System.DirectoryServices.ActiveDirectory.ActiveDirectorySchemaProperty adSchemaProperty in properties)
            {
                DirectoryEntry directoryEntity = new DirectoryEntry();
                // The entry is added to the result first and filled in afterwards.
                operation.SearchResult.DirectoryEntries.Add(directoryEntity);
                directoryEntity.Name = adSchemaProperty.Name;
                directoryEntity.index = resultCounter;

                if (String.IsNullOrEmpty(adSchemaProperty.Description) == false)
                    directoryEntity.Properties.Add(new Property { name = "Description", value = adSchemaProperty.Description });

                directoryEntity.Properties.Add(new Property { name = "IsDefunct", value = adSchemaProperty.IsDefunct.ToString() });
                directoryEntity.Properties.Add(new Property { name = "IsIndexed", value = adSchemaProperty.IsIndexed.ToString() });
                directoryEntity.Properties.Add(new Property { name = "IsInAnr", value = adSchemaProperty.IsInAnr.ToString() });
                directoryEntity.Properties.Add(new Property { name = "IsIndexedOverContainer", value = adSchemaProperty.IsIndexedOverContainer.ToString() });
                directoryEntity.Properties.Add(new Property { name = "IsInGlobalCatalog", value = adSchemaProperty.IsInGlobalCatalog.ToString() });
                directoryEntity.Properties.Add(new Property { name = "IsOnTombstonedObject", value = adSchemaProperty.IsOnTombstonedObject.ToString() });
                directoryEntity.Properties.Add(new Property { name = "IsSingleValued", value = adSchemaProperty.IsSingleValued.ToString() });
                directoryEntity.Properties.Add(new Property { name = "IsTupleIndexed", value = adSchemaProperty.IsTupleIndexed.ToString() });
                // When Oid is empty, the Oid property is left out, as Description is.
                if (String.IsNullOrEmpty(adSchemaProperty.Oid) == false)
                    directoryEntity.Properties.Add(new Property { name = "Oid", value = adSchemaProperty.Oid.ToString() });
                directoryEntity.Properties.Add(new Property { name = "SchemaGuid", value = adSchemaProperty.SchemaGuid.ToString() });
                // Stores the syntax as its ActiveDirectorySyntax member name rather than its
                // number.
                directoryEntity.Properties.Add(new Property { name = "Syntax", value = System.Enum.GetName(typeof(System.DirectoryServices.ActiveDirectory.ActiveDirectorySyntax), adSchemaProperty.Syntax) });

                resultCounter++;

                // Each schema property is disposed once its values have been copied into the
                // response.
                adSchemaProperty.Dispose();
            }

            return resultCounter;
        }

        /// <summary>
        /// Lists every schema class as an entry with its name, the SchemaClassName of its directory
        /// entry, Description when present, IsDefunct, Oid and SchemaGuid. The count is set from
        /// the collection before the loop.
        /// </summary>
        private void GetAllClasses(ActiveDirectoryHelper adHelper, Operation operationResponse)
        {
            System.DirectoryServices.ActiveDirectory.ReadOnlyActiveDirectorySchemaClassCollection schemaClasses = adHelper.GetAllSchemaClasses();
            int resultCounter = 0;

            if (schemaClasses != null)
            {
                operationResponse.SearchResult = new SearchResult();
                operationResponse.RecordsFoundCount = schemaClasses.Count;
            }

            foreach (System.DirectoryServices.ActiveDirectory.ActiveDirectorySchemaClass adSchemaClass in schemaClasses)
            {
                DirectoryEntry directoryEntity = new DirectoryEntry();
                operationResponse.SearchResult.DirectoryEntries.Add(directoryEntity);

                // Opens the class's directory entry only to read its SchemaClassName.
                System.DirectoryServices.DirectoryEntry directoryEntry = adSchemaClass.GetDirectoryEntry();
                directoryEntity.SchemaClassName = directoryEntry.SchemaClassName;
                directoryEntity.Name = adSchemaClass.Name;
                directoryEntity.index = resultCounter;

                if (String.IsNullOrEmpty(adSchemaClass.Description) == false)
                    directoryEntity.Properties.Add(new Property { name = "Description", value = adSchemaClass.Description });

                directoryEntity.Properties.Add(new Property { name = "IsDefunct", value = adSchemaClass.IsDefunct.ToString() });
                directoryEntity.Properties.Add(new Property { name = "Oid", value = adSchemaClass.Oid });
                // The "D" format writes the GUID as 32 hex digits in hyphenated groups.
                directoryEntity.Properties.Add(new Property { name = "SchemaGuid", value = adSchemaClass.SchemaGuid.ToString("D") });

                resultCounter++;

                // Each schema class is disposed once its values have been copied.
                adSchemaClass.Dispose();
            }
        }
    }
}
