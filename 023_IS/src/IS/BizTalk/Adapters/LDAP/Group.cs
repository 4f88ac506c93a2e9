/*
 * Runs a batch of directory operations on groups, driven by an XML element whose children each
 * name one operation and by a shared With block that supplies the search filter, scope, size
 * limit, expected match count and properties to return. Execute walks the children in document
 * order, creates a response record for each, times it and dispatches by element name to a private
 * handler. Every handler except Create first finds groups with the adHelper and records each hit
 * in SearchResult. The changing handlers then apply their change to each hit and record the
 * resulting entries in OperationResult, dropping it when it ends up empty. Create instead searches
 * for OUs and makes or updates a group inside each one. When a group search finds nothing, the
 * handler defers to EvaluateExpectedMatchCount, which fails the operation if a match count was
 * demanded.
 */
using VALRITO.LDAPAdapter.Common.ActiveDirectory;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices;
using System.Linq;
using System.Xml.Linq;

namespace IS.BizTalk.Adapters.LDAP
{
    /// <summary>
    /// Handlers read their search settings from With on every call, so With must be set before
    /// Execute runs any operation; when Operations is null, Execute does nothing.
    /// </summary>
    public class Group : LDAPHelper
    {
        #region Parameters to Execute Operations
        /// <summary>
        /// Search settings shared by every operation in the batch: filter, scope, size limit,
        /// expected match count, returned properties, and a CN value that appears only in an error
        /// message.
        /// </summary>
        public With With { get; set; }
        /// <summary>
        /// Container element in which each child element is one operation; its name is compared as
        /// the full XName string, so a namespaced child would match no case and be rejected.
        /// </summary>
        public XElement Operations { get; set; }
        #endregion
        /// <summary>
        /// Operations run strictly in order, and the batch stops at the first failure: the catch
        /// block records the error on that operation's response and rethrows, so later children
        /// never run and the caller receives the exception.
        /// </summary>
        public void Execute(Response.Entity entity, ActiveDirectoryHelper adHelper)
        {
            if (Operations != null)
            {
                // Sequence number for response records; it advances only after an operation
                // succeeds, which is enough because any failure ends the loop.
                int id = 0;
                foreach (XElement operationXElement in Operations.Elements())
                {
                    // The record is created before the stopwatch and the try block, so a failing
                    // operation still has a record to carry its status, message and duration.
                    Response.Operation operationResponse = CreateOperationRecord(entity, id, operationXElement);
                    Stopwatch operationStopwatch = Stopwatch.StartNew();

                    try
                    {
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
                                AddOrRemoveMemberOperation(adHelper, operationXElement, operationResponse, true);
                                break;
                            case "Remove":
                                AddOrRemoveMemberOperation(adHelper, operationXElement, operationResponse, false);
                                break;
                            case "SelectMembers":
                                SelectMembersOperation(adHelper, operationXElement, operationResponse);
                                break;
                            // An unknown element name marks the record Failed and throws; the
                            // catch below then turns this into the batch-ending failure.
                            default:
                                operationResponse.ReturnStatus = Response.ReturnStatusEnum.Failed;
                                throw new NotImplementedException(String.Format("Batch Operation failed. Invalid operation for Batch provided. Operation '{0}' is not recognized and cannot be executed.", operationXElement.Name));
                        }
                        id++;
                    }
                    catch (Exception exc)
                    {
                        if (operationResponse.OperationResult != null && operationResponse.OperationResult.DirectoryEntries.Entries.Count == 0) //take potential prereads out again
                        {
                            operationResponse.OperationResult = null;
                        }
                        operationResponse.ExceptionMessage = exc.Message;
                        // The extended text is the full exception string with the message cut out,
                        // so the message is not stored twice, and ampersands are escaped as &amp;.
                        // Because of +=, this text is appended to anything a handler already
                        // stored, as AddOrRemoveMemberOperation does for missing members.
                        operationResponse.ExceptionMessageExtended += exc.ToString().Replace(exc.Message, "").Replace("&", "&amp;");
                        operationResponse.ReturnStatus = Response.ReturnStatusEnum.Failed;
                        throw;
                    }
                    finally
                    {
                        // Runs on success and failure alike, so ExecutionDuration is set in whole
                        // milliseconds and traced even when the operation throws.
                        operationStopwatch.Stop();
                        operationResponse.ExecutionDuration = operationStopwatch.ElapsedMilliseconds;
                        Trace.WriteLine(string.Format("Operation took '{0}' milliseconds.", operationResponse.ExecutionDuration));
                    }
                }
            }
        }

        /// <summary>
        /// Called when a group search returns nothing. Zero hits is accepted and leaves
        /// RecordsFoundCount at 0 when With.expectedMatchCount is null or empty. Otherwise the
        /// record is marked Failed and an InvalidOperationException ends the batch.
        /// </summary>
        protected void EvaluateExpectedMatchCount(Response.Operation operationResponse)
        {
            operationResponse.RecordsFoundCount = 0;
            if (!string.IsNullOrEmpty(With.expectedMatchCount))
            {
                operationResponse.ReturnStatus = Response.ReturnStatusEnum.Failed;
                throw new InvalidOperationException(String.Format("Group operations failed and data was requested. expectedMatchCount={0}. CN Part is '{1}' and must NOT be provided for Create operations since a group should be created in group (OU). Remove CN part and retry operation if create operations were part of this batch.",
                    With.expectedMatchCount, With.CN));
            }
        }
        /// <summary>
        /// Reporting only: each group found is added to SearchResult with the properties named in
        /// With.returnProperties, and no change call is made on the directory.
        /// </summary>
        private void SelectOperation(ActiveDirectoryHelper adHelper, XElement operationXElement, Response.Operation operationResponse)
        {
            using (SearchResultCollection r = adHelper.FindGroups(With.searchFilter, With.searchScope, false, With.sizeLimit, With.expectedMatchCount))
            {
                if (r != null && r.Count > 0)
                {
                    operationResponse.RecordsFoundCount = r.Count;
                    operationResponse.SearchResult = new Response.SearchResult();
                    for (int i = 0; i < r.Count; i++)
                    {
                        // The loop index is passed as the entry index, so entries are numbered 0
                        // to Count-1 in search order.
                        operationResponse.SearchResult.DirectoryEntries.Add(CreateDirectoryEntryResponse(operationResponse, i, r[i], With.returnProperties, GetName(r[i]), r[i].Path, GetObjectCategory(r[i])));
                    }
                }
                else
                {
                    EvaluateExpectedMatchCount(operationResponse);
                }
            }
        }
        /// <summary>
        /// Adds members to, or removes them from, every matched group (add true or false), applying
        /// the same member list to each group. For example, two groups and three members make six
        /// AddOrRemoveUserFromGroup calls.
        /// </summary>
        private void AddOrRemoveMemberOperation(ActiveDirectoryHelper adHelper, XElement operationXElement, Response.Operation operationResponse, Boolean add)
        {
            using (SearchResultCollection r = adHelper.FindGroups(With.searchFilter, With.searchScope, false, With.sizeLimit, With.expectedMatchCount))
            {
                if (r != null && r.Count > 0)
                {
                    operationResponse.RecordsFoundCount = r.Count;
                    operationResponse.SearchResult = new Response.SearchResult();
                    operationResponse.OperationResult = new Response.OperationResult();
                    // Members are resolved once, before the group loop, from the operation element
                    // using the "Member" name.
                    List<DirectoryEntry> members = null;
                    try
                    {
                        members = SelectMembers(operationXElement, "Member", adHelper);
                    }
                    catch (MissingMemberException mme) //no members or users found
                    {
                        // A MissingMemberException does not stop the method at once. The failure
                        // is recorded here, the groups are still listed in SearchResult with no
                        // membership change, and the exception is raised after the loop.
                        operationResponse.ReturnStatus = Response.ReturnStatusEnum.Failed;
                        operationResponse.ExceptionMessage = mme.Message;
                        operationResponse.ExceptionMessageExtended = mme.ToString();
                    }
                    for (int i = 0; i < r.Count; i++)
                    {
                        DirectoryEntry groupDirectoryEntry = r[i].GetDirectoryEntry();
                        operationResponse.SearchResult.DirectoryEntries.Add(CreateDirectoryEntryResponse(operationResponse, i, r[i], With.returnProperties, GetName(r[i]), r[i].Path, GetObjectCategory(r[i])));
                        if (members != null && members.Count > 0)
                        {
                            foreach (DirectoryEntry m in members)
                            {
                                adHelper.AddOrRemoveUserFromGroup(m, groupDirectoryEntry, add);
                            }
                        }
                        // Each group entry is closed once its members are processed; the member
                        // entries are kept for the report below.
                        groupDirectoryEntry.Close();
                        groupDirectoryEntry.Dispose();
                    }
                    // Members are reported once, indexed 0, 1, 2 and so on, rather than once per
                    // group, so OperationResult lists the members that were applied and not the
                    // groups.
                    if (members != null && members.Count > 0)
                    {
                        int m = 0;
                        foreach (DirectoryEntry i in members)
                        {
                            Response.DirectoryEntry directoryEntryResponse = CreateDirectoryEntryResponse(operationResponse, m, i, With.returnProperties);
                            operationResponse.OperationResult.DirectoryEntries.Add(directoryEntryResponse);
                            m++;
                        }
                    }
                    if (operationResponse.OperationResult.DirectoryEntries.Entries.Count == 0) //remove operation result if there are do not contain entries, to the operationresult has less data
                    {
                        operationResponse.OperationResult = null;
                    }

                    // Turns the recorded missing-member failure into an OperationCanceledException
                    // carrying the same message, so Execute still ends the batch. Execute then
                    // sets ExceptionMessage to that same text and appends the new trace to the
                    // stored extended text.
                    if (operationResponse.ReturnStatus == Response.ReturnStatusEnum.Failed)
                    {
                        throw new OperationCanceledException(operationResponse.ExceptionMessage);
                    }
                }
                else
                {
                    EvaluateExpectedMatchCount(operationResponse);
                }
            }
        }
        /// <summary>
        /// Moves every matched group into one destination container whose name is built from the
        /// operation's CN, OU and DC attributes; DC is required, while CN and OU may be absent.
        /// </summary>
        private void MoveToOperation(ActiveDirectoryHelper adHelper, XElement operationXElement, Response.Operation operationResponse)
        {
            using (SearchResultCollection r = adHelper.FindGroups(With.searchFilter, With.searchScope, false, With.sizeLimit, With.expectedMatchCount))
            {
                // A null or empty result goes to EvaluateExpectedMatchCount here.
                if (r != null && r.Count > 0)
                {
                    operationResponse.RecordsFoundCount = r.Count;
                    operationResponse.SearchResult = new Response.SearchResult();
                    operationResponse.OperationResult = new Response.OperationResult();
                    for (int i = 0; i < r.Count; i++)
                    {
                        using (DirectoryEntry de = r[i].GetDirectoryEntry())
                        {
                            operationResponse.SearchResult.DirectoryEntries.Add(CreateDirectoryEntryResponse(operationResponse, i, r[i], With.returnProperties, GetName(r[i]), r[i].Path, GetObjectCategory(r[i])));
                            // The destination entry is rebuilt for each group from the same
                            // attributes, so all matched groups land in the same container.
                            DirectoryEntry destinationFolder = new DirectoryEntry(adHelper.GetDistinguishedName(XElementHelper.AttributeValueNull(operationXElement, "CN"), XElementHelper.AttributeValueNull(operationXElement, "OU"), XElementHelper.Attribute(operationXElement, "DC", true)));
                            adHelper.Move(de, destinationFolder);
                            // The destination is reloaded before it is reported, and the
                            // OperationResult entry describes the destination container, not the
                            // moved group.
                            destinationFolder.RefreshCache();
                            operationResponse.OperationResult.DirectoryEntries.Add(CreateDirectoryEntryResponse(operationResponse, i, destinationFolder, With.returnProperties));
                            de.Close();
                        }
                    }
                    r.Dispose();
                    if (operationResponse.OperationResult.DirectoryEntries.Entries.Count == 0) //remove operation result if there are do not contain entries, to the operationresult has less data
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
        /// Renames every matched group to CN=&lt;name&gt;, where the name attribute is required.
        /// Each group is reported in SearchResult before the rename and in OperationResult after
        /// it.
        /// </summary>
        private void RenameOperation(ActiveDirectoryHelper adHelper, XElement operationXElement, Response.Operation operationResponse)
        {
            using (SearchResultCollection r = adHelper.FindGroups(With.searchFilter, With.searchScope, false, With.sizeLimit, With.expectedMatchCount))
            {
                if (r != null && r.Count > 0)
                {
                    operationResponse.RecordsFoundCount = r.Count;
                    operationResponse.SearchResult = new Response.SearchResult();
                    operationResponse.OperationResult = new Response.OperationResult();
                    for (int i = 0; i < r.Count; i++)
                    {
                        using (DirectoryEntry de = r[i].GetDirectoryEntry())
                        {
                            operationResponse.SearchResult.DirectoryEntries.Add(CreateDirectoryEntryResponse(operationResponse, i, r[i], With.returnProperties, GetName(r[i]), r[i].Path, GetObjectCategory(r[i])));
                            // For example, a name attribute of Sales gives the relative name
                            // CN=Sales; Rename changes only that part, so the group stays in its
                            // current container.
                            de.Rename(string.Format("{0}={1}", "CN", XElementHelper.Attribute(operationXElement, "name", true)));
                            de.CommitChanges();
                            // The change is committed and the entry then reloaded, so the
                            // OperationResult copy reflects the directory state after the rename.
                            de.RefreshCache();
                            operationResponse.OperationResult.DirectoryEntries.Add(CreateDirectoryEntryResponse(operationResponse, i, de, With.returnProperties));
                            de.Close();
                        }
                    }
                    if (operationResponse.OperationResult.DirectoryEntries.Entries.Count == 0) //remove operation result if there are do not contain entries, to the operationresult has less data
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
        /// Deletes every matched group and reports each one in both SearchResult and
        /// OperationResult.
        /// </summary>
        private void DeleteOperation(ActiveDirectoryHelper adHelper, XElement operationXElement, Response.Operation operationResponse)
        {
            using (SearchResultCollection r = adHelper.FindGroups(With.searchFilter, With.searchScope, false, With.sizeLimit, With.expectedMatchCount))
            {
                if (r != null && r.Count > 0)
                {
                    operationResponse.RecordsFoundCount = r.Count;
                    operationResponse.SearchResult = new Response.SearchResult();
                    operationResponse.OperationResult = new Response.OperationResult();
                    for (int i = 0; i < r.Count; i++)
                    {
                        using (DirectoryEntry de = r[i].GetDirectoryEntry())
                        {
                            // The response is built before Delete runs, while the entry can still
                            // be read, and the same object goes into both lists, so both describe
                            // the group as it was.
                            Response.DirectoryEntry directoryEntryResponse = CreateDirectoryEntryResponse(operationResponse, i, r[i], With.returnProperties, GetName(r[i]), r[i].Path, GetObjectCategory(r[i]));
                            operationResponse.SearchResult.DirectoryEntries.Add(directoryEntryResponse);
                            adHelper.Delete(de);
                            operationResponse.OperationResult.DirectoryEntries.Add(directoryEntryResponse);
                            de.Close();
                        }
                    }
                    if (operationResponse.OperationResult.DirectoryEntries.Entries.Count == 0) //remove operation result if there are do not contain entries, to the operationresult has less data
                    {
                        operationResponse.OperationResult = null;
                    }
                    r.Dispose();
                }
                else
                {
                    EvaluateExpectedMatchCount(operationResponse);
                }
            }
        }
        /// <summary>
        /// Writes the properties taken from the operation element to every matched group, and
        /// reports each group before and after the write.
        /// </summary>
        private void UpdateOperation(ActiveDirectoryHelper adHelper, XElement operationXElement, Response.Operation operationResponse)
        {
            using (SearchResultCollection r = adHelper.FindGroups(With.searchFilter, With.searchScope, false, With.sizeLimit, With.expectedMatchCount))
            {
                // As with MoveTo, an empty collection goes to the expectedMatchCount check.
                if (r != null && r.Count > 0)
                {
                    operationResponse.RecordsFoundCount = r.Count;
                    operationResponse.SearchResult = new Response.SearchResult();
                    operationResponse.OperationResult = new Response.OperationResult();

                    for (int i = 0; i < r.Count; i++)
                    {
                        using (DirectoryEntry de = r[i].GetDirectoryEntry())
                        {
                            operationResponse.SearchResult.DirectoryEntries.Add(CreateDirectoryEntryResponse(operationResponse, i, r[i], With.returnProperties, GetName(r[i]), r[i].Path, GetObjectCategory(r[i])));
                            // The property list is parsed again for each group from the same
                            // element, so every group receives the same properties.
                            List<ActiveDirectoryProperty> properties = GetProperties(operationXElement);
                            adHelper.Update(de, properties);
                            // The entry is reloaded after Update so the OperationResult copy shows
                            // the values now stored.
                            de.RefreshCache();
                            operationResponse.OperationResult.DirectoryEntries.Add(CreateDirectoryEntryResponse(operationResponse, i, de, With.returnProperties));
                            de.Close();
                        }
                    }
                    if (operationResponse.OperationResult.DirectoryEntries.Entries.Count == 0) //remove operation result if there are do not contain entries, to the operationresult has less data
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
        /// Searches for OUs rather than groups with With's filter, and creates the group named by
        /// the required name attribute as a CN child of each OU found, so three matching OUs give
        /// three groups. An empty OU search has no else branch here: no record data is set and no
        /// exception is raised.
        /// </summary>
        private void CreateOperation(ActiveDirectoryHelper adHelper, XElement operationXElement, Response.Operation operationResponse)
        {
            using (SearchResultCollection ous = adHelper.FindOUs(With.searchFilter, With.searchScope, false, With.sizeLimit, With.expectedMatchCount))
            {
                if (ous != null && ous.Count > 0)
                {
                    // Properties are parsed once and shared by every create or update in the loop.
                    List<ActiveDirectoryProperty> properties = GetProperties(operationXElement);

                    operationResponse.RecordsFoundCount = ous.Count;
                    operationResponse.SearchResult = new Response.SearchResult();
                    operationResponse.OperationResult = new Response.OperationResult();
                    for (Int32 i = 0; i < ous.Count; i++) //create groups in all OUs
                    {
                        using (DirectoryEntry parentDE = ous[i].GetDirectoryEntry())
                        {
                            operationResponse.SearchResult.DirectoryEntries.Add(CreateDirectoryEntryResponse(operationResponse, i, ous[i], With.returnProperties, GetName(ous[i]), ous[i].Path, GetObjectCategory(ous[i])));
                            // ChildExists gives the existing CN=<name> child of this OU, or null
                            // when there is none, and that result chooses between updating and
                            // creating.
                            DirectoryEntry createdGroup = adHelper.ChildExists("CN", XElementHelper.Attribute(operationXElement, "name", true), parentDE);
                            if (createdGroup != null)
                            {
                                // allowUpdateIfExists defaults to false, so an existing group
                                // fails the whole batch unless the element sets it to true; groups
                                // already created in earlier OUs of this loop are not undone here.
                                if (XElementHelper.AttributeValueNull(operationXElement, "allowUpdateIfExists", false))
                                {
                                    adHelper.Update(createdGroup, properties);
                                }
                                else
                                {
                                    throw new InvalidOperationException(string.Format("Create operation failed. Group '{0}' already exists and update was not allowed by parameter 'allowUpdateIfExists' since it's value is false.", createdGroup.Name));
                                }
                            }
                            else
                            {
                                createdGroup = adHelper.Create("CN", XElementHelper.Attribute(operationXElement, "name", true), "group", properties, parentDE);
                            }
                            // Indexed by the current OperationResult count, which matches i here
                            // because exactly one entry is added per OU.
                            Response.DirectoryEntry directoryEntryResponse = CreateDirectoryEntryResponse(operationResponse, operationResponse.OperationResult.DirectoryEntries.Entries.Count, createdGroup, With.returnProperties);
                            operationResponse.OperationResult.DirectoryEntries.Add(directoryEntryResponse);
                            parentDE.Close();
                        }
                    }
                    if (operationResponse.OperationResult.DirectoryEntries.Entries.Count == 0) //remove operation result if there are do not contain entries, to the operationresult has less data
                    {
                        operationResponse.OperationResult = null;
                    }
                }
            }
        }
        /// <summary>
        /// Lists every matched group in SearchResult and nests under each group one record per
        /// value of its member property.
        /// </summary>
        private void SelectMembersOperation(ActiveDirectoryHelper adHelper, XElement operationXElement, Response.Operation operationResponse)
        {
            using (SearchResultCollection groups = adHelper.FindGroups(With.searchFilter, With.searchScope, false, With.sizeLimit, With.expectedMatchCount))
            {
                if (groups != null && groups.Count > 0)
                {
                    operationResponse.RecordsFoundCount = groups.Count;
                    operationResponse.SearchResult = new Response.SearchResult();

                    for (int i = 0; i < groups.Count; i++)
                    {
                        Response.DirectoryEntry groupDirectoryEntryResponse = CreateDirectoryEntryResponse(operationResponse, i, groups[i], With.returnProperties, GetName(groups[i]), groups[i].Path, GetObjectCategory(groups[i]));
                        operationResponse.SearchResult.DirectoryEntries.Add(groupDirectoryEntryResponse);

                        GetUsers(groups[i], operationResponse, groupDirectoryEntryResponse, With.returnProperties);
                    }
                }
                else
                {
                    EvaluateExpectedMatchCount(operationResponse);
                }
            }
        }

        /// <summary>
        /// Reads members only from the search result's "member" property, so it sees them only if
        /// the search loaded that property; a group without it gets no Records list at all.
        /// </summary>
        private void GetUsers(SearchResult group, Response.Operation operationResponse, Response.DirectoryEntry groupDirectoryEntryResponse, string returnProperties)
        {
            if (group != null && group.Properties.Contains("member"))
            {
                groupDirectoryEntryResponse.Records = new Response.DirectoryEntries();

                // A separate helper built on the inherited ConnectionInfo is used, so the dcPart
                // changes below are made on that instance rather than on the helper passed to the
                // handlers.
                ActiveDirectoryHelper adHelper = new ActiveDirectoryHelper(ConnectionInfo);
                for (int i = 0; i < group.Properties["member"].Count; i++)
                {
                    // Each member value read from the group becomes the helper's dcPart before the
                    // lookup.
                    adHelper.dcPart = String.Format("{0}", group.Properties["member"][i]);
                    // An empty filter, Base scope, size limit 1 and expected count "1" read the
                    // single object that dcPart names. user[0] is used directly, so this search
                    // must return that object.
                    using (SearchResultCollection user = adHelper.Find("", SearchScope.Base, false, 1, "1"))
                    {
                        // The member index i numbers the records 0 to n-1 within each group and
                        // restarts for every group.
                        groupDirectoryEntryResponse.Records.Add(CreateDirectoryEntryResponse(operationResponse, i, user[0], With.returnProperties, GetName(user[0]), user[0].Path, GetObjectCategory(user[0])));
                    }
                }
            }
        }
    }
}
