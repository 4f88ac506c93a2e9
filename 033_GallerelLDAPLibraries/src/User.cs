/*
 * Runs a batch of user operations, read from an XML element, against Active Directory or another
 * LDAP directory, and writes each outcome into an Operation response record. Execute walks the
 * child elements of Operations in order, creates one record per element, sends it to a handler
 * chosen by the element name and times it. On failure it fills the error fields and rethrows,
 * which ends the batch. Almost every handler first finds its target users through FindUsers, which
 * builds the filter from the shared With settings, then fills SearchResult with the entries as
 * found and OperationResult with the entries after the change. An empty search goes to
 * EvaluateExpectedMatchCount, which decides whether that is an error; Create instead searches for
 * the container OU and adds the new user beneath it.
 */
using Gallerel.LDAP.Libraries.Common;
using Gallerel.LDAP.Libraries.Response;
using Newtonsoft.Json;
using System;
using System.DirectoryServices;
using System.Diagnostics;
using System.Linq;
using System.Xml.Linq;
using DirectoryEntry = System.DirectoryServices.DirectoryEntry;
using SearchResult = Gallerel.LDAP.Libraries.Response.SearchResult;

namespace Gallerel.LDAP.Libraries
{
    /// <summary>
    /// Helpers such as CreateDirectoryEntryResponse, GetName, GetObjectCategory, GetProperties,
    /// SelectMembers, CreateOperationRecord and ConnectionInfo are called unqualified and are not
    /// defined here, so they come from the LDAPHelper base.
    /// </summary>
    public class User : LDAPHelper
    {
        /// <summary>
        /// Search settings shared by every operation in the batch: filter, scope, size limit,
        /// expected match count, requested return properties and CN. They are read by FindUsers, by
        /// each handler and by EvaluateExpectedMatchCount.
        /// </summary>
        public With With { get; set; }
        /// <summary>
        /// Each child element is one operation. Its element name selects the handler in Execute,
        /// and its attributes and child elements carry that operation's arguments. When this is
        /// null, Execute does nothing.
        /// </summary>
        public XElement Operations { get; set; }

        private void PerformUserOperations(User batchUser)
        {
        }
 
        /// <summary>
        /// Runs the operations strictly in document order. Because the catch block rethrows, the
        /// first failing operation ends the whole batch, and later elements never get a record from
        /// this loop.
        /// </summary>
        public void Execute(Entity entity, ActiveDirectoryHelper adHelper)
        {
            if (Operations != null)
            {
                // Zero-based position of the element within Operations, handed to
                // CreateOperationRecord: the first element is 0, the second 1, and so on.
                var operationSequenceNumber = 0;
                foreach (var operation in Operations.Elements())
                {
                    // The returned Operation is the record that the chosen handler fills in and
                    // that the catch and finally blocks below complete.
                    var operationResponse = CreateOperationRecord(entity, operationSequenceNumber, operation);

                    // Timing starts after the record is created, so the measured duration covers
                    // only dispatch and the handler itself.
                    Stopwatch stopWatch = Stopwatch.StartNew();

                    try
                    {
                        // The match is on the full element name and is case-sensitive, so an
                        // element named "create" falls through to the default branch.
                        switch (operation.Name.ToString())
                        {
                            case "Create":
                                CreateOperation(adHelper, operation, operationResponse);
                                break;
                            case "Update":
                                UpdateOperation(adHelper, operation, operationResponse);
                                break;
                            case "Delete":
                                DeleteOperation(adHelper, operationResponse);
                                break;
                            case "Rename":
                                RenameOperation(adHelper, operation, operationResponse);
                                break;
                            case "MoveTo":
                                MoveToOperation(adHelper, operation, operationResponse);
                                break;
                            case "AddToGroups":
                                AddToGroupsOperation(adHelper, operation, operationResponse);
                                break;
                            case "RemoveFromGroups":
                                RemoveFromGroupsOperation(adHelper, operation, operationResponse);
                                break;
                            case "Enable":
                                EnableOperation(adHelper, operationResponse);
                                break;
                            case "GetGroupMembership":
                                GetGroupMembershipOperation(adHelper, operationResponse);
                                break;
                            case "Disable":
                                DisableOperation(adHelper, operationResponse);
                                break;
                            case "Recover":
                                throw new NotImplementedException();
                            case "SelectDeleted":
                                throw new NotImplementedException();
                            case "SelectDisabled":
                                SelectDisabledOperation(adHelper, operationResponse);
                                break;
                            case "SelectActive":
                                SelectActiveOperation(adHelper, operationResponse);
                                break;
                            case "SelectByDate":
                                SelectByDateOperation(adHelper, operationResponse, operation);
                                break;
                            case "Select":
                                SelectOperation(adHelper, operationResponse);
                                break;
                            // An unrecognised name throws; the catch below then records the
                            // message, marks the record Failed and stops the batch.
                            default:
                                operationResponse.ReturnStatus = ReturnStatusEnum.NotExecuted;
                                throw new NotImplementedException(String.Format("User Batch operation not performed. Invalid operation provided. Operation '{0}' is not recognized and cannot be executed.", operation.Name));
                        }
                    }
                    catch (Exception ex)
                    {
                        // A DirectoryServicesCOMException carries a separate ExtendedErrorMessage
                        // from the directory, which is appended to the normal message after a
                        // space.
                        var directoryServicesException = ex as DirectoryServicesCOMException;
                        if (directoryServicesException != null)
                            operationResponse.ExceptionMessage = $"{ex.Message} {directoryServicesException.ExtendedErrorMessage}";
                        else
                            operationResponse.ExceptionMessage = ex.Message;
                     
                        // A handler may have created its result containers before it failed. They
                        // are dropped only when still empty, so partly filled results stay in the
                        // response and show which entries were handled before the error.
                        if (operationResponse.OperationResult != null && operationResponse.OperationResult.DirectoryEntries.Entries.Count == 0)
                            operationResponse.OperationResult = null;

                        // Each level can be missing on a failed record, so all three are checked
                        // before counting the entries.
                        if (operationResponse.SearchResult != null &&
                            operationResponse.SearchResult.DirectoryEntries != null &&
                            operationResponse.SearchResult.DirectoryEntries.Entries != null)
                        {
                            if (operationResponse.SearchResult.DirectoryEntries.Entries.Count() == 0)
                                operationResponse.SearchResult = null;
                        }

                        // ToString includes the stack trace and inner exceptions. It is appended
                        // with += to any text already present.
                        operationResponse.ReturnStatus = ReturnStatusEnum.Failed;
                        operationResponse.ExceptionMessageExtended += ex.ToString().Replace("&", "&amp;");
                        // A bare throw keeps the original stack trace and passes the exception on
                        // to the caller of Execute.
                        throw;
                    }
                    finally
                    {
                        // Runs on both success and failure, so every record gets a duration and a
                        // trace line. Two full garbage collections are then forced after each
                        // operation.
                        stopWatch.Stop();
                        operationResponse.ExecutionDuration = stopWatch.ElapsedMilliseconds;
                        Trace.WriteLine($"Operation took '{operationResponse.ExecutionDuration}' milliseconds.");
                        GC.Collect();
                        GC.Collect();
                    }
                    operationSequenceNumber++;
                }
            }
        }

        private string GetInnerException(string exceptionMessage, Exception exception)
        {
            var innerException = exception.InnerException;
            if (innerException != null)
            {
                var innerExceptionMessage = innerException.Message;
                exceptionMessage = $"{exceptionMessage}, InnerException: '{innerExceptionMessage}'";
                exceptionMessage = GetInnerException(exceptionMessage, innerException);
            }

            return exceptionMessage;
        }

        /// <summary>
        /// Called by the handlers when a search returned nothing usable. It always resets
        /// RecordsFoundCount to 0. Any non-empty expectedMatchCount, even "0", turns the empty
        /// result into a failure: the status becomes Failed and an exception is thrown. When
        /// expectedMatchCount is null or empty, the method returns quietly and the operation ends
        /// with no results and no error.
        /// </summary>
        protected void EvaluateExpectedMatchCount(Operation operation)
        {
            operation.RecordsFoundCount = 0;
            if (!string.IsNullOrEmpty(With.expectedMatchCount))
            {
                operation.ReturnStatus = ReturnStatusEnum.Failed;
                throw new InvalidOperationException(
                    $"No data found. User operation(s) failed and returned data was expected as the With parameter 'expectedMatchCount' is set with value ='{With.expectedMatchCount}'. The CN Part is '{With.CN}' and MUST NOT be provided for Create operations since a user should be created in group (OU). Remove CN part and retry operation IF create operations were part of this batch.");
            }
        }

        /// <summary>
        /// Selects users by comparing a date attribute. The element supplies propertyName,
        /// relationalOperator and value. The value is parsed with DateTime.Parse under the current
        /// culture and converted by adHelper.ToADDateString.
        /// </summary>
        private void SelectByDateOperation(ActiveDirectoryHelper adHelper, Operation operationResponse, XElement operation)
        {
            string filter = string.Empty;
            var value = string.Empty;

            try
            {
                // The inner try turns any parse or formatting error into one message that lists
                // the raw attribute values, so the caller can see which input was bad.
                try
                {
                    value = operation.AttributeValueNull("value");
                    var p = DateTime.Parse(value);
                    // With propertyName "whenCreated", relationalOperator ">=" and a parsable
                    // value whose converted form is X, the filter becomes "(whenCreated>=X)".
                    filter = $"({operation.AttributeValueNull("propertyName")}{operation.AttributeValueNull("relationalOperator")}{adHelper.ToADDateString(p)})";
                }
                catch (Exception)
                {
                    throw new Exception("Failed to parse attributes for search operation SelectByDate. value='" + value + "', propertyName = '" + operation.AttributeValueNull("propertyName") + "', relationalOperator='" + operation.AttributeValueNull("relationalOperator") + "'");
                }

                // The date clause travels as extendedSearchFilter, so FindUsers still applies the
                // With filter or the default user filter alongside it.
                using (var searchResult = FindUsers(adHelper, false, filter))
                {
                    if ((searchResult != null) && (searchResult.Count > 0))
                    {
                        operationResponse.SearchResult = new SearchResult();
                        operationResponse.RecordsFoundCount = searchResult.Count;

                        // Each search hit becomes one response entry, indexed by its position in
                        // the search result.
                        for (var i = 0; i < searchResult.Count; i++)
                            operationResponse.SearchResult.DirectoryEntries.Add(CreateDirectoryEntryResponse(operationResponse, i, searchResult[i], With.returnProperties, GetName(searchResult[i]), searchResult[i].Path, GetObjectCategory(searchResult[i])));
                    }
                    else
                    {
                        EvaluateExpectedMatchCount(operationResponse);
                    }
                }
            }
            catch (Exception ex)
            {
                // This outer catch also catches the exception from the inner try and the one from
                // EvaluateExpectedMatchCount, and wraps both in a generic message. The specific
                // text survives only as InnerException, which reaches ExceptionMessageExtended
                // through ex.ToString in Execute.
                operationResponse.ReturnStatus = ReturnStatusEnum.Failed;
                throw new Exception($"Failed to perform the SelectByDate operation with provided search options.", ex);
            }

            // Reached only when nothing above threw, including the empty-result case where
            // expectedMatchCount is not set.
            operationResponse.ReturnStatus = ReturnStatusEnum.Success;
        }

        /// <summary>
        /// Returns every user matched by FindUsers with the With settings unchanged. No
        /// ReturnStatus is set here.
        /// </summary>
        private void SelectOperation(ActiveDirectoryHelper adHelper, Operation operationResponse)
        {
            using (var searchResult = FindUsers(adHelper, false))
            {
                if ((searchResult != null) && (searchResult.Count > 0))
                {
                    operationResponse.SearchResult = new SearchResult();
                    operationResponse.RecordsFoundCount = searchResult.Count;

                    for (var i = 0; i < searchResult.Count; i++)
                        operationResponse.SearchResult.DirectoryEntries.Add(CreateDirectoryEntryResponse(operationResponse, i, searchResult[i], With.returnProperties, GetName(searchResult[i]), searchResult[i].Path, GetObjectCategory(searchResult[i])));
                }
                else
                {
                    EvaluateExpectedMatchCount(operationResponse);
                }
            }
        }

        /// <summary>
        /// Keeps only enabled users. RecordsFoundCount starts at the total number of hits and drops
        /// by one for each disabled hit: 5 hits with 2 disabled give a count of 3 and three
        /// entries. Entries keep their original search index i, so the indices can have gaps such
        /// as 0, 2 and 4.
        /// </summary>
        private void SelectActiveOperation(ActiveDirectoryHelper adHelper, Operation operationResponse)
        {
            using (var searchResult = FindUsers(adHelper, false))
            {
                if (searchResult != null)
                {
                    operationResponse.RecordsFoundCount = searchResult.Count;
                    operationResponse.SearchResult = new SearchResult();
                  
                    for (var i = 0; i < searchResult.Count; i++)
                    {
                        if (IsActive(searchResult[i]))
                            operationResponse.SearchResult.DirectoryEntries.Add(CreateDirectoryEntryResponse(operationResponse, i, searchResult[i], With.returnProperties, GetName(searchResult[i]), searchResult[i].Path, GetObjectCategory(searchResult[i])));
                        else
                            operationResponse.RecordsFoundCount = operationResponse.RecordsFoundCount - 1;
                    }
                    // When every hit was disabled, or the collection was empty, SearchResult is
                    // dropped and the count is 0. EvaluateExpectedMatchCount is reached only when
                    // FindUsers returned null.
                    if (operationResponse.SearchResult.DirectoryEntries.Entries.Count == 0)
                        operationResponse.SearchResult = null;
                }
                else
                {
                    EvaluateExpectedMatchCount(operationResponse);
                }
            }
        }

        /// <summary>
        /// Returns true unless the account-disable bit is set in userAccountControl. The value is
        /// ANDed with the ADS_UF_ACCOUNTDISABLE flag, and any nonzero result means the account is
        /// disabled. A null result, or one without userAccountControl, returns false and is
        /// therefore treated as not active.
        /// </summary>
        public bool IsActive(System.DirectoryServices.SearchResult sr)
        {
            if (sr == null || !sr.Properties.Contains("userAccountControl"))
                return false;

            return !Convert.ToBoolean(
                    Convert.ToInt32(sr.Properties["userAccountControl"][0]) &
                    Convert.ToInt32(ADS_USER_FLAG_ENUM.ADS_UF_ACCOUNTDISABLE));
        }

        /// <summary>
        /// Mirror image of SelectActiveOperation: it keeps hits for which IsActive is false and
        /// decrements the count for each active one. Because IsActive returns false when
        /// userAccountControl is missing, such entries are reported here as disabled.
        /// </summary>
        private void SelectDisabledOperation(ActiveDirectoryHelper adHelper, Operation operationResponse)
        {
            using (var searchResult = FindUsers(adHelper, false))
            {
                if ((searchResult != null) && (searchResult.Count > 0))
                {
                    operationResponse.RecordsFoundCount = searchResult.Count;
                    operationResponse.SearchResult = new SearchResult();
                    // Remove all non disabled
                    for (var i = 0; i < searchResult.Count; i++)
                    {
                        if (!IsActive(searchResult[i]))// is disabled...
                            operationResponse.SearchResult.DirectoryEntries.Add(CreateDirectoryEntryResponse(operationResponse, i, searchResult[i], With.returnProperties, GetName(searchResult[i]), searchResult[i].Path, GetObjectCategory(searchResult[i])));
                        else
                            operationResponse.RecordsFoundCount = operationResponse.RecordsFoundCount - 1;
                    }
                    if (operationResponse.SearchResult.DirectoryEntries.Entries.Count == 0)
                        operationResponse.SearchResult = null;
                }
                else
                {
                    EvaluateExpectedMatchCount(operationResponse);
                }
            }
        }

        private void RecoverOperation(ActiveDirectoryHelper adHelper, Operation operationResponse)
        {
            try
            {
                using (var searchResult = FindUsers(adHelper, true))
                {
                    if ((searchResult != null) && (searchResult.Count > 0))
                    {
                        operationResponse.SearchResult = new SearchResult();
                        operationResponse.OperationResult = new OperationResult();
                        operationResponse.RecordsFoundCount = searchResult.Count;

                        for (var i = 0; i < searchResult.Count; i++)
                        {
                            var entry = searchResult[i].GetDirectoryEntry();

                            operationResponse.SearchResult.DirectoryEntries.Add(CreateDirectoryEntryResponse(operationResponse, i, searchResult[i], With.returnProperties, GetName(searchResult[i]), searchResult[i].Path, GetObjectCategory(searchResult[i])));

                            adHelper.RecoverDeleted(entry);

                            entry.RefreshCache();

                            operationResponse.OperationResult.DirectoryEntries.Add(CreateDirectoryEntryResponse(operationResponse, i, entry, With.returnProperties));

                            entry.Close();
                            entry.Dispose();
                        }
                    }
                    else
                    {
                        EvaluateExpectedMatchCount(operationResponse);
                    }
                }
            }
            catch (Exception)
            {
                EvaluateExpectedMatchCount(operationResponse);
            }
        }

        /// <summary>
        /// Returns the matched users with memberOf always among the returned properties. A non-null
        /// but empty search result still gets an empty SearchResult and a count of 0.
        /// </summary>
        private void GetGroupMembershipOperation(ActiveDirectoryHelper adHelper, Operation operationResponse)
        {
            using (var searchResult = FindUsers(adHelper, false))
            {
                if (searchResult != null)
                {
                    operationResponse.RecordsFoundCount = searchResult.Count;
                    operationResponse.SearchResult = new SearchResult();

                    // The property list is extended so that memberOf is always requested:
                    // "cn,mail" becomes "cn,mail,memberOf", and null or empty becomes "memberOf".
                    // IndexOf is case-sensitive and matches substrings, so "memberof" in lower
                    // case still gets ",memberOf" appended.
                    var returnAttributes = With.returnProperties;
                    if (string.IsNullOrEmpty(returnAttributes))
                        returnAttributes = "memberOf";

                    if (returnAttributes.IndexOf("memberOf") <= -1)
                    {
                        returnAttributes += ",memberOf";
                    }

                    for (var i = 0; i < searchResult.Count; i++)
                        operationResponse.SearchResult.DirectoryEntries.Add(CreateDirectoryEntryResponse(operationResponse, i, searchResult[i], returnAttributes, GetName(searchResult[i]), searchResult[i].Path, GetObjectCategory(searchResult[i])));
                }
                else
                {
                    EvaluateExpectedMatchCount(operationResponse);
                }
            }
        }

        /// <summary>
        /// Disables each matched user. SearchResult records the entries as found, and
        /// OperationResult records them after the change.
        /// </summary>
        private void DisableOperation(ActiveDirectoryHelper adHelper, Operation operationResponse)
        {
            using (var searchResult = FindUsers(adHelper, false))
            {
                if ((searchResult != null) && (searchResult.Count > 0))
                {
                    operationResponse.SearchResult = new SearchResult();
                    operationResponse.OperationResult = new OperationResult();
                    operationResponse.RecordsFoundCount = searchResult.Count;

                    for (int i = 0; i < searchResult.Count; i++)
                    {
                        var entry = searchResult[i].GetDirectoryEntry();
                        operationResponse.SearchResult.DirectoryEntries.Add(CreateDirectoryEntryResponse(operationResponse, i, searchResult[i], With.returnProperties, GetName(searchResult[i]), searchResult[i].Path, GetObjectCategory(searchResult[i])));

                        // The check reads the live DirectoryEntry through the helper's IsActive.
                        // Accounts that are already disabled are left untouched but are still
                        // listed in OperationResult.
                        if (adHelper.IsActive(entry))
                        {
                            adHelper.EnableOrDisableUser(entry, false);
                            // Reloads the entry so the response shows the changed state instead of
                            // cached values.
                            entry.RefreshCache();
                        }

                        // The index is the current number of OperationResult entries, which gives
                        // 0, 1, 2 and so on in processing order.
                        operationResponse.OperationResult.DirectoryEntries.Add(CreateDirectoryEntryResponse(operationResponse, operationResponse.OperationResult.DirectoryEntries.Entries.Count, entry, With.returnProperties));

                        entry.Close();
                        entry.Dispose();
                    }

                    // Every hit was added to SearchResult, so this equals the number of users
                    // processed.
                    operationResponse.RecordsFoundCount = operationResponse.SearchResult.DirectoryEntries.Entries.Count();
                }
                else
                {
                    EvaluateExpectedMatchCount(operationResponse);
                }
            }
        }

        /// <summary>
        /// Enables each matched user, following the same two-result pattern as DisableOperation.
        /// </summary>
        private void EnableOperation(ActiveDirectoryHelper adHelper, Operation operationResponse)
        {
            using (var searchResult = FindUsers(adHelper, false))
            {
                if ((searchResult != null) && (searchResult.Count > 0))
                {
                    operationResponse.RecordsFoundCount = searchResult.Count;
                    operationResponse.SearchResult = new SearchResult();
                    operationResponse.OperationResult = new OperationResult();

                    for (int i = 0; i < searchResult.Count; i++)
                    {
                        var entry = searchResult[i].GetDirectoryEntry();
                        operationResponse.SearchResult.DirectoryEntries.Add(CreateDirectoryEntryResponse(operationResponse, i, searchResult[i], With.returnProperties, GetName(searchResult[i]), searchResult[i].Path, GetObjectCategory(searchResult[i])));

                        // Unlike DisableOperation, the check here uses the state captured by the
                        // search, not the live entry.
                        if (!IsActive(searchResult[i]))
                        {
                            adHelper.EnableOrDisableUser(entry, true);
                            entry.RefreshCache();
                        }

                        var directoryEntryResponse =
                            CreateDirectoryEntryResponse(operationResponse, operationResponse.OperationResult.DirectoryEntries.Entries.Count, entry, With.returnProperties);
                        operationResponse.OperationResult.DirectoryEntries.Add(directoryEntryResponse);

                        entry.Close();
                        entry.Dispose();
                    }

                    operationResponse.RecordsFoundCount = operationResponse.SearchResult.DirectoryEntries.Entries.Count();
                }
                else
                {
                    EvaluateExpectedMatchCount(operationResponse);
                }
            }
        }

        /// <summary>
        /// Removes every matched user from each group named in the operation's Group children.
        /// OperationResult then lists the groups, not the users.
        /// </summary>
        private void RemoveFromGroupsOperation(ActiveDirectoryHelper adHelper, XElement operation, Operation operationResponse)
        {
            using (var searchResult = FindUsers(adHelper, false))
            {
                if ((searchResult != null) && (searchResult.Count > 0))
                {
                    operationResponse.RecordsFoundCount = searchResult.Count;
                    operationResponse.SearchResult = new SearchResult();
                    operationResponse.OperationResult = new OperationResult();

                    // The groups are resolved once and applied to every user.
                    var groups = SelectMembers(operation, "Group", adHelper);

                    for (var i = 0; i < searchResult.Count; i++)
                    {
                        operationResponse.SearchResult.DirectoryEntries.Add(CreateDirectoryEntryResponse(operationResponse, i, searchResult[i], With.returnProperties, GetName(searchResult[i]), searchResult[i].Path, GetObjectCategory(searchResult[i])));

                        if (groups != null && groups.Count > 0)
                        {
                            foreach (var group in groups)
                            {
                                // A fresh user entry is opened for each group and disposed right
                                // after that removal.
                                using (var userDirectoryEntry = searchResult[i].GetDirectoryEntry())
                                {
                                    adHelper.AddOrRemoveUserFromGroup(userDirectoryEntry, group, false);
                                }
                            }
                        }
                    }

                    // Group responses are indexed from 0 in the order SelectMembers returned them.
                    var entryCounter = 0;
                    foreach (var entry in groups)
                    {
                        var groupDirectoryEntryResponse = CreateDirectoryEntryResponse(operationResponse, entryCounter, entry, With.returnProperties);
                        operationResponse.OperationResult.DirectoryEntries.Add(groupDirectoryEntryResponse);
                        entryCounter++;
                    }
                }
                else
                {
                    EvaluateExpectedMatchCount(operationResponse);
                }
            }
        }

        /// <summary>
        /// Adds every matched user to each group named in the operation's Group children. One user
        /// entry is reused across all of that user's groups and closed afterwards.
        /// </summary>
        protected void AddToGroupsOperation(ActiveDirectoryHelper adHelper, XElement operation, Operation operationResponse)
        {
            using (var searchResult = FindUsers(adHelper, false))
            {
                if ((searchResult != null) && (searchResult.Count > 0))
                {
                    operationResponse.RecordsFoundCount = searchResult.Count;
                    operationResponse.SearchResult = new SearchResult();
                    operationResponse.OperationResult = new OperationResult();

                    var groups = SelectMembers(operation, "Group", adHelper);

                    for (var i = 0; i < searchResult.Count; i++)
                    {
                        var resultEntry = searchResult[i].GetDirectoryEntry();
                        operationResponse.SearchResult.DirectoryEntries.Add(CreateDirectoryEntryResponse(operationResponse, i, searchResult[i], With.returnProperties, GetName(searchResult[i]), searchResult[i].Path, GetObjectCategory(searchResult[i])));

                        if (groups != null && groups.Count > 0)
                        {
                            foreach (var entry in groups)
                            {
                                adHelper.AddOrRemoveUserFromGroup(resultEntry, entry, true);
                            }
                        }

                        resultEntry.Close();
                        resultEntry.Dispose();
                    }

                    // OperationResult lists the affected groups. When no groups were given it
                    // stays empty and is set to null below.
                    if (groups != null && groups.Count > 0)
                    {
                        var entryCount = 0;
                        foreach (var entry in groups)
                        {
                            var directoryEntryResponse = CreateDirectoryEntryResponse(operationResponse, entryCount, entry, With.returnProperties);
                            operationResponse.OperationResult.DirectoryEntries.Add(directoryEntryResponse);
                            entryCount++;
                        }
                    }

                    if (operationResponse.OperationResult.DirectoryEntries.Entries.Count == 0)
                        operationResponse.OperationResult = null;
                }
                else
                {
                    EvaluateExpectedMatchCount(operationResponse);
                }
            }
        }

        /// <summary>
        /// Moves each matched user under a destination built from the operation's CN, OU and DC
        /// attributes.
        /// </summary>
        private void MoveToOperation(ActiveDirectoryHelper adHelper, XElement operation, Operation operationResponse)
        {
            using (var searchResult = FindUsers(adHelper, false))
            {
                if ((searchResult != null) && (searchResult.Count > 0))
                {
                    operationResponse.RecordsFoundCount = searchResult.Count;
                    operationResponse.SearchResult = new SearchResult();
                    operationResponse.OperationResult = new OperationResult();

                   
                    for (int i = 0; i < searchResult.Count; i++)
                    {
                        var entry = searchResult[i].GetDirectoryEntry();
                       
                        operationResponse.SearchResult.DirectoryEntries.Add(CreateDirectoryEntryResponse(operationResponse, i, searchResult[i], With.returnProperties, GetName(searchResult[i]), searchResult[i].Path, GetObjectCategory(searchResult[i])));

                        // The destination is opened with the credentials and authentication type
                        // from ConnectionInfo, and the distinguished name comes from
                        // adHelper.GetDistinguishedName.
                        var destination = new DirectoryEntry(
                            adHelper.GetDistinguishedName(operation.AttributeValueNull("CN"), operation.AttributeValueNull("OU"), operation.Attribute("DC", true)),
                            ConnectionInfo.UserName,
                            ConnectionInfo.Password,
                            ConnectionInfo.AuthenticationType);

                        adHelper.Move(entry, destination);

                        // Reloads the destination after the move so its response reflects the
                        // directory's current state.
                        destination.RefreshCache();
                        // Only one destination response is recorded, however many users are moved.
                        // It is added on the first pass, with index 0.
                        if (operationResponse.OperationResult.DirectoryEntries.Entries.Count == 0)
                        {
                            var directoryEntryResponse = CreateDirectoryEntryResponse(operationResponse, i, destination, With.returnProperties);
                            operationResponse.OperationResult.DirectoryEntries.Add(directoryEntryResponse);
                        }

                        entry.Close();
                        entry.Dispose();
                    }
                }
                else
                {
                    EvaluateExpectedMatchCount(operationResponse);
                }

            }
        }

        /// <summary>
        /// Renames each matched user to "CN=" plus the operation's name attribute; for example,
        /// name "svc01" gives "CN=svc01". A null but successful search gives a count of 0 and no
        /// results.
        /// </summary>
        private void RenameOperation(ActiveDirectoryHelper adHelper, XElement operation, Operation operationResponse)
        {
            operationResponse.RecordsFoundCount = 0;

            using (var searchResult = FindUsers(adHelper, false))
            {
                if (searchResult != null)
                {
                    operationResponse.RecordsFoundCount = searchResult.Count;
                    operationResponse.SearchResult = new SearchResult();
                    operationResponse.OperationResult = new OperationResult();

                    for (int i = 0; i < searchResult.Count; i++)
                    {
                        var entry = searchResult[i].GetDirectoryEntry();

                        operationResponse.SearchResult.DirectoryEntries.Add(CreateDirectoryEntryResponse(operationResponse, i, searchResult[i], With.returnProperties, GetName(searchResult[i]), searchResult[i].Path, GetObjectCategory(searchResult[i])));

                        entry.Rename("CN=" + operation.Attribute("name", true));

                        // The rename is committed and the cache refreshed before the response is
                        // built, so OperationResult shows the new name.
                        entry.CommitChanges();
                        entry.RefreshCache();

                        var directoryEntryResponse = CreateDirectoryEntryResponse(operationResponse, i, entry, With.returnProperties);
                        operationResponse.OperationResult.DirectoryEntries.Add(directoryEntryResponse);

                        entry.Close();
                        entry.Dispose();
                    }
                }
                else
                {
                    EvaluateExpectedMatchCount(operationResponse);
                }
            }
        }

        /// <summary>
        /// Deletes every matched user. Both responses are built before adHelper.Delete runs, while
        /// the object can still be read, so OperationResult describes each user as it was just
        /// before deletion.
        /// </summary>
        private void DeleteOperation(ActiveDirectoryHelper adHelper, Operation operationResponse)
        {
            operationResponse.RecordsFoundCount = 0;

            using (var searchResult = FindUsers(adHelper, false))
            {
                if (searchResult != null)
                {
                    operationResponse.RecordsFoundCount = searchResult.Count;
                    operationResponse.SearchResult = new SearchResult();
                    operationResponse.OperationResult = new OperationResult();

                    for (int i = 0; i < searchResult.Count; i++)
                    {
                 
                        using (var entry = searchResult[i].GetDirectoryEntry())
                        {
                            operationResponse.SearchResult.DirectoryEntries.Add(CreateDirectoryEntryResponse(operationResponse, i, searchResult[i], With.returnProperties, GetName(searchResult[i]), searchResult[i].Path, GetObjectCategory(searchResult[i])));

                            var directoryEntryResponse = CreateDirectoryEntryResponse(operationResponse, i, entry, With.returnProperties);
                            operationResponse.OperationResult.DirectoryEntries.Add(directoryEntryResponse);

                            adHelper.Delete(entry);
                        }
                    }
                }
                else
                {
                    EvaluateExpectedMatchCount(operationResponse);
                }
            }
        }

        /// <summary>
        /// Applies property changes, an optional password and, on Active Directory, account-control
        /// flags to every matched user.
        /// </summary>
        private void UpdateOperation(ActiveDirectoryHelper adHelper, XElement operationXElement, Operation operationResponse)
        {
            using (var searchResult = FindUsers(adHelper, false))
            {
                if ((searchResult != null) && (searchResult.Count > 0))
                {
                    operationResponse.RecordsFoundCount = searchResult.Count;
                    operationResponse.SearchResult = new SearchResult();

                    for (int i = 0; i < searchResult.Count; i++)
                    {
                        var entry = searchResult[i].GetDirectoryEntry();

                        operationResponse.SearchResult.DirectoryEntries.Add(CreateDirectoryEntryResponse(operationResponse, i, searchResult[i], With.returnProperties, GetName(searchResult[i]), searchResult[i].Path, GetObjectCategory(searchResult[i])));

                        // Properties are parsed from the operation element on each pass, so every
                        // user receives the same set of changes.
                        var properties = GetProperties(operationXElement);

                        adHelper.Update(entry, properties);

                        var flags = operationXElement.AttributeValueNull("flags");
                        var removeFlags = operationXElement.AttributeValueNull("removeflags");

                        var NewPassword = operationXElement.ElementValueNull("password");

                        // SetPassword receives whatever ElementValueNull returned for the password
                        // element, including when that element is absent.
                        adHelper.SetPassword(NewPassword, entry);

                        // Flags are applied only on Active Directory, and only when at least one
                        // of flags or removeflags is given.
                        if (adHelper.IsActiveDirectory)
                        {
                            if(!string.IsNullOrEmpty(flags) || !string.IsNullOrEmpty(removeFlags))
                                adHelper.SetUserAccountControl(flags, removeFlags, entry, properties);
                        }

                        entry.RefreshCache();
                        // OperationResult is created on first use, so it exists only when at least
                        // one user was processed.
                        if (operationResponse.OperationResult == null)
                            operationResponse.OperationResult = new OperationResult();

                        var directoryEntryResponse = CreateDirectoryEntryResponse(operationResponse, i, entry, With.returnProperties);
                        operationResponse.OperationResult.DirectoryEntries.Add(directoryEntryResponse);

                        entry.Close();
                        entry.Dispose();
                    }
                }
                else
                {
                    EvaluateExpectedMatchCount(operationResponse);
                }
            }
        }

        /// <summary>
        /// Overload without an extra clause: it passes an empty extendedSearchFilter.
        /// </summary>
        protected SearchResultCollection FindUsers(ActiveDirectoryHelper adHelper, bool tombStoneSearch)
        {
            return FindUsers(adHelper, tombStoneSearch, string.Empty);
        }

        /// <summary>
        /// Builds the base filter for user lookups. A caller-supplied With.searchFilter is used as
        /// given, with the user account-type clause added to extendedSearchFilter on Active
        /// Directory. Otherwise a default filter is chosen by directory type. Scope, size limit and
        /// expected match count always come from With.
        /// </summary>
        protected SearchResultCollection FindUsers(ActiveDirectoryHelper adHelper, bool tombStoneSearch, string extendedSearchFilter)
        {
            // Has searchFilter been provided by Query Params?
            if (!string.IsNullOrEmpty(With.searchFilter))
            {
                // Ensure that AD Objects (such as Groups etc) don't mess up the output by extending filter always with accounttype (user)
                if(adHelper.IsActiveDirectory)
                {
                    // The check is case-insensitive because both sides are lower-cased. It looks
                    // only at With.searchFilter, so a filter such as "(cn=x)" leads to the
                    // account-type clause being appended after any clause the caller passed in.
                    if (With.searchFilter.Trim().ToLower().IndexOf("(sAMAccountType=805306368)".ToLower()) == -1)
                        extendedSearchFilter = extendedSearchFilter + "(sAMAccountType=805306368)";
                }

                return adHelper.Find(With.searchFilter, With.searchScope, tombStoneSearch, With.sizeLimit, With.expectedMatchCount, extendedSearchFilter);
            }
            else
            {
                // No search filter has been provided. Let's check the type of Directory Services being used and select a search filter based on the type of directory service.. So Active Directory etc will be fine and not mess up the output
                if (adHelper.IsActiveDirectory)
                    return adHelper.Find("&(sAMAccountType=805306368)", With.searchScope, tombStoneSearch, With.sizeLimit, With.expectedMatchCount, extendedSearchFilter);
                else
                    return adHelper.Find("&(objectClass=person)", With.searchScope, tombStoneSearch, With.sizeLimit, With.expectedMatchCount, extendedSearchFilter);
            }
     
        }

        /// <summary>
        /// Creates one user under the container found by the With search. The new object is named
        /// from the operation's name attribute and gets the parsed properties, the password and, on
        /// Active Directory, the account flags.
        /// </summary>
        protected void CreateOperation(ActiveDirectoryHelper adHelper, XElement operationXElement, Operation operationResponse)
        {
            // Only an empty value or "1" is accepted, because the search below targets exactly one
            // container.
            if (!string.IsNullOrEmpty(With.expectedMatchCount))
            {
                if (With.expectedMatchCount != "1")
                    throw new Exception(String.Format("Invalid value for Argument provided (expectedMatchCount='{0}'). A user can only exist in exactly 1 OU and the only valid value for a create operation is therefor '1'.", With.expectedMatchCount));
            }

            // The chosen filter is passed to Find as the extended clause, with size limit 1 and
            // expected match count "1". On a non-Active-Directory server with a caller filter, it
            // stays empty and the caller's filter alone must select the OU.
            string filter = "";

            // Creates search filter for organizational units
            // If AD, find objectClasses on group (OU) extra attributes are needed..
            if (adHelper.IsActiveDirectory)
            {
                filter = "(objectCategory=OrganizationalUnit)(objectClass=OrganizationalUnit)";
            }
            else
            {
                if (string.IsNullOrWhiteSpace(With.searchFilter))
                    filter = "(objectClass=organizationalUnit)";
            }

            // Searches for groups (OUs) using operation search filter..
            var searchResult = adHelper.Find(With.searchFilter, With.searchScope, false, 1, "1", filter);
            // A non-null but empty result leaves empty response containers and creates nothing.
            if (searchResult != null)
            {
                operationResponse.RecordsFoundCount = searchResult.Count;
                operationResponse.SearchResult = new SearchResult();
                operationResponse.OperationResult = new OperationResult();

                for (int i = 0; i < searchResult.Count; i++)
                {
                    var resultEntry = searchResult[i].GetDirectoryEntry();

                    operationResponse.SearchResult.DirectoryEntries.Add(CreateDirectoryEntryResponse(operationResponse, i, searchResult[i], With.returnProperties, GetName(searchResult[i]), searchResult[i].Path, GetObjectCategory(searchResult[i])));
                    
                    // Warnings raised while building the search response are moved aside so they
                    // are not mixed with those from the creation step.
                    var warnings = string.Empty;
                    if (!string.IsNullOrEmpty(operationResponse.Warnings))
                    {
                        warnings = operationResponse.Warnings;
                        operationResponse.Warnings = string.Empty;
                    }

                    var properties = GetProperties(operationXElement);

                    // Validate if user already exists...
                    var childEntry = adHelper.ChildExists(adHelper.IsActiveDirectory ? "CN" : "cn", operationXElement.Attribute("name", true),
                                            resultEntry);

                    string flags = operationXElement.AttributeValueNull("flags");
                    string removeFlags = operationXElement.AttributeValueNull("removeflags");
                    var newPassword = operationXElement.ElementValueNull("password");

                    // ChildExists looks for an object under the OU whose naming attribute equals
                    // the name attribute; null means the name is free.
                    if (childEntry == null)
                    {
                        // Active Directory uses naming attribute "CN" and class "user"; other
                        // directories use "cn" and "person".
                        using (var entry = adHelper.Create(adHelper.IsActiveDirectory ? "CN" : "cn", operationXElement.Attribute("name", true), adHelper.IsActiveDirectory ? "user" : "person", properties, resultEntry))
                        {
                            entry.UsePropertyCache = false;// remove saved property list, so evaluation works against AD instead.

                            adHelper.SetPassword(newPassword, entry);

                            // Unlike UpdateOperation, flags are applied here even when both flags
                            // and removeflags are empty.
                            if (adHelper.IsActiveDirectory)
                                adHelper.SetUserAccountControl(flags, removeFlags, entry, properties);

                            var directoryEntryResponse = CreateDirectoryEntryResponse(operationResponse, i, entry, With.returnProperties);

                            // Warnings produced while building the creation response are moved
                            // aside in the same way.
                            var warningsFromUpdate = string.Empty;
                            if (!string.IsNullOrEmpty(operationResponse.Warnings))
                            {
                                warningsFromUpdate = operationResponse.Warnings;
                                operationResponse.Warnings = string.Empty;
                            }

                            operationResponse.OperationResult.DirectoryEntries.Add(directoryEntryResponse);
                            entry.Close();
                            // The two warning sets are rejoined with labels: "a" and "b" become
                            // "SearchResult: a OperationResult: b".
                            if (!string.IsNullOrEmpty(warnings))
                                operationResponse.Warnings = $"SearchResult: {warnings} ";

                            if (!string.IsNullOrEmpty(warningsFromUpdate))
                                operationResponse.Warnings += $"OperationResult: {warningsFromUpdate}";
                        }
                    }
                    else
                    {
                        // OperationResult is cleared before throwing, so the failed record carries
                        // no result entries.
                        operationResponse.OperationResult = null;
                        throw new InvalidOperationException(String.Format("Create user operation failed. User '{0}' already exists.", operationXElement.Attribute("name", true)));
                    }
                   
                    resultEntry.Close();
                    resultEntry.Dispose();
                }

                // The collection was not opened in a using block, so it is disposed here after the
                // loop.
                searchResult.Dispose();
            }
            else
            {
                EvaluateExpectedMatchCount(operationResponse);
            }
        }
    }
}
