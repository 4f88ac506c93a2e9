/*
 * Runs a batch of organizational-unit directory operations, each given as a child element of an
 * XML element, and records every step in a response record. Execute walks the Operations elements
 * in document order, creates a record per element through CreateOperationRecord with a running
 * index, dispatches on the element name to a private handler, and times the call. Each handler
 * first searches OUs using the shared With settings, then fills SearchResult with the matched
 * entries and, for changing operations, OperationResult with the entries after the change. An
 * empty search goes to EvaluateExpectedMatchCount, which decides whether that is an error. Any
 * exception marks the record Failed, appends its messages and is rethrown, so the remaining
 * operations of the batch do not run.
 */
using System;
using System.Diagnostics;
using System.DirectoryServices;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Gallerel.LDAP.Libraries.Common;
using Gallerel.LDAP.Libraries.Response;

namespace Gallerel.LDAP.Libraries
{
    public class OrganizationalUnit : LDAPHelper
    {
        /// <summary>
        /// Search filter, scope, size limit, expected match count, return properties and CN shared
        /// by every operation in the batch; every handler dereferences it, so it must be set before
        /// Execute reaches one.
        /// </summary>
        public With With { get; set; }
        /// <summary>
        /// Each child element is one operation: its element name picks the handler and its
        /// attributes supply per-operation arguments; when this is null Execute does nothing.
        /// </summary>
        public XElement Operations { get; set; }

        public void Execute(Gallerel.LDAP.Libraries.Response.Entity entity, ActiveDirectoryHelper adHelper)
        {
            if (Operations != null)
            {
                // Position of the current operation in the batch, passed to CreateOperationRecord;
                // it is only incremented after an operation completes, because a failure rethrows
                // before reaching the increment.
                int operationIndex = 0;

                foreach (var operationXElement in Operations.Elements())
                {
                    var operationResponse = CreateOperationRecord(entity, operationIndex, operationXElement);

                    // Timing starts after the record is created, so only the handler's work is
                    // measured.
                    var stopWatch = Stopwatch.StartNew();

                    try
                    {
                        // Names are matched exactly and case-sensitively, so an element named
                        // "select" falls through to the default branch.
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
                                // This status does not survive: the catch below overwrites it with
                                // Failed before rethrowing.
                                operationResponse.ReturnStatus = ReturnStatusEnum.NotExecuted;
                                throw new NotImplementedException(
                                    string.Format(
                                        "Batch failed. Invalid operation provided. Operation '{0}' is not implemented and cannot be executed.",
                                        operationXElement.Name));
                        }
                    }
                    catch (Exception e)
                    {
                        // A handler that created OperationResult but failed before adding anything
                        // leaves an empty result, which is dropped here; a partly filled result is
                        // kept so the record shows what was done before the failure.
                        if (operationResponse.OperationResult != null && operationResponse.OperationResult.DirectoryEntries.Entries.Count == 0)
                        {
                            operationResponse.OperationResult = null;
                        }

                        operationResponse.ReturnStatus = ReturnStatusEnum.Failed;
                        // Appends rather than assigns, so text already on the record is kept.
                        operationResponse.ExceptionMessage += e.Message;
                        // The extended text is the full exception text with the message part
                        // removed, so the message is not stored twice, and with every ampersand
                        // escaped as &amp;.
                        operationResponse.ExceptionMessageExtended += e.ToString().Replace(e.Message, "").Replace(@"&", @"&amp;");
                        throw;
                    }
                    finally
                    {
                        // Runs on success and failure alike, so a failed operation still gets its
                        // duration recorded and traced.
                        stopWatch.Stop();
                        operationResponse.ExecutionDuration = stopWatch.ElapsedMilliseconds;
                        Trace.WriteLine($"Operation took '{operationResponse.ExecutionDuration}' milliseconds.");
                    }

                    operationIndex++;
                }
            }
        }

        /// <summary>
        /// Called when a search found nothing: the found count becomes 0, and if any expected match
        /// count was supplied, whatever its value, the empty result is treated as failure; with no
        /// expected count it returns without touching the status.
        /// </summary>
        protected void EvaluateExpectedMatchCount(Gallerel.LDAP.Libraries.Response.Operation operationResponse)
        {
            operationResponse.RecordsFoundCount = 0;

            if (!string.IsNullOrEmpty(With.expectedMatchCount))
            {
                operationResponse.ReturnStatus = Libraries.Response.ReturnStatusEnum.Failed;
                throw new InvalidOperationException($"OU operations failed and data was requested. expectedMatchCount='{With.expectedMatchCount}'. CN Part is '{With.CN}'.");
            }
        }


        /// <summary>
        /// Read-only: fills SearchResult with one response entry per match and never creates an
        /// OperationResult.
        /// </summary>
        private void SelectOperation(ActiveDirectoryHelper adHelper, XElement operationXElement,
            Gallerel.LDAP.Libraries.Response.Operation operationResponse)
        {
            using (var entries = adHelper.FindOUs(With.searchFilter, With.searchScope, false, With.sizeLimit,
                With.expectedMatchCount, string.Empty))
            {
                // A null result and an empty one are handled alike, both going to
                // EvaluateExpectedMatchCount.
                if (entries is object && entries.Count > 0)
                {
                    operationResponse.RecordsFoundCount = entries.Count;

                    operationResponse.SearchResult = new Response.SearchResult();

                    for (var i = 0; i < entries.Count; i++)
                    {

                        // The loop index i becomes the response entry's index, so response entries
                        // keep the order of the search results.
                        var searchResultDirectoryEntry = CreateDirectoryEntryResponse(
                            operationResponse, 
                            i, 
                            entries[i], 
                            With.returnProperties, 
                            GetName(entries[i]),
                            entries[i].Path, 
                            GetObjectCategory(entries[i]));

                        operationResponse.SearchResult.DirectoryEntries.Add(searchResultDirectoryEntry);
                    }
                }
                else
                {
                    EvaluateExpectedMatchCount(operationResponse);
                }
            }
        }

        /// <summary>
        /// For each matched OU, records it in SearchResult, records the destination parent in
        /// OperationResult, then moves the OU under that parent.
        /// </summary>
        private void MoveToOperation(ActiveDirectoryHelper adHelper, XElement operationXElement,
            Gallerel.LDAP.Libraries.Response.Operation operationResponse)
        {
            using (var entries = adHelper.FindOUs(With.searchFilter, With.searchScope, false, With.sizeLimit,
                With.expectedMatchCount, string.Empty))
            {
                if (entries is object && entries.Count > 0)
                {
                    operationResponse.RecordsFoundCount = entries.Count;

                    operationResponse.SearchResult = new Response.SearchResult();
                    operationResponse.OperationResult = new OperationResult();

                    for (var i = 0; i < entries.Count; i++)
                    {
                        var directoryEntry = entries[i].GetDirectoryEntry();

                        var searchResultDirectoryEntry = CreateDirectoryEntryResponse(operationResponse, i, entries[i], With.returnProperties, GetName(entries[i]),
                            entries[i].Path, GetObjectCategory(entries[i]));

                        operationResponse.SearchResult.DirectoryEntries.Add(searchResultDirectoryEntry);

                        // The destination's distinguished name is built from the operation
                        // element's CN, OU and DC attributes; the same parent is rebuilt and
                        // reopened for every matched entry.
                        var newParenDirectoryEntry = new System.DirectoryServices.DirectoryEntry(adHelper.GetDistinguishedName(XElementHelper.AttributeValueNull(operationXElement, "CN"),
                            XElementHelper.AttributeValueNull(operationXElement, "OU"),
                            XElementHelper.Attribute(operationXElement, "DC", true)));

                        // The OperationResult entry describes the destination parent, not the
                        // moved OU, and is captured before the move takes place.
                        var directoryEntryResult = CreateDirectoryEntryResponse(operationResponse, i, newParenDirectoryEntry, With.returnProperties);
                        operationResponse.OperationResult.DirectoryEntries.Add(directoryEntryResult);

                        // Both entries are passed to Move, so neither is closed until it returns.
                        adHelper.Move(directoryEntry, newParenDirectoryEntry);
                        directoryEntry.Close();
                        directoryEntry.Dispose();

                        newParenDirectoryEntry.Close();
                        newParenDirectoryEntry.Dispose();
                    }
                }
                else
                {
                    EvaluateExpectedMatchCount(operationResponse);
                }
            }

        }

        /// <summary>
        /// For each matched OU, renames it within its current parent to "prefix=name", commits,
        /// reloads it and records the renamed entry in OperationResult.
        /// </summary>
        private void RenameOperation(ActiveDirectoryHelper adHelper, XElement operationXElement,
            Libraries.Response.Operation operationResponse)
        {

            using (var entries = adHelper.FindOUs(With.searchFilter, With.searchScope, false, With.sizeLimit,
                With.expectedMatchCount, string.Empty))
            {
                if (entries is object && entries.Count > 0)
                {
                    operationResponse.RecordsFoundCount = entries.Count;

                    operationResponse.SearchResult = new Response.SearchResult();
                    operationResponse.OperationResult = new OperationResult();

                    for (var i = 0; i < entries.Count; i++)
                    {
                        var directoryEntry = entries[i].GetDirectoryEntry();

                        var searchResultDirectoryEntry = CreateDirectoryEntryResponse(operationResponse, i, entries[i], With.returnProperties, GetName(entries[i]),
                            entries[i].Path, GetObjectCategory(entries[i]));

                        operationResponse.SearchResult.DirectoryEntries.Add(searchResultDirectoryEntry);

                        // The naming attribute defaults to OU; when With.CN is set, the text
                        // before its first '=' is used instead, e.g. With.CN "cn=Sales" gives
                        // "cn", while a value with no '=' such as "Sales" is used whole.
                        string ouValue = "OU";

                        if (!string.IsNullOrWhiteSpace(With.CN))
                        {
                            ouValue = With.CN.Split('=')[0];
                        }

                        // With ouValue "OU" and a name attribute of "Finance", the new relative
                        // name is "OU=Finance".
                        directoryEntry.Rename($"{ouValue}={XElementHelper.Attribute(operationXElement, "name", true)}");
                        // The rename is written to the directory here, and RefreshCache then
                        // reloads the entry's values so the response reflects the renamed entry
                        // rather than cached data.
                        directoryEntry.CommitChanges();

                        directoryEntry.RefreshCache();

                        operationResponse.OperationResult.DirectoryEntries.Add(CreateDirectoryEntryResponse(operationResponse, i, directoryEntry, With.returnProperties));

                        directoryEntry.Close();
                        directoryEntry.Dispose();
                    }

                    // An OperationResult with no entries is dropped so the record carries none.
                    if (operationResponse.OperationResult.DirectoryEntries.Entries.Count == 0)
                    {
                        operationResponse.OperationResult = null;
                    }
                }
                else
                {
                    EvaluateExpectedMatchCount(operationResponse);
                }
            }
        }

        /// <summary>
        /// For each matched OU, records the same response entry in both SearchResult and
        /// OperationResult, then deletes it if it still exists.
        /// </summary>
        private void DeleteOperation(ActiveDirectoryHelper adHelper, XElement operationXElement,
            Libraries.Response.Operation operationResponse)
        {

            using (var entries = adHelper.FindOUs(With.searchFilter, With.searchScope, false, With.sizeLimit,
                With.expectedMatchCount, string.Empty))
            {

                if (entries is object && entries.Count > 0)
                {
                    operationResponse.RecordsFoundCount = entries.Count;

                    operationResponse.SearchResult = new Response.SearchResult();
                    operationResponse.OperationResult = new OperationResult();

                    for (var i = 0; i < entries.Count; i++)
                    {
                        var directoryEntry = entries[i].GetDirectoryEntry();

                        if (directoryEntry is object)
                        {
                            // An entry can disappear between the search and this check; it is then
                            // still reported in both results but Delete is not called for it.
                            if (!System.DirectoryServices.DirectoryEntry.Exists(directoryEntry.Path))
                            {
                                var searchResultDirectoryEntryAlreadyDeleted = CreateDirectoryEntryResponse(operationResponse, i, entries[i], With.returnProperties, GetName(entries[i]),
                                entries[i].Path, GetObjectCategory(entries[i]));

                                operationResponse.SearchResult.DirectoryEntries.Add(searchResultDirectoryEntryAlreadyDeleted);

                                // The same response object is placed in both lists, so the two
                                // results share it rather than holding copies.
                                operationResponse.OperationResult.DirectoryEntries.Add(searchResultDirectoryEntryAlreadyDeleted);
                            }
                            else
                            {
                                var searchResultDirectoryEntry = CreateDirectoryEntryResponse(operationResponse, i, entries[i], With.returnProperties, GetName(entries[i]),
                                                                    entries[i].Path, GetObjectCategory(entries[i]));

                                operationResponse.SearchResult.DirectoryEntries.Add(searchResultDirectoryEntry);

                                operationResponse.OperationResult.DirectoryEntries.Add(searchResultDirectoryEntry);

                                adHelper.Delete(directoryEntry);

                                directoryEntry.Close();
                                directoryEntry.Dispose();
                            }
                        }
                    }

                    if (operationResponse.OperationResult.DirectoryEntries.Entries.Count == 0)
                    {
                        operationResponse.OperationResult = null;
                    }

                }
                else
                {
                    EvaluateExpectedMatchCount(operationResponse);
                }
            }
        }

        /// <summary>
        /// For each matched OU, records its state before the change in SearchResult, applies the
        /// properties read from the operation element, reloads it and records the changed state in
        /// OperationResult.
        /// </summary>
        private void UpdateOperation(ActiveDirectoryHelper adHelper, XElement operationXElement,
            Libraries.Response.Operation operationResponse)
        {

            using (var entries = adHelper.FindOUs(With.searchFilter, With.searchScope, false, With.sizeLimit,
                With.expectedMatchCount, string.Empty))
            {

                if (entries is object && entries.Count > 0)
                {
                    operationResponse.RecordsFoundCount = entries.Count;

                    operationResponse.SearchResult = new Response.SearchResult();
                    operationResponse.OperationResult = new OperationResult();

                    for (var i = 0; i < entries.Count; i++)
                    {
                        var directoryEntry = entries[i].GetDirectoryEntry();

                        var searchResultDirectoryEntry = CreateDirectoryEntryResponse(operationResponse, i, entries[i], With.returnProperties, GetName(entries[i]), 
                            entries[i].Path, GetObjectCategory(entries[i]));

                        operationResponse.SearchResult.DirectoryEntries.Add(searchResultDirectoryEntry);

                        // Properties are parsed from the operation element again for every match,
                        // giving the same set each time.
                        var properties = GetProperties(operationXElement);

                        adHelper.Update(directoryEntry, properties);

                        // Reloads values from the directory so the OperationResult entry shows the
                        // updated attributes rather than the pre-update cache.
                        directoryEntry.RefreshCache();

                        operationResponse.OperationResult.DirectoryEntries.Add(CreateDirectoryEntryResponse(operationResponse, i, directoryEntry, With.returnProperties));

                        directoryEntry.Close();
                        directoryEntry.Dispose();
                    }

                    if (operationResponse.OperationResult.DirectoryEntries.Entries.Count == 0)
                    {
                        operationResponse.OperationResult = null;
                    }

                }
                else
                {
                    EvaluateExpectedMatchCount(operationResponse);
                }
            }
        }

        /// <summary>
        /// Each matched OU is a parent under which a child OU, named by the required name
        /// attribute, is created, or updated if it already exists and updates are allowed.
        /// </summary>
        private void CreateOperation(ActiveDirectoryHelper adHelper, XElement operationXElement,
            Libraries.Response.Operation operationResponse)
        {

            using (var entries = adHelper.FindOUs(With.searchFilter, With.searchScope, false, With.sizeLimit,
                With.expectedMatchCount, string.Empty))
            {
                // A null search result goes straight to the expected-count check; an empty but
                // non-null one reaches the same check through the final else.
                if (entries is null)
                {
                    EvaluateExpectedMatchCount(operationResponse);
                }
                else if (entries.Count > 0)
                {
                    // Properties are parsed once and reused for every parent.
                    var properties = GetProperties(operationXElement);

                    operationResponse.RecordsFoundCount = entries.Count;

                    operationResponse.SearchResult = new Response.SearchResult();
                    operationResponse.OperationResult = new OperationResult();

                    for (var i = 0; i < entries.Count; i++)
                    {
                        var directoryEntry = entries[i].GetDirectoryEntry();

                        var searchResultDirectoryEntry = CreateDirectoryEntryResponse(operationResponse, i, entries[i], With.returnProperties, GetName(entries[i]),
                            entries[i].Path, GetObjectCategory(entries[i]));

                        operationResponse.SearchResult.DirectoryEntries.Add(searchResultDirectoryEntry);

                        // Looks for an existing OU child with the requested name; if found, the
                        // allowUpdateIfExists attribute decides whether it is updated in place or
                        // the whole operation fails with the exception below.
                        var childEntry = adHelper.ChildExists("OU", XElementHelper.Attribute(operationXElement, "name", true), directoryEntry);

                        if (childEntry is object)
                        {
                            if (XElementHelper.AttributeValueNull(operationXElement, "allowUpdateIfExists", false))
                            {
                                adHelper.Update(childEntry, properties);
                            }
                            else
                            {
                                throw new InvalidOperationException($"Create operation failed. OrganizationalUnit '{childEntry.Name}' already exists and update was not allowed by parameter 'allowUpdateIfExists' since it's value is false.");
                            }
                        }
                        else
                        {
                            // Inside this branch IsActiveDirectory is true, so the conditionals
                            // below resolve to "OU" and "OrganizationalUnit".
                            if (adHelper.IsActiveDirectory)
                            {
                                childEntry = adHelper.Create(adHelper.IsActiveDirectory ? "OU" : "ou", XElementHelper.Attribute(operationXElement, "name", true),
                                    adHelper.IsActiveDirectory ? "OrganizationalUnit" : "organizationalUnit", properties, directoryEntry);
                            }
                            else
                            {
                                // For other directories the relative-name prefix comes from the
                                // optional prefix attribute, falling back to OU when it is blank.
                                string prefix = XElementHelper.Attribute(operationXElement, "prefix", false);
                                if (string.IsNullOrWhiteSpace(prefix)) prefix = "OU";

                                string schemaClassName = "organizationalUnit";

                                // Descendants searches the whole subtree of the operation element,
                                // not only its direct children.
                                var objectClasses = operationXElement.Descendants("objectClass");

                                if (objectClasses is object && objectClasses.Count() > 0)
                                {
                                    // Visits every objectClass and keeps only the Name of the
                                    // last one, so the final one wins; if there is none, the
                                    // class stays organizationalUnit.
                                    foreach (var objectClass in objectClasses)
                                    {
                                        schemaClassName = XElementHelper.ElementValueNull(objectClass, "Name");
                                    }
                                }

                                childEntry = adHelper.Create(prefix, XElementHelper.Attribute(operationXElement, "name", true), schemaClassName, properties, directoryEntry);
                            }


                        }

                        // The index is the current number of OperationResult entries, so created
                        // or updated children are numbered 0, 1, 2 in the order their parents were
                        // processed.
                        var entryChildResponse = CreateDirectoryEntryResponse(operationResponse, operationResponse.OperationResult.DirectoryEntries.Entries.Count, childEntry, With.returnProperties);
                        operationResponse.OperationResult.DirectoryEntries.Add(entryChildResponse);

                        // Only the parent entry obtained from the search result is closed and
                        // disposed here.
                        directoryEntry.Close();
                        directoryEntry.Dispose();
                    }

                    if (operationResponse.OperationResult.DirectoryEntries.Entries.Count == 0)
                    {
                        operationResponse.OperationResult = null;
                    }

                }
                else
                {
                    EvaluateExpectedMatchCount(operationResponse);
                }
            }
        }
    }
}
