/*
 * Runs a batch of directory operations against group objects. Each operation is a child element of
 * the Operations XML and targets the groups matched by the search settings in With. Execute walks
 * those elements in order, creates a response record for each, sends it to a private handler
 * chosen by element name and stamps the elapsed time; the first failure marks its record as failed
 * and is rethrown, so later elements never run. Most handlers follow one pattern: search groups
 * through the shared ActiveDirectoryHelper, list each match in SearchResult, apply the change,
 * list the changed object in OperationResult, and drop OperationResult when it stays empty. When a
 * search finds nothing, EvaluateExpectedMatchCount decides whether that is an error, while Create
 * searches for OUs instead and makes or updates the named group inside each one.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Diagnostics;
using System.Linq;
using System.Xml.Linq;
using Gallerel.LDAP.Libraries.Common;
using Gallerel.LDAP.Libraries.Response;

namespace Gallerel.LDAP.Libraries
{
    /// <summary>
    /// All supported operations for Group object types.
    /// </summary>
    public class Group : LDAPHelper
    {
        /// <summary>
        /// With section in abstraction layer that wrap a manage a user group object.
        /// </summary>
        public With With { get; set; }
        /// <summary>
        /// Actual operations to perform on group object.
        /// </summary>
        public XElement Operations { get; set; }

        /// <summary>
        /// Execute operations for group object.
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="adHelper"></param>
        public void Execute(Entity entity, ActiveDirectoryHelper adHelper)
        {
            // With no Operations element the method returns at once, creating no records and
            // touching nothing in the directory.
            if (Operations != null)
            {
                // Position passed to CreateOperationRecord; it advances only after a handler
                // returns, and every failure is rethrown, so it always equals the index of the
                // element being run.
                int operationCount = 0;
                // Elements() yields only direct child elements in document order, so operations
                // run in the order they are written and any nested elements are left for the
                // handlers to read.
                foreach (var operationXElement in Operations.Elements())
                {
                    // The record is created before the try block, so the catch and finally below
                    // can always write status, messages and duration to it.
                    Operation operationResponse = CreateOperationRecord(entity, operationCount, operationXElement);

                    // Timing starts after the record is created, so the measured duration covers
                    // only the dispatch and the handler call.
                    Stopwatch opStopWatch = Stopwatch.StartNew();

                    try
                    {
                        // The full element name is compared, including any XML namespace and with
                        // exact case, so "select" or a namespaced Select element falls to the
                        // default branch and fails.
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
                            case "Add":
                                // Add and Remove share one handler; the boolean chooses whether
                                // the resolved members are added to or removed from each matched
                                // group.
                                AddOrRemoveMemberOperation(adHelper, operationXElement, operationResponse, true);
                                break;
                            case "Remove":
                                AddOrRemoveMemberOperation(adHelper, operationXElement, operationResponse, false);
                                break;
                            case "SelectMembers":
                                SelectMembersOperation(adHelper, operationXElement, operationResponse);
                                break;
                            default:
                                // The status is set before throwing, and the catch below sets it
                                // again along with the message text.
                                operationResponse.ReturnStatus = ReturnStatusEnum.Failed;
                                throw new NotImplementedException($"Batch Operation failed. Invalid operation for Batch provided. Operation '{operationXElement.Name}' is not recognized and cannot be executed.");
                        }

                        operationCount++;
                    }
                    catch (Exception ex)
                    {
                        // An OperationResult that was created but still holds no entries is
                        // cleared, so a failed record carries no empty result; one with entries is
                        // kept to show what had already been changed before the failure.
                        if (operationResponse.OperationResult != null && operationResponse.OperationResult.DirectoryEntries.Entries.Count == 0)
                        {
                            operationResponse.OperationResult = null;
                        }

                        operationResponse.ExceptionMessage = ex.Message;
                        // The extended text is the full exception output with the short message,
                        // already stored above, removed and each ampersand written as the XML
                        // entity &amp;. It is appended, so when AddOrRemoveMemberOperation has
                        // already stored a MissingMemberException's text, the text of the
                        // OperationCanceledException it then throws follows it.
                        operationResponse.ExceptionMessageExtended += ex.ToString().Replace(ex.Message, "").Replace("&", "&amp;");
                        operationResponse.ReturnStatus = ReturnStatusEnum.Failed;

                        // Rethrowing ends the foreach, so a single failed element stops every
                        // operation after it in the batch.
                        throw;
                    }
                    finally
                    {
                        // The finally block runs on success and on failure, so a failed record
                        // still gets its duration.
                        opStopWatch.Stop();

                        operationResponse.ExecutionDuration = opStopWatch.ElapsedMilliseconds;

                        System.Diagnostics.Trace.WriteLine($"Operation took '{operationResponse.ExecutionDuration}' milliseconds.");
                    }

                }
            }
        }

        /// <summary>
        /// Evaluate expected match count for when Group object not found.
        /// </summary>
        /// <param name="operationResponse"></param>
        protected void EvaluateExpectedMatchCount(Operation operationResponse)
        {
            // Called only when a group search came back null or empty, so the found count is set
            // to zero here.
            operationResponse.RecordsFoundCount = 0;

            // A null or empty expectedMatchCount means finding no group is accepted: the record
            // shows zero matches, no results, and the operation succeeds without changing
            // anything.
            if (!String.IsNullOrEmpty(With.expectedMatchCount))
            {
                operationResponse.ReturnStatus = ReturnStatusEnum.Failed;

                throw new System.InvalidOperationException($"Group operations failed and data was requested. expectedMatchCount={With.expectedMatchCount}. CN Part is '{With.CN}' and must NOT be provided for Create operations since a group should be created in group (OU). Remove CN part and retry operation if create operations were part of this batch.");
            }
        }

        /// <summary>
        /// Performe select operations for Group object.
        /// </summary>
        /// <param name="adHelper"></param>
        /// <param name="operationXElement"></param>
        /// <param name="operationResponse"></param>
        private void SelectOperation(ActiveDirectoryHelper adHelper, XElement operationXElement, Operation operationResponse)
        {
            // The With section supplies the filter, scope, size limit and expected count; the
            // collection is disposed when the using block ends.
            using (var groups = adHelper.FindGroups(   With.searchFilter,
                                                    With.searchScope,
                                                    false,
                                                    With.sizeLimit,
                                                    With.expectedMatchCount,
                                                    string.Empty))
            {
                if (groups != null && groups.Count > 0)
                {
                    // For example, three matching groups give RecordsFoundCount 3 and response
                    // entries indexed 0, 1 and 2.
                    operationResponse.RecordsFoundCount = groups.Count;

                    operationResponse.SearchResult = new Gallerel.LDAP.Libraries.Response.SearchResult();

                    for (int i = 0; i < groups.Count; i++)
                    {
                        // Each match becomes a response entry indexed by its position, holding the
                        // requested returnProperties together with the name, path and object
                        // category read from the search result.
                        operationResponse.SearchResult.DirectoryEntries.Add(CreateDirectoryEntryResponse(operationResponse, i, groups[i], this.With.returnProperties, GetName(groups[i]), groups[i].Path, GetObjectCategory(groups[i])));
                    }
                }
                else
                {
                    EvaluateExpectedMatchCount(operationResponse);
                }
            }
        }

        /// <summary>
        /// Performe Add or Remove Member Operation For Group object.
        /// </summary>
        /// <param name="adHelper"></param>
        /// <param name="operationXElement"></param>
        /// <param name="operationResponse"></param>
        /// <param name="add"></param>
        private void AddOrRemoveMemberOperation(ActiveDirectoryHelper adHelper, XElement operationXElement, Operation operationResponse, Boolean add)
        {
            // Matched groups are the targets; the members to add or remove come from the operation
            // element itself.
            using (var groups = adHelper.FindGroups(With.searchFilter,
                                                    With.searchScope,
                                                    false,
                                                    With.sizeLimit,
                                                    With.expectedMatchCount,
                                                    string.Empty))
            {
                if (groups != null && groups.Count > 0)
                {                    
                    operationResponse.RecordsFoundCount = groups.Count;

                    operationResponse.SearchResult = new Gallerel.LDAP.Libraries.Response.SearchResult();
                    // Created up front so the member entries below have somewhere to go; it is
                    // cleared again later if none are added.
                    operationResponse.OperationResult = new OperationResult();

                    // Stays null when the member lookup throws, which skips every membership
                    // change and the member listing below.
                    List<System.DirectoryServices.DirectoryEntry> directoryEntries = null;

                    try
                    {
                        // The members are resolved once from the operation's "Member" children and
                        // then applied to every matched group.
                        directoryEntries = SelectMembers(operationXElement, "Member", adHelper);
                    }
                    catch (MissingMemberException mEx)
                    {
                        // The failure is recorded but not thrown yet, so the matched groups are
                        // still listed in SearchResult before the operation is cancelled further
                        // down.
                        operationResponse.ReturnStatus = ReturnStatusEnum.Failed;
                        operationResponse.ExceptionMessage = mEx.Message;
                        operationResponse.ExceptionMessageExtended = mEx.ToString();
                    }

                    for (int i = 0; i < groups.Count; i++)
                    {                        
                        // SearchResult entries cannot be modified, so a DirectoryEntry is opened
                        // for each group to apply membership changes.
                        System.DirectoryServices.DirectoryEntry group = groups[i].GetDirectoryEntry();

                        operationResponse.SearchResult.DirectoryEntries.Add(CreateDirectoryEntryResponse(operationResponse, i, groups[i], this.With.returnProperties, GetName(groups[i]), groups[i].Path, GetObjectCategory(groups[i])));

                        if (directoryEntries != null && directoryEntries.Count > 0)
                        {
                            foreach (var dirEntry in directoryEntries)
                            {
                                // Changes go group by group: two matched groups and three members
                                // give six AddOrRemoveUserFromGroup calls, the first three on
                                // group 0.
                                adHelper.AddOrRemoveUserFromGroup(dirEntry, group, add);                                
                            }                           
                        }

                        // The entry is not inside a using block here, so it is closed and disposed
                        // explicitly at the end of each iteration.
                        group.Close();
                        group.Dispose();
                    }

                    // Members are reported once after the loop rather than per group, so
                    // OperationResult lists each member a single time however many groups were
                    // changed.
                    if (directoryEntries != null && directoryEntries.Count > 0)
                    {
                        int memberCount = 0;
                        foreach (var memberDirectoryEntry in directoryEntries)
                        {
                            Gallerel.LDAP.Libraries.Response.DirectoryEntry operationDirectoryEntryResponse = CreateDirectoryEntryResponse(operationResponse, memberCount, memberDirectoryEntry, this.With.returnProperties);
                            operationResponse.OperationResult.DirectoryEntries.Add(operationDirectoryEntryResponse);
                            memberCount++;
                        }
                    }

                    // An OperationResult with no entries is removed from the record rather than
                    // sent back empty.
                    if (operationResponse.OperationResult.DirectoryEntries.Entries.Count == 0)
                    {
                        operationResponse.OperationResult = null;
                    }

                    // In this method the status is set to Failed only by the member lookup catch
                    // above, so the stored message is rethrown here for Execute to record and
                    // rethrow.
                    if (operationResponse.ReturnStatus == ReturnStatusEnum.Failed)
                    {
                        throw new OperationCanceledException(operationResponse.ExceptionMessage);
                    }
                }
                else
                {
                    // No matching group means no membership change; whether that fails depends on
                    // expectedMatchCount.
                    EvaluateExpectedMatchCount(operationResponse);
                }
            }
        }

        /// <summary>
        /// Performe Move To operation for Group object.
        /// </summary>
        /// <param name="adHelper"></param>
        /// <param name="operationXElement"></param>
        /// <param name="operationResponse"></param>
        private void MoveToOperation(ActiveDirectoryHelper adHelper, XElement operationXElement, Operation operationResponse)
        {
            using (var groups = adHelper.FindGroups(With.searchFilter,
                                                    With.searchScope,
                                                    false,
                                                    With.sizeLimit,
                                                    With.expectedMatchCount,
                                                    string.Empty))
            {
                // A null or empty collection goes to EvaluateExpectedMatchCount, so an
                // expectedMatchCount set with no matching group fails this operation.
                if (groups != null && groups.Count > 0)
                {
                    operationResponse.RecordsFoundCount = groups.Count;

                    operationResponse.SearchResult = new Gallerel.LDAP.Libraries.Response.SearchResult();
                    // OperationResult will list the destination container once for each group
                    // moved.
                    operationResponse.OperationResult = new OperationResult();

                    for (int i = 0; i < groups.Count; i++)
                    {
                        // The using block disposes each group entry after it is moved and
                        // reported.
                        using (var group = groups[i].GetDirectoryEntry())
                        {
                            operationResponse.SearchResult.DirectoryEntries.Add(CreateDirectoryEntryResponse(operationResponse, i, groups[i], this.With.returnProperties, GetName(groups[i]), groups[i].Path, GetObjectCategory(groups[i])));

                            // The destination is built from the CN, OU and DC attributes of the
                            // operation element, once per matched group, so every match is moved
                            // to the same place.
                            var newOU = new System.DirectoryServices.DirectoryEntry(adHelper.GetDistinguishedName(XElementHelper.AttributeValueNull(operationXElement, "CN"), XElementHelper.AttributeValueNull(operationXElement, "OU"), XElementHelper.Attribute(operationXElement, "DC", true)));

                            // The move uses the group's bound DirectoryEntry, not the read-only
                            // search result listed above.
                            adHelper.Move(group, newOU);

                            // RefreshCache loads the destination's properties so the response
                            // entry built next can read them.
                            newOU.RefreshCache();

                            // The result entry describes the destination container newOU rather
                            // than the moved group, and it reuses the group's index i.
                            operationResponse.OperationResult.DirectoryEntries.Add(CreateDirectoryEntryResponse(operationResponse, i, newOU, this.With.returnProperties));

                            group.Close();
                        }
                    }
                    groups.Dispose();

                    // Cleared when nothing was added, matching the other handlers.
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
        /// Rename operation for Group object.
        /// </summary>
        /// <param name="adHelper"></param>
        /// <param name="operationXElement"></param>
        /// <param name="operationResponse"></param>
        private void RenameOperation(ActiveDirectoryHelper adHelper, XElement operationXElement, Operation operationResponse)
        {
            using (var groups = adHelper.FindGroups(With.searchFilter,
                                                    With.searchScope,
                                                    false,
                                                    With.sizeLimit,
                                                    With.expectedMatchCount,
                                                    string.Empty))
            {
                if (groups != null && groups.Count > 0)
                {
                    // Every matched group is renamed with the same new name.
                    operationResponse.RecordsFoundCount = groups.Count;

                    operationResponse.SearchResult = new Gallerel.LDAP.Libraries.Response.SearchResult();
                    operationResponse.OperationResult = new OperationResult();

                    for (int i = 0; i < groups.Count; i++)
                    {
                        // The using block disposes each group entry once it is renamed and
                        // reported.
                        using (var group = groups[i].GetDirectoryEntry())
                        {
                            // The search result is listed before the rename, so SearchResult shows
                            // the old name and OperationResult the new one.
                            operationResponse.SearchResult.DirectoryEntries.Add(CreateDirectoryEntryResponse(operationResponse, i, groups[i], this.With.returnProperties, GetName(groups[i]), groups[i].Path, GetObjectCategory(groups[i])));

                            // The new relative name is "CN=" plus the name attribute, so
                            // name="Sales" renames the group to CN=Sales under its current parent.
                            group.Rename($"CN={XElementHelper.Attribute(operationXElement, "name", true)}");

                            // The rename is committed first, then the cache is reloaded so the
                            // response entry below reads the new name and path.
                            group.CommitChanges();
                            group.RefreshCache();

                            operationResponse.OperationResult.DirectoryEntries.Add(CreateDirectoryEntryResponse(operationResponse, i, group, this.With.returnProperties));

                            group.Close();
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
		/// Delete operation
		/// </summary>
		/// <param name="adHelper"></param>
		/// <param name="operationXElement"></param>
		/// <param name="operationResponse"></param>
		private void DeleteOperation(ActiveDirectoryHelper adHelper, XElement operationXElement, Operation operationResponse)
        {
            using (var groups = adHelper.FindGroups(With.searchFilter,
                                                    With.searchScope,
                                                    false,
                                                    With.sizeLimit,
                                                    With.expectedMatchCount,
                                                    string.Empty))
            {
                if (groups != null && groups.Count > 0)
                {
                    operationResponse.RecordsFoundCount = groups.Count;

                    operationResponse.SearchResult = new Gallerel.LDAP.Libraries.Response.SearchResult();
                    operationResponse.OperationResult = new OperationResult();

                    for (int i = 0; i < groups.Count; i++)
                    {
                        // The using block disposes each group entry after the delete call.
                        using (var group = groups[i].GetDirectoryEntry())
                        {
                            // The response entry is built from the search result before deleting,
                            // since the object can no longer be read from the directory
                            // afterwards.
                            var groupDirectoryEntryResponse = CreateDirectoryEntryResponse(operationResponse, i, groups[i], this.With.returnProperties, GetName(groups[i]), groups[i].Path, GetObjectCategory(groups[i]));

                            operationResponse.SearchResult.DirectoryEntries.Add(groupDirectoryEntryResponse);

                            // Deletion goes through adHelper rather than directly on the entry.
                            adHelper.Delete(group);

                            // The same response object is added to both lists, so a deleted group
                            // appears identically in SearchResult and OperationResult.
                            operationResponse.OperationResult.DirectoryEntries.Add(groupDirectoryEntryResponse);

                            group.Close();
                        }
                    }

                    if (operationResponse.OperationResult.DirectoryEntries.Entries.Count == 0)
                    {
                        operationResponse.OperationResult = null;
                    }
                    groups.Dispose();
                }
                else
                {
                    EvaluateExpectedMatchCount(operationResponse);
                }
            }
        }

		/// <summary>
		/// Update operations
		/// </summary>
		/// <param name="adHelper"></param>
		/// <param name="operationXElement"></param>
		/// <param name="operationResponse"></param>
		private void UpdateOperation(ActiveDirectoryHelper adHelper, XElement operationXElement, Operation operationResponse)
        {
            using (var groups = adHelper.FindGroups(With.searchFilter,
                                                    With.searchScope,
                                                    false,
                                                    With.sizeLimit,
                                                    With.expectedMatchCount,
                                                    string.Empty))
            {
                // As with MoveTo, a null or empty collection calls EvaluateExpectedMatchCount,
                // so no matches fails when expectedMatchCount is set.
                if (groups != null && groups.Count > 0)
                {
                    // Every matched group receives the same property values from the operation
                    // element.
                    operationResponse.RecordsFoundCount = groups.Count;

                    operationResponse.SearchResult = new Gallerel.LDAP.Libraries.Response.SearchResult();
                    operationResponse.OperationResult = new OperationResult();

                    for (int i = 0; i < groups.Count; i++)
                    {
                        // The using block disposes each group entry after it is updated and
                        // reported.
                        using (var group = groups[i].GetDirectoryEntry())
                        {
                            operationResponse.SearchResult.DirectoryEntries.Add(CreateDirectoryEntryResponse(operationResponse, i, groups[i], this.With.returnProperties, GetName(groups[i]), groups[i].Path, GetObjectCategory(groups[i])));

                            // The properties are parsed from the operation element inside the
                            // loop, once for each matched group.
                            var properties = GetProperties(operationXElement);

                            adHelper.Update(group, properties);

                            // RefreshCache reloads the entry from the directory, so the response
                            // built next shows the values after the update.
                            group.RefreshCache();

                            operationResponse.OperationResult.DirectoryEntries.Add(CreateDirectoryEntryResponse(operationResponse, i, group, this.With.returnProperties));

                            group.Close();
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
        /// Create group (if not already exists) in specified Organisation Object (OU)
        /// </summary>
        /// <param name="adHelper"></param>
        /// <param name="operationXElement"></param>
        /// <param name="operationResponse"></param>
        private void CreateOperation(ActiveDirectoryHelper adHelper, XElement operationXElement, Operation operationResponse)
        {
            // Create searches for OUs, not groups; the With filter selects the containers that
            // will hold the new group.
            using (var containerCollection = adHelper.FindOUs(
                                                        With.searchFilter,
                                                        With.searchScope,
                                                        false,
                                                        With.sizeLimit,
                                                        With.expectedMatchCount,
                                                        string.Empty))
            {
                // When no container matches, this method sets no count, builds no results and
                // raises no error.
                if (containerCollection != null && containerCollection.Count > 0)
                {
                    // Parsed once and reused for every container, whether the group is created or
                    // updated there.
                    var properties = GetProperties(operationXElement);

                    operationResponse.RecordsFoundCount = containerCollection.Count;

                    operationResponse.SearchResult = new Gallerel.LDAP.Libraries.Response.SearchResult();
                    operationResponse.OperationResult = new OperationResult();

                    for (int i = 0; i < containerCollection.Count; i++)
                    {
                        // The using block disposes each container entry after its group is created
                        // or updated.
                        using (var container = containerCollection[i].GetDirectoryEntry())
                        {
                            operationResponse.SearchResult.DirectoryEntries.Add(CreateDirectoryEntryResponse(operationResponse, i, containerCollection[i], this.With.returnProperties, GetName(containerCollection[i]), containerCollection[i].Path, GetObjectCategory(containerCollection[i])));

                            // Looks under this container for a child whose CN equals the name
                            // attribute; a non-null result is used as the group entry from here
                            // on.
                            var group = adHelper.ChildExists("CN", XElementHelper.Attribute(operationXElement, "name", true), container);

                            if (group != null)
                            {
                                // An existing group is updated only when allowUpdateIfExists is
                                // true; otherwise the operation fails.
                                if (XElementHelper.AttributeValueNull(operationXElement, "allowUpdateIfExists", false))
                                {
                                    adHelper.Update(group, properties);
                                }
                                else
                                {
                                    // Throwing leaves the remaining containers unprocessed, while
                                    // entries already added for earlier containers stay in the
                                    // record.
                                    throw new System.InvalidOperationException($"Create operation failed. Group '{group.Name}' already exists and update was not allowed by parameter 'allowUpdateIfExists' since it's value is false.");
                                }
                            }
                            else
                            {

                                // Creates the entry under the container as CN=name with "group" as
                                // its class and the parsed properties applied.
                                group = adHelper.Create(
                                    "CN",
                                    XElementHelper.Attribute(operationXElement, "name", true),
                                    "group",
                                    properties,
                                    container);
                            }

                            // The index is the number of entries already in OperationResult, so
                            // entries are numbered 0, 1, 2 in the order added; each container adds
                            // exactly one.
                            var groupDirectoryEntryResponse = CreateDirectoryEntryResponse(operationResponse, operationResponse.OperationResult.DirectoryEntries.Entries.Count, group, this.With.returnProperties);

                            operationResponse.OperationResult.DirectoryEntries.Add(groupDirectoryEntryResponse);
                            container.Close();
                        }
                    }

                    // With containers found, each one adds an entry, so this clears
                    // OperationResult only in the same way the other handlers do.
                    if (operationResponse.OperationResult.DirectoryEntries.Entries.Count == 0)
                    {
                        operationResponse.OperationResult = null;
                    }
                }
            }
        }

        /// <summary>
        /// Select members in Group.
        /// </summary>
        /// <param name="adHelper"></param>
        /// <param name="operationXElement"></param>
        /// <param name="operationResponse"></param>
        private void SelectMembersOperation(ActiveDirectoryHelper adHelper, XElement operationXElement, Operation operationResponse)
        {
            using (var groups = adHelper.FindGroups(With.searchFilter,
                                                    With.searchScope,
                                                    false,
                                                    With.sizeLimit,
                                                    With.expectedMatchCount,
                                                    string.Empty))
            {
                // The member lookup runs only for groups the search actually returned.
                if (groups != null && groups.Count > 0)
                {
                    operationResponse.RecordsFoundCount = groups.Count;

                    operationResponse.SearchResult = new Gallerel.LDAP.Libraries.Response.SearchResult();

                    for (int i = 0; i < groups.Count; i++)
                    {
                        // The group's response entry is kept in a variable because GetUsers
                        // attaches the member records to it.
                        var groupDirectoryEntryResponse = CreateDirectoryEntryResponse(operationResponse, i, groups[i], this.With.returnProperties, GetName(groups[i]), groups[i].Path, GetObjectCategory(groups[i]));

                        operationResponse.SearchResult.DirectoryEntries.Add(groupDirectoryEntryResponse);

                        // Members are nested under their group's entry in SearchResult, not placed
                        // in OperationResult.
                        GetUsers(groups[i], operationResponse, groupDirectoryEntryResponse, this.With.returnProperties);
                    }
                }
                else
                {
                    EvaluateExpectedMatchCount(operationResponse);
                }
            }
        }

        /// <summary>
        /// Retrieves Users, Members of Group.
        /// </summary>
        /// <param name="group"></param>
        /// <param name="operationResponse"></param>
        /// <param name="groupDirectoryEntryResponse"></param>
        /// <param name="returnProperties"></param>
        private void GetUsers(System.DirectoryServices.SearchResult group, Operation operationResponse, Gallerel.LDAP.Libraries.Response.DirectoryEntry groupDirectoryEntryResponse, string returnProperties)
        {
            // A group whose search result has no "member" value gets no Records collection at all,
            // rather than an empty one.
            if (group != null && group.Properties.Contains("member"))
            {
                groupDirectoryEntryResponse.Records = new Gallerel.LDAP.Libraries.Response.DirectoryEntries();

                // A separate helper on the same ConnectionInfo is used, so changing its dcPart
                // does not affect the adHelper the other handlers share.
                var adHelper = new ActiveDirectoryHelper(ConnectionInfo);

                for (int i = 0; i < group.Properties["member"].Count; i++)
                {
                    // Each member value is a distinguished name; setting it as dcPart makes the
                    // base search below read exactly that object.
                    adHelper.dcPart = $"{group.Properties["member"][i]}";

                    // A base-scope search with size limit 1 and expected count "1" looks up only
                    // the object at dcPart, and its first result is reported.
                    using (var directoryCollection = adHelper.Find(string.Empty, System.DirectoryServices.SearchScope.Base, false, 1, "1", string.Empty))
                    {
                        // Member entries are numbered by their position in the member attribute,
                        // so the third member value gets index 2.
                        groupDirectoryEntryResponse.Records.Add(CreateDirectoryEntryResponse(operationResponse, i, directoryCollection[0], this.With.returnProperties, GetName(directoryCollection[0]), directoryCollection[0].Path, GetObjectCategory(directoryCollection[0])));
                    }
                }
            }
        }
    }
}
