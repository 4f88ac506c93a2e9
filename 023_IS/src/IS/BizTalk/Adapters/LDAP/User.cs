/*
 * Runs a batch of user directory operations against Active Directory or another LDAP directory
 * through ActiveDirectoryHelper. The operations are the child elements of an XML Operations
 * element. Execute walks each element, creates a response record, dispatches on the element name
 * to one operation method and times the call. Most operation methods first locate users with
 * FindUsers, which combines the With search settings with a user-class filter. They then record
 * each match in the record's SearchResult and each changed entry in OperationResult. When a search
 * finds nothing, EvaluateExpectedMatchCount decides whether that is an error, and any failure
 * marks the record Failed and is rethrown, ending the batch.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices;
using System.Linq;
using System.Xml.Linq;
using VALRITO.LDAPAdapter.Common.ActiveDirectory;
using IS.BizTalk.Adapters.LDAP.Response;
using VALRITO.Models.Generic;
using IS.BizTalk.Adapters.LDAP.Common;
using DirectoryEntry = System.DirectoryServices.DirectoryEntry;
using SearchResult = IS.BizTalk.Adapters.LDAP.Response.SearchResult;

namespace IS.BizTalk.Adapters.LDAP
{
    /// <summary>
    /// Holds the settings for one batch; With must be set before Execute runs any operation,
    /// because every operation method and FindUsers read it.
    /// </summary>
    public class User : LDAPHelper
    {
        /// <summary>
        /// Search settings shared by every operation in the batch: searchFilter, searchScope,
        /// sizeLimit, expectedMatchCount and returnProperties are read from here, so all operations
        /// in one batch target the same set of entries.
        /// </summary>
        public With With { get; set; }
        /// <summary>
        /// Container whose child elements are the operations; each child's element name picks the
        /// operation and its attributes and child elements carry that operation's arguments.
        /// </summary>
        public XElement Operations { get; set; }

        private void PerformUserOperations(User batchUser)
        {
        }

        /// <summary>
        /// Runs the operations in document order, one response record per element, and stops at the
        /// first operation that throws because the catch block rethrows after filling in the
        /// record.
        /// </summary>
        public void Execute(Entity entity, ActiveDirectoryHelper adHelper)
        {
            // A null Operations makes the call a no-op, with no records created.
            if (Operations != null)
            {
                // Zero-based position of the current element, passed to CreateOperationRecord; it
                // only advances after an operation completes, which with rethrowing means it
                // always equals the element's position.
                int operationRecord = 0;
                foreach (var operation in Operations.Elements())
                {
                    // The record is created before the stopwatch starts, so its creation is not
                    // included in ExecutionDuration.
                    var userOperation = CreateOperationRecord(entity, operationRecord, operation);

                    var watch = Stopwatch.StartNew();

                    try
                    {
                        // Matching is exact and case-sensitive on XName.ToString, so a namespaced
                        // element yields "{namespace}Create" and falls through to the default
                        // branch.
                        switch (operation.Name.ToString())
                        {
                            case "Create":
                                CreateOperation(adHelper, operation, userOperation);
                                break;
                            case "Update":
                                UpdateOperation(adHelper, operation, userOperation);
                                break;
                            case "Delete":
                                DeleteOperation(adHelper, userOperation);
                                break;
                            case "Rename":
                                RenameOperation(adHelper, operation, userOperation);
                                break;
                            case "MoveTo":
                                MoveToOperation(adHelper, operation, userOperation);
                                break;
                            case "AddToGroups":
                                AddToGroupsOperation(adHelper, operation, userOperation);
                                break;
                            case "RemoveFromGroups":
                                RemoveFromGroupsOperation(adHelper, operation, userOperation);
                                break;
                            case "Enable":
                                EnableOperation(adHelper, userOperation);
                                break;
                            case "GetGroupMembership":
                                GetGroupMembershipOperation(adHelper, userOperation);
                                break;
                            case "Disable":
                                DisableOperation(adHelper, userOperation);
                                break;
                            case "Recover":
                                throw new NotImplementedException();
                            case "SelectDeleted":
                                throw new NotImplementedException();
                            case "SelectDisabled":
                                SelectDisabledOperation(adHelper, userOperation);
                                break;
                            case "SelectActive":
                                SelectActiveOperation(adHelper, userOperation);
                                break;
                            case "SelectByDate":
                                SelectByDateOperation(adHelper, userOperation, operation);
                                break;
                            case "Select":
                                SelectOperation(adHelper, userOperation);
                                break;
                            default:
                                userOperation.ReturnStatus = ReturnStatusEnum.NotExecuted;
                                // The status set just above is replaced with Failed by the catch
                                // block, so an unknown operation ends up reported as Failed with
                                // this message.
                                throw new NotImplementedException(string.Format("User Batch operation not performed. Invalid operation provided. Operation '{0}' is not recognized and cannot be executed.", operation.Name));
                        }
                    }
                    catch (Exception exception)
                    {
                        //handle error
                        var directoryServiceCOMException = exception as DirectoryServicesCOMException;
                        // DirectoryServicesCOMException carries the directory server's own error
                        // text in ExtendedErrorMessage, which is appended to the general message.
                        if (directoryServiceCOMException != null)
                        {
                            userOperation.ExceptionMessage = string.Format("{0} {1}", exception.Message, directoryServiceCOMException.ExtendedErrorMessage);
                        }
                        else
                        {
                            userOperation.ExceptionMessage = exception.Message;
                        }
                        // Result containers that were created but never filled are dropped so a
                        // failed record does not report an empty result list.
                        if (userOperation.OperationResult != null && userOperation.OperationResult.DirectoryEntries.Entries.Count == 0)
                        {
                            userOperation.OperationResult = null;
                        }
                        if (userOperation.SearchResult != null && userOperation.SearchResult.DirectoryEntries != null && userOperation.SearchResult.DirectoryEntries.Entries != null && userOperation.SearchResult.DirectoryEntries.Entries.Count() == 0)
                        {
                            userOperation.SearchResult = null;
                        }
                        // Failed is set last, after the messages, so it overrides any status the
                        // operation method set before throwing.
                        userOperation.ReturnStatus = ReturnStatusEnum.Failed;
                        // The full exception text, including stack and inner exceptions, is
                        // appended with ampersands replaced by the &amp; entity.
                        userOperation.ExceptionMessageExtended += exception.ToString().Replace("&", "&amp;");
                        // Rethrowing ends the foreach, so later operation elements in the batch
                        // are not run and get no record.
                        throw;
                    }
                    finally
                    {
                        // Runs on success and on failure, so every executed operation gets a
                        // duration in milliseconds, including the one that failed.
                        watch.Stop();
                        userOperation.ExecutionDuration = watch.ElapsedMilliseconds;
                        Trace.WriteLine(string.Format("Operation took '{0}' milliseconds.", userOperation.ExecutionDuration));

                        //force cleanup
                        GC.Collect();
                        GC.Collect();
                    }
                    operationRecord++;
                }
            }
        }
        private string GetInnerException(string exceptionMessage, Exception exception)
        {
            var innerException = exception.InnerException;
            if (innerException != null)
            {
                string innerMessage = innerException.Message;
                exceptionMessage = string.Format("{0}, InnerException: '{1}'", exceptionMessage, innerMessage);
                exceptionMessage = GetInnerException(exceptionMessage, innerException);
            }
            return exceptionMessage;
        }
        /// <summary>
        /// Called when a search found no entries: with no expectedMatchCount the empty result is
        /// accepted with RecordsFoundCount 0, but when an expected count was supplied the record is
        /// marked Failed and an InvalidOperationException is thrown, which Execute then records and
        /// rethrows.
        /// </summary>
        protected void EvaluateExpectedMatchCount(Operation operation)
        {
            operation.RecordsFoundCount = 0;
            if (!string.IsNullOrEmpty(With.expectedMatchCount)) //If expected match count was provided. Should be specified for all update, delete and move operations
            {
                operation.ReturnStatus = ReturnStatusEnum.Failed;
                throw new InvalidOperationException(string.Format("User operations failed and data was requested. expectedMatchCount='{0}'. CN Part is '{1}' and must NOT be provided for Create operations since a user should be created in group (OU). Remove CN part and retry operation if create operations were part of this batch.", With.expectedMatchCount, With.CN));
            }
        }
        /// <summary>
        /// Finds users whose date property compares to a given date, using the operation's
        /// propertyName, relationalOperator and value attributes to build an extra filter clause.
        /// </summary>
        private void SelectByDateOperation(ActiveDirectoryHelper adHelper, IS.BizTalk.Adapters.LDAP.Response.Operation operationResponse, XElement operation)
        {
            var filter = string.Empty;
            string value = string.Empty;
            try
            {
                // value is kept outside the try so the error message below can show the raw text
                // even when parsing fails.
                value = operation.AttributeValueNull("value");
                // DateTime.Parse throws on a missing or unreadable value, which the catch below
                // turns into the wrapped exception.
                DateTime dateValue = DateTime.Parse(value);
                // For propertyName "whenChanged" and relationalOperator ">=", the filter becomes
                // "(whenChanged>=" followed by the directory-formatted date from ToADDateString
                // and ")".
                filter = string.Format("({0}{1}{2})", operation.AttributeValueNull("propertyName"), operation.AttributeValueNull("relationalOperator"), adHelper.ToADDateString(dateValue));

                // The date clause is passed as the extended filter, so FindUsers adds it next to
                // the With search filter or the default user filter.
                using (var directoryEntries = FindUsers(adHelper, false, filter))
                {
                    if (directoryEntries != null && directoryEntries.Count > 0)
                    {
                        operationResponse.SearchResult = new SearchResult();
                        operationResponse.RecordsFoundCount = directoryEntries.Count;
                        for (int x = 0; x < directoryEntries.Count; x++)
                        {
                            // Each match is recorded with its index in the search results, its
                            // name, path and object category, and the With.returnProperties
                            // attributes.
                            operationResponse.SearchResult.DirectoryEntries.Add(CreateDirectoryEntryResponse(operationResponse, x, directoryEntries[x], With.returnProperties, GetName(directoryEntries[x]), directoryEntries[x].Path, GetObjectCategory(directoryEntries[x])));
                        }
                    }
                    else
                    {
                        // No matches: with an expectedMatchCount set this throws, and the catch
                        // below wraps that error as well.
                        EvaluateExpectedMatchCount(operationResponse);
                    }
                }
            }
            catch (Exception exception)
            {
                // Every failure in the try block, whether from parsing, searching or the
                // expected-count check, is reported through the same wrapped exception with the
                // original as its inner exception.
                operationResponse.ReturnStatus = ReturnStatusEnum.Failed;
                throw new Exception(string.Format("Failed to parse attributes for search operation SelectByDate. value='{0}'.", value), exception);
            }
            // Only reached when nothing threw, so Success also covers a search with zero matches
            // and no expected count.
            operationResponse.ReturnStatus = ReturnStatusEnum.Success;
        }
        /// <summary>
        /// Returns every user matched by the batch search, without changing anything; an empty or
        /// null search result goes to EvaluateExpectedMatchCount.
        /// </summary>
        private void SelectOperation(ActiveDirectoryHelper adHelper, Operation operationResponse)
        {
            using (var directoryEntries = FindUsers(adHelper, false))
            {
                if (directoryEntries != null && directoryEntries.Count > 0)
                {
                    operationResponse.SearchResult = new SearchResult();
                    operationResponse.RecordsFoundCount = directoryEntries.Count;
                    for (int x = 0; x < directoryEntries.Count; x++)
                    {
                        operationResponse.SearchResult.DirectoryEntries.Add(CreateDirectoryEntryResponse(operationResponse, x, directoryEntries[x], With.returnProperties, GetName(directoryEntries[x]), directoryEntries[x].Path, GetObjectCategory(directoryEntries[x])));
                    }
                }
                else
                {
                    EvaluateExpectedMatchCount(operationResponse);
                }
            }
        }

        /// <summary>
        /// Returns only matched users that IsActive reports as active, adjusting RecordsFoundCount
        /// to match.
        /// </summary>
        private void SelectActiveOperation(ActiveDirectoryHelper adHelper, Operation operationResponse)
        {
            using (var directoryEntries = FindUsers(adHelper, false))
            {
                // Only null is checked, so an empty collection skips EvaluateExpectedMatchCount
                // and ends with SearchResult set to null by the check below.
                if (directoryEntries != null)
                {
                    // The count starts at the number of matches and is decremented once per
                    // inactive entry; for 5 matches with 2 disabled it ends at 3.
                    operationResponse.RecordsFoundCount = directoryEntries.Count;
                    operationResponse.SearchResult = new SearchResult();
                    for (int x = 0; x < directoryEntries.Count; x++)
                    {
                        if (IsActive(directoryEntries[x]))
                        {
                            // The index passed is the position in the full search results, so the
                            // recorded entries can have gaps, such as 0, 2 and 4.
                            operationResponse.SearchResult.DirectoryEntries.Add(CreateDirectoryEntryResponse(operationResponse, x, directoryEntries[x], With.returnProperties, GetName(directoryEntries[x]), directoryEntries[x].Path, GetObjectCategory(directoryEntries[x])));
                        }
                        else
                        {
                            operationResponse.RecordsFoundCount = operationResponse.RecordsFoundCount - 1;
                        }
                    }

                    // When no match was active, SearchResult is cleared rather than left as an
                    // empty list.
                    if (operationResponse.SearchResult.DirectoryEntries.Entries.Count == 0)
                    {
                        operationResponse.SearchResult = null;
                    }
                }
                else
                {
                    EvaluateExpectedMatchCount(operationResponse);
                }
            }
        }
        /// <summary>
        /// Reads userAccountControl from the search result's property snapshot, taken at search
        /// time; a null result or a missing attribute counts as not active.
        /// </summary>
        public bool IsActive(System.DirectoryServices.SearchResult sr)
        {
            if (sr == null)
            {
                return false;
            }
            if (!sr.Properties.Contains("userAccountControl"))
            {
                return false;
            }
            // The value must be stored as an int; the entry is active when the 2 bit is clear, so
            // 16 gives 16 & 2 = 0 (active) and 18 gives 18 & 2 = 2 (not active).
            return !Convert.ToBoolean((int)sr.Properties["userAccountControl"][0] & 2);
        }

        /// <summary>
        /// Mirror of SelectActiveOperation: keeps matches that IsActive reports as not active and
        /// decrements RecordsFoundCount once for each active one; entries without
        /// userAccountControl count as disabled here.
        /// </summary>
        private void SelectDisabledOperation(ActiveDirectoryHelper adHelper, Operation operationResponse)
        {
            using (var directoryEntries = FindUsers(adHelper, false))
            {
                if (directoryEntries != null && directoryEntries.Count > 0)
                {
                    operationResponse.RecordsFoundCount = directoryEntries.Count;
                    operationResponse.SearchResult = new SearchResult();
                    for (int x = 0; x < directoryEntries.Count; x++)
                    {
                        if (!IsActive(directoryEntries[x]))
                        {
                            operationResponse.SearchResult.DirectoryEntries.Add(CreateDirectoryEntryResponse(operationResponse, x, directoryEntries[x], With.returnProperties, GetName(directoryEntries[x]), directoryEntries[x].Path, GetObjectCategory(directoryEntries[x])));
                        }
                        else
                        {
                            operationResponse.RecordsFoundCount = operationResponse.RecordsFoundCount - 1;
                        }
                    }

                    // When every match was active, SearchResult is cleared rather than left empty.
                    if (operationResponse.SearchResult.DirectoryEntries.Entries.Count == 0)
                    {
                        operationResponse.SearchResult = null;
                    }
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
                //handle searchfilter
                using (var directoryEntries = FindUsers(adHelper, true))
                {
                    if (directoryEntries != null && directoryEntries.Count > 0)
                    {
                        operationResponse.SearchResult = new SearchResult();
                        operationResponse.OperationResult = new OperationResult();
                        operationResponse.RecordsFoundCount = directoryEntries.Count;
                        for (int x = 0; x < directoryEntries.Count; x++)
                        {
                            DirectoryEntry directoryEntry = directoryEntries[x].GetDirectoryEntry();
                            operationResponse.SearchResult.DirectoryEntries.Add(CreateDirectoryEntryResponse(operationResponse, x, directoryEntries[x], With.returnProperties, GetName(directoryEntries[x]), directoryEntries[x].Path, GetObjectCategory(directoryEntries[x])));
                            adHelper.RecoverDeleted(directoryEntry);
                            directoryEntry.RefreshCache();
                            operationResponse.OperationResult.DirectoryEntries.Add(CreateDirectoryEntryResponse(operationResponse, x, directoryEntry, With.returnProperties));
                            directoryEntry.Close();
                            directoryEntry.Dispose();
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
        /// Returns every matched user with at least the memberOf attribute, so callers get group
        /// membership even if they asked for other attributes only.
        /// </summary>
        private void GetGroupMembershipOperation(ActiveDirectoryHelper adHelper, Operation operationResponse)
        {
            using (var directoryEntries = FindUsers(adHelper, false))
            {
                if (directoryEntries != null)
                {
                    // Only null is checked, so an empty collection yields an empty SearchResult
                    // instead of running EvaluateExpectedMatchCount.
                    operationResponse.RecordsFoundCount = directoryEntries.Count;
                    operationResponse.SearchResult = new SearchResult();
                    // With.returnProperties is copied into a local, so adding memberOf here does
                    // not change the setting seen by later operations in the batch.
                    string properties = With.returnProperties;
                    if (string.IsNullOrEmpty(properties))
                    {
                        properties = "memberOf"; //Set default property to return
                    }
                    // The check is case-sensitive, so "cn,mail" becomes "cn,mail,memberOf", while
                    // a list naming "memberof" in lower case also gets ",memberOf" appended.
                    if (properties.IndexOf("memberOf") <= -1)
                    {
                        properties += ",memberOf";
                    }
                    for (int x = 0; x < directoryEntries.Count; x++)
                    {
                        // Entries are recorded with the locally built property list, which always
                        // includes memberOf.
                        operationResponse.SearchResult.DirectoryEntries.Add(CreateDirectoryEntryResponse(operationResponse, x, directoryEntries[x], properties, GetName(directoryEntries[x]), directoryEntries[x].Path, GetObjectCategory(directoryEntries[x])));
                    }
                }
                else
                {
                    // Reached only when the search returned null.
                    EvaluateExpectedMatchCount(operationResponse);
                }
            }
        }

        /// <summary>
        /// Disables every matched user that is still active and reports each user both as found and
        /// in its state after the change.
        /// </summary>
        private void DisableOperation(ActiveDirectoryHelper adHelper, Operation operationResponse)
        {
            using (var directoryEntries = FindUsers(adHelper, false))
            {
                if (directoryEntries != null && directoryEntries.Count > 0)
                {
                    operationResponse.SearchResult = new SearchResult();
                    operationResponse.OperationResult = new OperationResult();
                    operationResponse.RecordsFoundCount = directoryEntries.Count;
                    for (int x = 0; x < directoryEntries.Count; x++)
                    {
                        // GetDirectoryEntry binds a live entry for the match, which is written to
                        // and then closed and disposed within the same iteration.
                        DirectoryEntry directoryEntry = directoryEntries[x].GetDirectoryEntry();
                        operationResponse.SearchResult.DirectoryEntries.Add(CreateDirectoryEntryResponse(operationResponse, x, directoryEntries[x], With.returnProperties, GetName(directoryEntries[x]), directoryEntries[x].Path, GetObjectCategory(directoryEntries[x])));
                        // The live entry is checked through adHelper, so users already disabled
                        // are left untouched but still appear in both result lists.
                        if (adHelper.IsActive(directoryEntry))
                        {
                            adHelper.EnableOrDisableUser(directoryEntry, false);
                            // Reloads the entry so the OperationResult entry built below reflects
                            // the disabled state and not the cached values.
                            directoryEntry.RefreshCache();
                        }
                        // The index is the current size of OperationResult, so entries are
                        // numbered 0, 1, 2 and so on.
                        operationResponse.OperationResult.DirectoryEntries.Add(CreateDirectoryEntryResponse(operationResponse, operationResponse.OperationResult.DirectoryEntries.Entries.Count, directoryEntry, With.returnProperties));
                        directoryEntry.Close();
                        directoryEntry.Dispose();
                    }

                    //Update RecordsFound
                    operationResponse.RecordsFoundCount = operationResponse.SearchResult.DirectoryEntries.Entries.Count();
                }
                else
                {
                    EvaluateExpectedMatchCount(operationResponse);
                }
            }
        }

        /// <summary>
        /// Enables every matched user that is not active and reports each user as found and as it
        /// is afterwards.
        /// </summary>
        private void EnableOperation(ActiveDirectoryHelper adHelper, Operation operationResponse)
        {
            using (var directoryEntries = FindUsers(adHelper, false))
            {
                if (directoryEntries != null && directoryEntries.Count > 0)
                {
                    operationResponse.RecordsFoundCount = directoryEntries.Count;
                    operationResponse.SearchResult = new SearchResult();
                    operationResponse.OperationResult = new OperationResult();
                    for (int x = 0; x < directoryEntries.Count; x++)
                    {
                        DirectoryEntry directoryEntry = directoryEntries[x].GetDirectoryEntry();
                        operationResponse.SearchResult.DirectoryEntries.Add(CreateDirectoryEntryResponse(operationResponse, x, directoryEntries[x], With.returnProperties, GetName(directoryEntries[x]), directoryEntries[x].Path, GetObjectCategory(directoryEntries[x])));
                        // The active check uses the search-time snapshot through IsActive, so an
                        // entry without userAccountControl is also passed to EnableOrDisableUser.
                        if (!IsActive(directoryEntries[x]))
                        {
                            adHelper.EnableOrDisableUser(directoryEntry, true);
                            // Reloads the entry so the result reflects the enabled state.
                            directoryEntry.RefreshCache();
                        }
                        Response.DirectoryEntry directoryEntryResult = CreateDirectoryEntryResponse(operationResponse, operationResponse.OperationResult.DirectoryEntries.Entries.Count, directoryEntry, With.returnProperties);
                        operationResponse.OperationResult.DirectoryEntries.Add(directoryEntryResult);
                        directoryEntry.Close();
                        directoryEntry.Dispose();
                    }
                    // Every match is added to SearchResult, so this recount equals the number of
                    // matches.
                    operationResponse.RecordsFoundCount = operationResponse.SearchResult.DirectoryEntries.Entries.Count();
                }
                else
                {
                    EvaluateExpectedMatchCount(operationResponse);
                }
            }
        }

        /// <summary>
        /// Removes every matched user from each group named in the operation element;
        /// OperationResult then lists the groups, not the users.
        /// </summary>
        private void RemoveFromGroupsOperation(ActiveDirectoryHelper adHelper, XElement operation, Operation operationResponse)
        {
            using (var directoryEntries = FindUsers(adHelper, false))
            {
                if (directoryEntries != null && directoryEntries.Count > 0)
                {
                    operationResponse.RecordsFoundCount = directoryEntries.Count;
                    operationResponse.SearchResult = new SearchResult();
                    operationResponse.OperationResult = new OperationResult();
                    // The group entries are resolved once from the operation element's Group items
                    // and reused for every user.
                    List<DirectoryEntry> memberDirectoryEntries = SelectMembers(operation, "Group", adHelper);

                    for (int x = 0; x < directoryEntries.Count; x++)
                    {
                        operationResponse.SearchResult.DirectoryEntries.Add(CreateDirectoryEntryResponse(operationResponse, x, directoryEntries[x], With.returnProperties, GetName(directoryEntries[x]), directoryEntries[x].Path, GetObjectCategory(directoryEntries[x])));
                        if (memberDirectoryEntries != null && memberDirectoryEntries.Count > 0)
                        {
                            foreach (var memberDirectoryEntry in memberDirectoryEntries)
                            {
                                // A fresh user entry is bound for each group and disposed right
                                // after its removal call.
                                using (DirectoryEntry directoryEntry = directoryEntries[x].GetDirectoryEntry())
                                {
                                    adHelper.AddOrRemoveUserFromGroup(directoryEntry, memberDirectoryEntry, false);
                                }
                            }
                        }
                    }

                    // Groups are numbered from 0 in the order SelectMembers returned them.
                    int counter = 0;
                    foreach (var memberDirectoryEntry in memberDirectoryEntries)
                    {
                        Response.DirectoryEntry operationResult = CreateDirectoryEntryResponse(operationResponse, counter, memberDirectoryEntry, With.returnProperties);
                        operationResponse.OperationResult.DirectoryEntries.Add(operationResult);
                        counter++;
                    }
                }
                else
                {
                    EvaluateExpectedMatchCount(operationResponse);
                }
            }
        }

        /// <summary>
        /// Adds every matched user to each group named in the operation element; OperationResult
        /// lists the groups, or is cleared when there were none.
        /// </summary>
        protected void AddToGroupsOperation(ActiveDirectoryHelper adHelper, XElement operation, Operation operationResponse)
        {
            using (var directoryEntries = FindUsers(adHelper, false))
            {
                if (directoryEntries != null && directoryEntries.Count > 0)
                {
                    operationResponse.RecordsFoundCount = directoryEntries.Count;
                    operationResponse.SearchResult = new SearchResult();
                    operationResponse.OperationResult = new OperationResult();
                    // The group entries are resolved once from the operation element's Group items
                    // and shared by all users.
                    List<DirectoryEntry> memberDirectoryEntries = SelectMembers(operation, "Group", adHelper);

                    for (int x = 0; x < directoryEntries.Count; x++)
                    {
                        // One live user entry is bound per match and used for all of that user's
                        // group additions before it is closed.
                        DirectoryEntry directoryEntry = directoryEntries[x].GetDirectoryEntry();
                        operationResponse.SearchResult.DirectoryEntries.Add(CreateDirectoryEntryResponse(operationResponse, x, directoryEntries[x], With.returnProperties, GetName(directoryEntries[x]), directoryEntries[x].Path, GetObjectCategory(directoryEntries[x])));
                        if (memberDirectoryEntries != null && memberDirectoryEntries.Count > 0)
                        {
                            foreach (var memberDirectoryEntry in memberDirectoryEntries)
                            {
                                adHelper.AddOrRemoveUserFromGroup(directoryEntry, memberDirectoryEntry, true);
                            }

                        }
                        directoryEntry.Close();
                        directoryEntry.Dispose();
                    }
                    // The groups are recorded once after all users are processed, numbered from 0.
                    if (memberDirectoryEntries != null && memberDirectoryEntries.Count > 0)
                    {
                        int counter = 0;
                        foreach (var memberDirectoryEntry in memberDirectoryEntries)
                        {
                            Response.DirectoryEntry operationResult = CreateDirectoryEntryResponse(operationResponse, counter, memberDirectoryEntry, With.returnProperties);
                            operationResponse.OperationResult.DirectoryEntries.Add(operationResult);
                            counter++;
                        }
                    }
                    // With no groups to add, OperationResult is cleared so the response shows no
                    // changed entries.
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
        /// Moves every matched user into the container described by the operation element and
        /// reports the destination container as the operation result.
        /// </summary>
        private void MoveToOperation(ActiveDirectoryHelper adHelper, XElement operation, Operation operationResponse)
        {
            using (var directoryEntries = FindUsers(adHelper, false))
            {
                if (directoryEntries != null && directoryEntries.Count > 0)
                {
                    operationResponse.RecordsFoundCount = directoryEntries.Count;
                    operationResponse.SearchResult = new SearchResult();
                    operationResponse.OperationResult = new OperationResult();
                    for (int x = 0; x < directoryEntries.Count; x++)
                    {
                        DirectoryEntry directoryEntry = directoryEntries[x].GetDirectoryEntry();
                        operationResponse.SearchResult.DirectoryEntries.Add(CreateDirectoryEntryResponse(operationResponse, x, directoryEntries[x], With.returnProperties, GetName(directoryEntries[x]), directoryEntries[x].Path, GetObjectCategory(directoryEntries[x])));
                        // The destination DN is built from the element's CN, OU and DC attributes
                        // and bound with the adapter's connection user name, password and
                        // authentication type.
                        DirectoryEntry destinationEntry = new DirectoryEntry(adHelper.GetDistinguishedName(operation.AttributeValueNull("CN"),
                                                                                                      operation.AttributeValueNull("OU"),
                                                                                                      operation.Attribute("DC", true)),
                                                                                                        ConnectionInfo.UserName,
                                                                                                        ConnectionInfo.Password,
                                                                                                        ConnectionInfo.AuthenticationType);
                        adHelper.Move(directoryEntry, destinationEntry);
                        // The destination is reloaded after the move so its recorded attributes
                        // are current.
                        destinationEntry.RefreshCache();
                        // The destination is recorded only on the first iteration, so
                        // OperationResult holds one entry with index 0 however many users were
                        // moved.
                        if (operationResponse.OperationResult.DirectoryEntries.Entries.Count == 0)
                        {
                            Response.DirectoryEntry operationResult = CreateDirectoryEntryResponse(operationResponse, x, destinationEntry, With.returnProperties);
                            operationResponse.OperationResult.DirectoryEntries.Add(operationResult);
                        }
                        directoryEntry.Close();
                        directoryEntry.Dispose();
                    }
                }
                else
                {
                    EvaluateExpectedMatchCount(operationResponse);
                }
            }
        }

        /// <summary>
        /// Renames every matched user by replacing its relative name with the operation's name
        /// attribute.
        /// </summary>
        private void RenameOperation(ActiveDirectoryHelper adHelper, XElement operation, Operation operationResponse)
        {
            // Reset first so the record reads 0 when the search returns null.
            operationResponse.RecordsFoundCount = 0;
            using (var directoryEntries = FindUsers(adHelper, false))
            {
                if (directoryEntries != null)
                {
                    operationResponse.RecordsFoundCount = directoryEntries.Count;
                    operationResponse.SearchResult = new SearchResult();
                    operationResponse.OperationResult = new OperationResult();
                    for (int x = 0; x < directoryEntries.Count; x++)
                    {
                        DirectoryEntry directoryEntry = directoryEntries[x].GetDirectoryEntry();
                        operationResponse.SearchResult.DirectoryEntries.Add(CreateDirectoryEntryResponse(operationResponse, x, directoryEntries[x], With.returnProperties, GetName(directoryEntries[x]), directoryEntries[x].Path, GetObjectCategory(directoryEntries[x])));
                        // The new relative name is "CN=" plus the name attribute, so a name of
                        // "svc01" gives "CN=svc01".
                        directoryEntry.Rename(string.Format("{0}={1}", "CN", operation.Attribute("name", true)));
                        // Changes are committed before RefreshCache so the reloaded entry shows
                        // the new name.
                        directoryEntry.CommitChanges();
                        directoryEntry.RefreshCache();
                        Response.DirectoryEntry operationResult = CreateDirectoryEntryResponse(operationResponse, x, directoryEntry,
                            With.returnProperties);
                        operationResponse.OperationResult.DirectoryEntries.Add(operationResult);
                        directoryEntry.Close();
                        directoryEntry.Dispose();
                    }
                }
                else
                {
                    EvaluateExpectedMatchCount(operationResponse);

                }
            }
        }

        /// <summary>
        /// Deletes every matched user, recording each one in both SearchResult and OperationResult
        /// before it is removed.
        /// </summary>
        private void DeleteOperation(ActiveDirectoryHelper adHelper, Operation operationResponse)
        {
            // Reset first so the record reads 0 when the search returns null.
            operationResponse.RecordsFoundCount = 0;
            using (var directoryEntries = FindUsers(adHelper, false))
            {
                if (directoryEntries != null)
                {
                    operationResponse.RecordsFoundCount = directoryEntries.Count;
                    operationResponse.SearchResult = new SearchResult();
                    operationResponse.OperationResult = new OperationResult();
                    for (int x = 0; x < directoryEntries.Count; x++)
                    {
                        using (DirectoryEntry directoryEntry = directoryEntries[x].GetDirectoryEntry())
                        {
                            operationResponse.SearchResult.DirectoryEntries.Add(CreateDirectoryEntryResponse(operationResponse, x, directoryEntries[x], With.returnProperties, GetName(directoryEntries[x]), directoryEntries[x].Path, GetObjectCategory(directoryEntries[x])));
                            // The operation result is built before adHelper.Delete, so it reflects
                            // the entry as it was just before deletion.
                            Response.DirectoryEntry operationResult = CreateDirectoryEntryResponse(operationResponse, x, directoryEntry, With.returnProperties);
                            operationResponse.OperationResult.DirectoryEntries.Add(operationResult);
                            adHelper.Delete(directoryEntry);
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
        /// Applies the operation element's properties, password and account control flags to every
        /// matched user, then records each user as found and as updated.
        /// </summary>
        private void UpdateOperation(ActiveDirectoryHelper adHelper, XElement operationXElement, Operation operationResponse)
        {
            using (var directoryEntries = FindUsers(adHelper, false))
            {
                if (directoryEntries != null && directoryEntries.Count > 0)
                {
                    operationResponse.RecordsFoundCount = directoryEntries.Count;
                    operationResponse.SearchResult = new SearchResult();
                    for (int x = 0; x < directoryEntries.Count; x++)
                    {
                        DirectoryEntry directoryEntry = directoryEntries[x].GetDirectoryEntry();
                        operationResponse.SearchResult.DirectoryEntries.Add(CreateDirectoryEntryResponse(operationResponse, x, directoryEntries[x], With.returnProperties, GetName(directoryEntries[x]), directoryEntries[x].Path, GetObjectCategory(directoryEntries[x])));
                        // Properties are read from the element again for each user, and the same
                        // values are applied to every match.
                        var properties = GetProperties(operationXElement);
                        {
                            // Properties are written first; the password and flag changes follow
                            // on the same live entry.
                            adHelper.Update(directoryEntry, properties);
                            string flags = operationXElement.AttributeValueNull("flags");
                            string removeflags = operationXElement.AttributeValueNull("removeflags");
                            // The password comes from a child element, not an attribute, and is
                            // passed to SetPassword even when the element is absent.
                            string password = operationXElement.ElementValueNull("password");
                            adHelper.SetPassword(password, directoryEntry);
                            // Account control flags are only handled on Active Directory and only
                            // when flags or removeflags is given.
                            if (adHelper.IsActiveDirectory)
                            {
                                if ((!string.IsNullOrEmpty(flags)) || (!string.IsNullOrEmpty(removeflags)))
                                {
                                    adHelper.SetUserAccountControl(flags, removeflags, directoryEntry, properties);
                                }
                            }
                            // Reloads the entry so the recorded result shows the values after all
                            // changes.
                            directoryEntry.RefreshCache();

                            // OperationResult is created on the first successful update, so it
                            // stays null if the first user's update throws.
                            if (operationResponse.OperationResult == null) operationResponse.OperationResult = new OperationResult();

                            Response.DirectoryEntry operationResult = CreateDirectoryEntryResponse(operationResponse, x, directoryEntry, With.returnProperties);
                            operationResponse.OperationResult.DirectoryEntries.Add(operationResult);
                            directoryEntry.Close();
                            directoryEntry.Dispose();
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
        /// Searches without an extra filter clause; see the overload below.
        /// </summary>
        protected SearchResultCollection FindUsers(ActiveDirectoryHelper adHelper, bool tombStoneSearch)
        {
            return FindUsers(adHelper, tombStoneSearch, string.Empty);
        }

        /// <summary>
        /// Chooses the base filter: the batch's searchFilter when set, otherwise a default user
        /// filter for the directory type; extendedSearchFilter, tombStoneSearch, searchScope,
        /// sizeLimit and expectedMatchCount are passed to Find unchanged.
        /// </summary>
        protected SearchResultCollection FindUsers(ActiveDirectoryHelper adHelper, bool tombStoneSearch, string extendedSearchFilter)
        {
            if (!string.IsNullOrEmpty(With.searchFilter))
            {
                // On Active Directory the sAMAccountType clause is added to the extra filter
                // unless the search filter already contains it, compared case-insensitively.
                if ((adHelper.IsActiveDirectory) && (With.searchFilter.Trim().ToLower().IndexOf("(sAMAccountType=805306368)".ToLower()) == -1))
                {
                    extendedSearchFilter += "(sAMAccountType=805306368)";
                }
                return adHelper.Find(With.searchFilter, With.searchScope, tombStoneSearch, With.sizeLimit, With.expectedMatchCount, extendedSearchFilter);
            }
            else if (adHelper.IsActiveDirectory)
            {
                // Default Active Directory filter when no search filter is set.
                return adHelper.Find("&(sAMAccountType=805306368)", With.searchScope, tombStoneSearch, With.sizeLimit, With.expectedMatchCount, extendedSearchFilter);
            }
            else
            {
                // Default filter for other LDAP directories when no search filter is set.
                return adHelper.Find("&(objectClass=person)", With.searchScope, tombStoneSearch, With.sizeLimit, With.expectedMatchCount, extendedSearchFilter);
            }
        }

        /// <summary>
        /// Creates one user named by the operation's name attribute inside the single container
        /// found by the batch search, failing if a child with that name already exists.
        /// </summary>
        protected void CreateOperation(ActiveDirectoryHelper adHelper, XElement operationXElement, Operation operationResponse)
        {
            // The comparison is on the string, so an empty value or exactly "1" passes and
            // anything else, such as "2" or "01", throws before any search.
            if (!string.IsNullOrEmpty(With.expectedMatchCount) && With.expectedMatchCount != "1")
            {
                throw new Exception(string.Format("Invalid value for Argument provided (expectedMatchCount='{0}'). A user can only exist in exactly 1 OU and the only valid value for a create operation is therefor '1'.", With.expectedMatchCount));
            }

            string extendedFilter = "";

            // On Active Directory the container search is limited to organizational units;
            // elsewhere that limit is added only when no search filter was given.
            if (adHelper.IsActiveDirectory)
            {
                extendedFilter = "(objectCategory=OrganizationalUnit)(objectClass=OrganizationalUnit)";
            }
            else
            {
                if (string.IsNullOrWhiteSpace(With.searchFilter)) extendedFilter = "(objectClass=organizationalUnit)";
            }

            //Confirm destination exists
            using (SearchResultCollection searchResultCollection = adHelper.Find(With.searchFilter, With.searchScope, false, 1, "1", extendedFilter))
            {
                // The container search uses a size limit of 1 and an expected count of "1"; a null
                // result goes to EvaluateExpectedMatchCount.
                if (searchResultCollection != null)
                {
                    operationResponse.RecordsFoundCount = searchResultCollection.Count;
                    operationResponse.SearchResult = new SearchResult();
                    operationResponse.OperationResult = new OperationResult();
                    for (int x = 0; x < searchResultCollection.Count; x++)
                    {
                        using (DirectoryEntry directoryEntry = searchResultCollection[x].GetDirectoryEntry())
                        {
                            operationResponse.SearchResult.DirectoryEntries.Add(CreateDirectoryEntryResponse(operationResponse, x, searchResultCollection[x], With.returnProperties, GetName(searchResultCollection[x]), searchResultCollection[x].Path, GetObjectCategory(searchResultCollection[x])));
                            // Warnings raised while recording the container are moved aside so
                            // they can be labelled separately from those raised while recording
                            // the new user.
                            string searchResultWarningMessages = string.Empty;
                            if (!string.IsNullOrEmpty(operationResponse.Warnings))
                            {
                                searchResultWarningMessages = operationResponse.Warnings;
                                operationResponse.Warnings = string.Empty;
                            }
                            var properties = GetProperties(operationXElement);
                            // The naming attribute is "CN" on Active Directory and "cn" elsewhere,
                            // and the same one is used to create the user below.
                            DirectoryEntry child = adHelper.ChildExists(adHelper.IsActiveDirectory ? "CN" : "cn", operationXElement.Attribute("name", true), directoryEntry);

                            string flags = operationXElement.AttributeValueNull("flags");
                            string removeflags = operationXElement.AttributeValueNull("removeflags");
                            string password = operationXElement.ElementValueNull("password");
                            if (child == null)
                            {
                                // The new entry's object class is "user" on Active Directory and
                                // "person" elsewhere, created with the element's properties inside
                                // the found container.
                                using (DirectoryEntry user = adHelper.Create(adHelper.IsActiveDirectory ? "CN" : "cn", operationXElement.Attribute("name", true), adHelper.IsActiveDirectory ? "user" : "person", properties, directoryEntry))
                                {
                                    user.UsePropertyCache = false;
                                    adHelper.SetPassword(password, user);
                                    if (adHelper.IsActiveDirectory)
                                    {
                                        // Unlike Update, account control is applied on every
                                        // Active Directory create, even when flags and removeflags
                                        // are both empty.
                                        adHelper.SetUserAccountControl(flags, removeflags, user, properties);
                                    }
                                    Response.DirectoryEntry operationResult = CreateDirectoryEntryResponse(operationResponse, x, user, With.returnProperties);
                                    string operationResultWarningMessages = string.Empty;
                                    if (!string.IsNullOrEmpty(operationResponse.Warnings))
                                    {
                                        operationResultWarningMessages = operationResponse.Warnings;
                                        operationResponse.Warnings = string.Empty;
                                    }
                                    operationResponse.OperationResult.DirectoryEntries.Add(operationResult);
                                    user.Close();
                                    // The two saved warning sets are joined with labels; search
                                    // warnings "A" and result warnings "B" give "SearchResult: A
                                    // OperationResult: B".
                                    if (!string.IsNullOrEmpty(searchResultWarningMessages))
                                    {
                                        operationResponse.Warnings = string.Format("SearchResult: {0} ", searchResultWarningMessages);
                                    }
                                    if (!string.IsNullOrEmpty(operationResultWarningMessages))
                                    {
                                        operationResponse.Warnings += string.Format("OperationResult: {0}", operationResultWarningMessages);
                                    }
                                }
                            }
                            else
                            {
                                // An existing user clears OperationResult and throws, which
                                // Execute then records as Failed.
                                operationResponse.OperationResult = null;
                                throw new InvalidOperationException(string.Format("Create user operation failed. User '{0}' already exists.", operationXElement.Attribute("name", true)));
                            }
                            directoryEntry.Close();
                            directoryEntry.Dispose();
                        }
                    }
                    // Disposes the collection before the enclosing using block also disposes it.
                    searchResultCollection.Dispose();
                }
                else
                {
                    EvaluateExpectedMatchCount(operationResponse);

                }
            }
        }
    }
}
