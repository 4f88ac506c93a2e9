/*
 * Runs a batch of organizational-unit operations, each described by one XML element, against a
 * directory through ActiveDirectoryHelper and records how each went in a response entity. Execute
 * walks the Operations elements in order, creates an Operation record for each, sends it by
 * element name to the Select, Create, Update, Delete, Rename or MoveTo handler, and times it.
 * Every handler starts with the same FindOUs search driven by the shared With settings and copies
 * the matches into SearchResult. Select stops there; the others then act on each match and copy
 * the resulting entries into OperationResult. An empty search goes to EvaluateExpectedMatchCount,
 * and any exception marks the operation Failed and is rethrown, which ends the batch.
 */
using VALRITO.LDAPAdapter.Common.ActiveDirectory;
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using IS.BizTalk.Adapters.LDAP.Response;
using System.Diagnostics;
using ResponseEntity = IS.BizTalk.Adapters.LDAP.Response.Entity;
using System.Linq;

namespace IS.BizTalk.Adapters.LDAP
{
    public class OrganizationalUnit : LDAPHelper
    {
        /// <summary>
        /// Search settings shared by every operation in the batch: filter, scope, size limit,
        /// expected match count, return properties and CN. The handlers read it without a null
        /// check, so it must be set before Execute runs any operation.
        /// </summary>
        public With With { get; set; }
        /// <summary>
        /// Each child element is one operation, run in document order. When this is null, Execute
        /// does nothing and the entity gets no operation records.
        /// </summary>
        public XElement Operations { get; set; }

        public void Execute(ResponseEntity entity, ActiveDirectoryHelper adHelper)
        {
            if (Operations != null)
            {
                // Zero-based position of the operation in the batch, handed to
                // CreateOperationRecord. It only advances after an operation completes; a failure
                // rethrows and leaves the loop first.
                int executionSequenceNumber = 0;
                foreach (XElement operationXElement in Operations.Elements()) // For each activity
                {
                    // The record is made before the try so that the catch and finally blocks can
                    // always write the status, messages and duration into it.
                    Operation operationResponse = CreateOperationRecord(entity, executionSequenceNumber, operationXElement);
                    System.Diagnostics.Stopwatch stopwatch = System.Diagnostics.Stopwatch.StartNew();

                    try
                    {
                        // XName.ToString includes the namespace as "{namespace}local", so an
                        // operation element in an XML namespace matches no case and falls to the
                        // default branch.
                        switch (operationXElement.Name.ToString())
                        {
                            case "Select":
                                SelectOperation(adHelper, operationXElement, operationResponse);
                                break;
                            case "Create":
                                CreateOperation(adHelper, operationXElement, operationResponse);
                                break;
                            case "Update":
                                UpdateOperation(adHelper, operationXElement, operationResponse);
                                break;
                            case "Delete":
                                DeleteOperation(adHelper, operationXElement, operationResponse);
                                break;
                            case "Rename":
                                RenameOperation(adHelper, operationXElement, operationResponse);
                                break;
                            case "MoveTo":
                                MoveToOperation(adHelper, operationXElement, operationResponse);
                                break;
                            default:
                                // The catch below overwrites this status with Failed, so an
                                // unknown operation name is recorded as Failed in the response.
                                operationResponse.ReturnStatus = ReturnStatusEnum.NotExecuted;
                                throw new NotImplementedException(string.Format("Batch failed. Invalid operation provided. Operation '{0}' is not implemented and cannot be executed.", operationXElement.Name));
                        }
                    }
                    catch (Exception e)
                    {
                        // A handler may have created OperationResult before the failure without
                        // adding any entry to it. For example, Update fails on its first match
                        // after creating OperationResult but before adding an entry, so the count
                        // is 0 and the result is cleared.
                        if ((operationResponse.OperationResult != null) && (operationResponse.OperationResult.DirectoryEntries.Entries.Count == 0))
                            operationResponse.OperationResult = null;
                        operationResponse.ReturnStatus = ReturnStatusEnum.Failed;
                        // Appends to any message already on the record rather than replacing it.
                        operationResponse.ExceptionMessage += e.Message;
                        // The message is removed from the full exception text so it is not stored
                        // twice. Ampersands are escaped because the text ends up in XML, so "a&b"
                        // becomes "a&amp;b".
                        operationResponse.ExceptionMessageExtended += e.ToString().Replace(e.Message, "").Replace("&", "&amp;");

                        // Rethrowing keeps the original stack trace and stops the remaining
                        // operations in the batch. The finally block still records the duration of
                        // this operation.
                        throw;
                    }
                    finally
                    {
                        // Runs on success and on failure, so every operation record gets a
                        // duration in whole milliseconds.
                        stopwatch.Stop();
                        operationResponse.ExecutionDuration = stopwatch.ElapsedMilliseconds;
                        Trace.WriteLine(string.Format("Operation took '{0}' milliseconds.", operationResponse.ExecutionDuration));
                    }

                    // Only reached when the operation did not throw.
                    executionSequenceNumber++;
                }

            }
        }

        /// <summary>
        /// Called by every handler when the search returns null or no entries. It records zero
        /// matches and throws when With.expectedMatchCount holds any non-empty text. That includes
        /// "0", because only the presence of a value is tested. With no expected count, the empty
        /// search counts as success.
        /// </summary>
        protected void EvaluateExpectedMatchCount(Operation operationResponse)
        {
            operationResponse.RecordsFoundCount = 0;
            // The InvalidOperationException raised here goes to Execute's catch, which sets Failed
            // again and adds the message.
            if (String.IsNullOrEmpty(this.With.expectedMatchCount) == false) // No data found was not expected
            {
                operationResponse.ReturnStatus = ReturnStatusEnum.Failed;
                throw new InvalidOperationException(string.Format("OU operations failed and data was requested. expectedMatchCount='{0}'. CN Part is '{1}'.", this.With.expectedMatchCount, this.With.CN));
            }
        }

        /// <summary>
        /// Read-only handler. It fills SearchResult with one entry per match, indexed from 0 in
        /// search order, and leaves OperationResult unset.
        /// </summary>
        private void SelectOperation(ActiveDirectoryHelper adHelper, XElement operationXElement, Operation operationResponse)
        {
            // The using block disposes the SearchResultCollection, and with it the unmanaged
            // search resources, once the handler returns or throws.
            using (System.DirectoryServices.SearchResultCollection searchResultCollection = adHelper.FindOUs(this.With.searchFilter, this.With.searchScope, false, this.With.sizeLimit, this.With.expectedMatchCount, string.Empty))
            {
                if (searchResultCollection != null && searchResultCollection.Count > 0)
                {
                    // The count is the number of entries returned, which FindOUs receives
                    // With.sizeLimit to cap.
                    operationResponse.RecordsFoundCount = searchResultCollection.Count;
                    operationResponse.SearchResult = new SearchResult();
                    for (int resultCounter = 0; resultCounter < searchResultCollection.Count; resultCounter++)
                    {
                        DirectoryEntry directoryEntry = CreateDirectoryEntryResponse(operationResponse,
                                                                                resultCounter,
                                                                                searchResultCollection[resultCounter],
                                                                                this.With.returnProperties,
                                                                                GetName(searchResultCollection[resultCounter]),
                                                                                searchResultCollection[resultCounter].Path,
                                                                                GetObjectCategory(searchResultCollection[resultCounter]));
                        operationResponse.SearchResult.DirectoryEntries.Add(directoryEntry);
                    }
                }
                else
                    EvaluateExpectedMatchCount(operationResponse);
            }
        }

        /// <summary>
        /// For each matched OU, builds the target container from the operation's CN, OU and DC
        /// attributes and moves the OU there. SearchResult records each OU as found.
        /// OperationResult records the target container once per match, not the moved OU.
        /// </summary>
        private void MoveToOperation(ActiveDirectoryHelper adHelper, XElement operationXElement, Operation operationResponse)
        {
            // A null or empty result from the search reaches the expected-count check here.
            using (System.DirectoryServices.SearchResultCollection searchResultCollection = adHelper.FindOUs(this.With.searchFilter, this.With.searchScope, false, this.With.sizeLimit, this.With.expectedMatchCount, string.Empty))
            {
                if (searchResultCollection != null && searchResultCollection.Count > 0)
                {
                    operationResponse.RecordsFoundCount = searchResultCollection.Count;
                    operationResponse.SearchResult = new SearchResult();
                    operationResponse.OperationResult = new OperationResult();
                    for (int resultCounter = 0; resultCounter < searchResultCollection.Count; resultCounter++)
                    {
                        // A bound entry is needed because Move works on directory entries, not
                        // search results. It is closed and disposed at the end of the iteration.
                        System.DirectoryServices.DirectoryEntry ouDirectoryEntry = searchResultCollection[resultCounter].GetDirectoryEntry();
                        DirectoryEntry directoryEntry = CreateDirectoryEntryResponse(operationResponse,
                                                                                     resultCounter,
                                                                                     searchResultCollection[resultCounter],
                                                                                     this.With.returnProperties,
                                                                                     GetName(searchResultCollection[resultCounter]),
                                                                                     searchResultCollection[resultCounter].Path,
                                                                                     GetObjectCategory(searchResultCollection[resultCounter]));
                        operationResponse.SearchResult.DirectoryEntries.Add(directoryEntry);

                        // DC is read as a required attribute (the true argument), while CN and OU
                        // may be absent and come back as null. The target is rebuilt for every
                        // match, so all matches move to the same container.
                        System.DirectoryServices.DirectoryEntry targetContainerDirectoryEntry = new System.DirectoryServices.DirectoryEntry(adHelper.GetDistinguishedName(XElementHelper.AttributeValueNull(operationXElement, "CN"),
                                                                                                                        XElementHelper.AttributeValueNull(operationXElement, "OU"),
                                                                                                                        XElementHelper.Attribute(operationXElement, "DC", true)));
                        // The target is recorded before the move. If Move throws, OperationResult
                        // already holds this entry and the catch in Execute keeps it.
                        DirectoryEntry directoryEntryResponse = CreateDirectoryEntryResponse(operationResponse, resultCounter, targetContainerDirectoryEntry, this.With.returnProperties);
                        operationResponse.OperationResult.DirectoryEntries.Add(directoryEntryResponse);

                        adHelper.Move(ouDirectoryEntry, targetContainerDirectoryEntry);

                        ouDirectoryEntry.Close();
                        ouDirectoryEntry.Dispose();
                        targetContainerDirectoryEntry.Close();
                        targetContainerDirectoryEntry.Dispose();
                    }
                }
                else
                    EvaluateExpectedMatchCount(operationResponse);
            }
        }

        /// <summary>
        /// Renames each matched OU to the "name" attribute of the operation, keeping or choosing
        /// the naming prefix. SearchResult keeps the old names and OperationResult holds each entry
        /// as re-read after the rename.
        /// </summary>
        private void RenameOperation(ActiveDirectoryHelper adHelper, XElement operationXElement, Operation operationResponse)
        {
            using (System.DirectoryServices.SearchResultCollection searchResultCollection = adHelper.FindOUs(this.With.searchFilter, this.With.searchScope, false, this.With.sizeLimit, this.With.expectedMatchCount, string.Empty))
            {
                if (searchResultCollection != null && searchResultCollection.Count > 0)
                {
                    operationResponse.RecordsFoundCount = searchResultCollection.Count;
                    operationResponse.SearchResult = new SearchResult();
                    operationResponse.OperationResult = new OperationResult();
                    for (int resultCounter = 0; resultCounter < searchResultCollection.Count; resultCounter++)
                    {
                        System.DirectoryServices.DirectoryEntry directoryEntry = searchResultCollection[resultCounter].GetDirectoryEntry();
                        DirectoryEntry directoryEntryResponse = CreateDirectoryEntryResponse(operationResponse,
                                                                                resultCounter,
                                                                                searchResultCollection[resultCounter],
                                                                                this.With.returnProperties,
                                                                                GetName(searchResultCollection[resultCounter]),
                                                                                searchResultCollection[resultCounter].Path,
                                                                                GetObjectCategory(searchResultCollection[resultCounter]));
                        operationResponse.SearchResult.DirectoryEntries.Add(directoryEntryResponse);

                        // The prefix is the text before the first '=' in With.CN. For example, CN
                        // "OU=Sales" and name "Finance" give "OU=Finance". A CN with no '=', such
                        // as "Sales", is used whole as the prefix, giving "Sales=Finance". A blank
                        // CN keeps "OU".
                        string namePrefix = "OU";
                        if (String.IsNullOrWhiteSpace(this.With.CN) == false)
                            namePrefix = this.With.CN.Split('=')[0];
                        // "name" is a required attribute of the operation element.
                        directoryEntry.Rename(string.Format("{0}={1}", namePrefix, XElementHelper.Attribute(operationXElement, "name", true)));
                        // CommitChanges writes the rename to the directory. RefreshCache then
                        // reloads the properties so that the response built next shows the new
                        // name rather than cached values.
                        directoryEntry.CommitChanges();
                        directoryEntry.RefreshCache();
                        operationResponse.OperationResult.DirectoryEntries.Add(CreateDirectoryEntryResponse(operationResponse,
                                                                                resultCounter,
                                                                                directoryEntry,
                                                                                this.With.returnProperties));

                        // Releases the bound entry opened for this match before the next one is
                        // processed.
                        directoryEntry.Close();
                        directoryEntry.Dispose();
                    }
                    // An OperationResult with no entries is removed rather than sent empty.
                    if (operationResponse.OperationResult.DirectoryEntries.Entries.Count == 0)
                        operationResponse.OperationResult = null;
                }
                else
                    EvaluateExpectedMatchCount(operationResponse);
            }
        }

        /// <summary>
        /// Deletes each matched OU that still exists. Each entry built from the search result is
        /// added to both SearchResult and OperationResult, so OperationResult shows each OU as it
        /// was before deletion.
        /// </summary>
        private void DeleteOperation(ActiveDirectoryHelper adHelper, XElement operationXElement, Operation operationResponse)
        {
            using (System.DirectoryServices.SearchResultCollection searchResultLocationOU = adHelper.FindOUs(this.With.searchFilter, this.With.searchScope, false, this.With.sizeLimit, this.With.expectedMatchCount, string.Empty))
            {
                if (searchResultLocationOU != null && searchResultLocationOU.Count > 0)
                {
                    operationResponse.RecordsFoundCount = searchResultLocationOU.Count;
                    operationResponse.SearchResult = new SearchResult();
                    operationResponse.OperationResult = new OperationResult();
                    for (int ouCounter = 0; ouCounter < searchResultLocationOU.Count; ouCounter++)
                    {
                        // The entry is opened again from its search result so that its existence
                        // can be checked and it can be deleted.
                        System.DirectoryServices.DirectoryEntry directoryEntry = searchResultLocationOU[ouCounter].GetDirectoryEntry();
                        // A null entry is skipped, so nothing is recorded for that index.
                        if (directoryEntry != null)
                        {
                            // Exists binds to the path again. When the object can no longer be
                            // found, it is still reported in both results but no delete is
                            // attempted.
                            if (System.DirectoryServices.DirectoryEntry.Exists(directoryEntry.Path) == false)
                            {
                                DirectoryEntry directoryEntryResponse = CreateDirectoryEntryResponse(operationResponse,
                                                                        ouCounter,
                                                                        searchResultLocationOU[ouCounter],
                                                                        this.With.returnProperties,
                                                                        GetName(searchResultLocationOU[ouCounter]),
                                                                        searchResultLocationOU[ouCounter].Path,
                                                                        GetObjectCategory(searchResultLocationOU[ouCounter]));
                                operationResponse.SearchResult.DirectoryEntries.Add(directoryEntryResponse);
                                operationResponse.OperationResult.DirectoryEntries.Add(directoryEntryResponse);
                            }
                            else
                            {
                                DirectoryEntry directoryEntryResponse = CreateDirectoryEntryResponse(operationResponse,
                                                                        ouCounter,
                                                                        searchResultLocationOU[ouCounter],
                                                                        this.With.returnProperties,
                                                                        GetName(searchResultLocationOU[ouCounter]),
                                                                        searchResultLocationOU[ouCounter].Path,
                                                                        GetObjectCategory(searchResultLocationOU[ouCounter]));
                                operationResponse.SearchResult.DirectoryEntries.Add(directoryEntryResponse);
                                operationResponse.OperationResult.DirectoryEntries.Add(directoryEntryResponse);

                                // The entry is closed and disposed only on this branch, after the
                                // delete.
                                adHelper.Delete(directoryEntry);
                                directoryEntry.Close();
                                directoryEntry.Dispose();
                            }
                        }
                    }
                    // Can happen when every match produced a null entry, since nothing was added
                    // then.
                    if (operationResponse.OperationResult.DirectoryEntries.Entries.Count == 0)
                        operationResponse.OperationResult = null;
                }
                else
                    EvaluateExpectedMatchCount(operationResponse);
            }
        }

        /// <summary>
        /// Applies the property changes in the operation element to each matched OU. SearchResult
        /// keeps the values from the search, and OperationResult holds each entry as re-read after
        /// the update.
        /// </summary>
        private void UpdateOperation(ActiveDirectoryHelper adHelper, XElement operationXElement, Operation operationResponse)
        {
            using (System.DirectoryServices.SearchResultCollection searchResultCollection = adHelper.FindOUs(this.With.searchFilter, this.With.searchScope, false, this.With.sizeLimit, this.With.expectedMatchCount, string.Empty))
            {
                if (searchResultCollection != null && searchResultCollection.Count > 0)
                {
                    operationResponse.RecordsFoundCount = searchResultCollection.Count;
                    operationResponse.SearchResult = new SearchResult();
                    operationResponse.OperationResult = new OperationResult();
                    for (int resultCounter = 0; resultCounter < searchResultCollection.Count; resultCounter++)
                    {
                        System.DirectoryServices.DirectoryEntry directoryEntry = searchResultCollection[resultCounter].GetDirectoryEntry();
                        DirectoryEntry directoryEntryResponse = CreateDirectoryEntryResponse(operationResponse,
                                                                                resultCounter,
                                                                                searchResultCollection[resultCounter],
                                                                                this.With.returnProperties,
                                                                                GetName(searchResultCollection[resultCounter]),
                                                                                searchResultCollection[resultCounter].Path,
                                                                                GetObjectCategory(searchResultCollection[resultCounter]));
                        operationResponse.SearchResult.DirectoryEntries.Add(directoryEntryResponse);

                        // The property list is parsed from the operation element again for each
                        // match. Every OU receives the same changes.
                        List<ActiveDirectoryProperty> properties = GetProperties(operationXElement);
                        adHelper.Update(directoryEntry, properties);

                        // RefreshCache reloads the entry from the directory so that
                        // OperationResult shows the values as stored after the update.
                        directoryEntry.RefreshCache();
                        operationResponse.OperationResult.DirectoryEntries.Add(CreateDirectoryEntryResponse(operationResponse,
                                                                                resultCounter,
                                                                                directoryEntry,
                                                                                this.With.returnProperties));

                        directoryEntry.Close();
                        directoryEntry.Dispose();
                    }
                    if (operationResponse.OperationResult.DirectoryEntries.Entries.Count == 0)
                        operationResponse.OperationResult = null;
                }
                else
                    EvaluateExpectedMatchCount(operationResponse);
            }
        }

        /// <summary>
        /// Each matched entry is treated as a parent container, and a child OU named by the "name"
        /// attribute is created under every one. Three matches therefore create three OUs. An
        /// existing child is updated only when allowUpdateIfExists is true; otherwise the operation
        /// fails.
        /// </summary>
        private void CreateOperation(ActiveDirectoryHelper adHelper, XElement operationXElement, Operation operationResponse)
        {
            using (System.DirectoryServices.SearchResultCollection searchResultLocationOU = adHelper.FindOUs(this.With.searchFilter, this.With.searchScope, false, this.With.sizeLimit, this.With.expectedMatchCount, string.Empty))
            {
                if (searchResultLocationOU != null && searchResultLocationOU.Count > 0)
                {
                    // Parsed once and applied unchanged to every parent, whether the child is
                    // created or updated.
                    List<ActiveDirectoryProperty> properties = GetProperties(operationXElement);

                    operationResponse.RecordsFoundCount = searchResultLocationOU.Count;
                    operationResponse.SearchResult = new SearchResult();
                    operationResponse.OperationResult = new OperationResult();
                    for (int ouCounter = 0; ouCounter < searchResultLocationOU.Count; ouCounter++)
                    {
                        System.DirectoryServices.DirectoryEntry directoryEntry = searchResultLocationOU[ouCounter].GetDirectoryEntry();
                        DirectoryEntry directoryEntryResponse = CreateDirectoryEntryResponse(operationResponse,
                                                                        ouCounter,
                                                                        searchResultLocationOU[ouCounter],
                                                                        this.With.returnProperties,
                                                                        GetName(searchResultLocationOU[ouCounter]),
                                                                        searchResultLocationOU[ouCounter].Path,
                                                                        GetObjectCategory(searchResultLocationOU[ouCounter]));
                        operationResponse.SearchResult.DirectoryEntries.Add(directoryEntryResponse);

                        // The existence check always uses the "OU" prefix, even when the
                        // non-Active Directory branch below creates the child with a different
                        // prefix.
                        System.DirectoryServices.DirectoryEntry ouDirectoryEntry = adHelper.ChildExists("OU", XElementHelper.Attribute(operationXElement, "name", true), directoryEntry);
                        if (ouDirectoryEntry != null) // OU already exists
                        {
                            // allowUpdateIfExists defaults to false when the attribute is absent,
                            // so an existing OU fails the create unless updates were asked for.
                            if (XElementHelper.AttributeValueNull(operationXElement, "allowUpdateIfExists", false) == true)
                                adHelper.Update(ouDirectoryEntry, properties);
                            else
                                throw new InvalidOperationException(string.Format("Create operation failed. OrganizationalUnit '{0}' already exists and update was not allowed by parameter 'allowUpdateIfExists' since it's value is false.", ouDirectoryEntry.Name));
                        }
                        else if (adHelper.IsActiveDirectory)
                            ouDirectoryEntry = adHelper.Create("OU", XElementHelper.Attribute(operationXElement, "name", true), "OrganizationalUnit", properties, directoryEntry);
                        else
                        {
                            // "prefix" is optional. A missing or blank value falls back to "OU".
                            string namePrefix = XElementHelper.Attribute(operationXElement, "prefix", false);
                            if (String.IsNullOrWhiteSpace(namePrefix))
                                namePrefix = "OU";

                            string objectClassName = "organizationalUnit";
                            IEnumerable<XElement> objectClassElements = operationXElement.Descendants("objectClass");
                            // Without objectClass elements anywhere under the operation, the class
                            // stays "organizationalUnit".
                            if (objectClassElements != null && objectClassElements.Count() > 0)
                            {
                                // The loop goes over every objectClass element, and each one
                                // overwrites the class name. The last element wins, and an
                                // element without a Name child sets the class name to its null
                                // value.
                                foreach (XElement objectClassElement in objectClassElements)
                                    objectClassName = XElementHelper.ElementValueNull(objectClassElement, "Name");
                            }
                            // Directory servers other than Active Directory take the configurable
                            // prefix and object class. Active Directory always gets "OU" and
                            // "OrganizationalUnit".
                            ouDirectoryEntry = adHelper.Create(namePrefix, XElementHelper.Attribute(operationXElement, "name", true), objectClassName, properties, directoryEntry);
                        }

                        // The index is the number of entries already in OperationResult. One is
                        // added per parent, so it runs 0, 1, 2 in step with ouCounter.
                        operationResponse.OperationResult.DirectoryEntries.Add(CreateDirectoryEntryResponse(operationResponse,
                                                                                operationResponse.OperationResult.DirectoryEntries.Entries.Count,
                                                                                ouDirectoryEntry,
                                                                                this.With.returnProperties));
                        // The parent entry opened for this match is released here.
                        directoryEntry.Close();
                        directoryEntry.Dispose();
                    }
                    // An OperationResult with no entries is removed rather than sent empty.
                    if (operationResponse.OperationResult.DirectoryEntries.Entries.Count == 0)
                        operationResponse.OperationResult = null;

                }
                else
                    EvaluateExpectedMatchCount(operationResponse);
            }
        }

    }
}
