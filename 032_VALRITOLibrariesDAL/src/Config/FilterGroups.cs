using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using VALRITO.Libraries.DAL.Base;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Config.Comparers;



// ReSharper disable once CheckNamespace
namespace VALRITO.Libraries.DAL.Config
{
    /// <summary>
    /// DAL object for the FilterGroup Model
    /// </summary>
    public class FilterGroups : DataAccess
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="FilterGroups" /> class.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        /// <param name="currentUser">The current user.</param>
        public FilterGroups(string connectionString, string currentUser) : base(connectionString, currentUser)
        {
        }



        /// <summary>
        /// Selects the by log view.
        /// </summary>
        /// <param name="logViewId">The log view identifier.</param>
        /// <returns>List&lt;VALRITO.Libraries.Model.Config.FilterGroup&gt;.</returns>
        public List<FilterGroup> SelectByLogView(int logViewId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@messageViewId", logViewId);

            // The log view id is passed to the procedure under the parameter name messageViewId.
            return Query(parameters, "cnfg_FilterGroups_SelectByMessageViewId");
        }


        /// <summary>
        /// Inserts the or updates the necessary FilterGroups and Filters
        /// </summary>
        /// <param name="logViewId">The message view identifier.</param>
        /// <param name="restrictionType">Type of the restriction.</param>
        /// <param name="filterGroups">The filter groups.</param>
        /// <param name="oldFilterGroups">The old filter groups.</param>
        /// <param name="correlationId">The correlation identifier.</param>
        /// <returns>List&lt;VALRITO.Libraries.Model.Config.FilterGroup&gt;.</returns>
        public List<FilterGroup> WithoutTransaction_InsertOrUpdate(int logViewId, RestrictionType restrictionType,
            List<FilterGroup> filterGroups, List<FilterGroup> oldFilterGroups, Guid correlationId)
        {
            // A null new list writes nothing and returns an empty list; a null old list means
            // everything is compared against nothing.
            if (filterGroups == null) { return (new List<FilterGroup>()); }
            if (oldFilterGroups == null) { oldFilterGroups = new List<FilterGroup>(); }

            var allFilters = this.GetAllFilters(filterGroups);
            var allOldFilters = this.GetAllFilters(oldFilterGroups);
            // Filters in the new tree that have no equal in the old tree, judged by
            // FilterComparer, lose their id so they are inserted as new rows and not updated.
            var removedFilters =
                ((allFilters.Except(allOldFilters, new FilterComparer())).ToList());
            foreach (var v in removedFilters)
            {
                v.FilterId = null;
            }

            var allFilterGroups = this.GetAllFilterGroups(filterGroups);
            var allOldFilterGroups = this.GetAllFilterGroups(oldFilterGroups);
            // Groups are treated the same way: a new group with no equal in the old tree gets a
            // null id and is inserted, together with its subtree keeping its parent link through
            // the recursion.
            var removedFilterGroups =
                ((allFilterGroups.Except(allOldFilterGroups, new FilterGroupComparer())).ToList());
            foreach (var fg in removedFilterGroups)
            {
                fg.FilterGroupId = null;
            }


            // The recursion starts at the root with a null parent id, and compares against the
            // flattened old lists so nested entries can be matched at any depth.
            return (this.WithoutTransaction_InsertOrUpdateFilterGroup(logViewId, restrictionType, null, filterGroups,
                allOldFilterGroups, allOldFilters, correlationId));
        }




        /// <summary>
        /// Deletes the FilterGroups and Filters that are not in the current FilterGroup
        /// </summary>
        /// <param name="logViewId">The log view identifier.</param>
        /// <param name="restrictionType">Type of the restriction.</param>
        /// <param name="filterGroups">The filter groups.</param>
        /// <param name="oldFilterGroups">The old filter groups.</param>
        /// <param name="correlationId">The correlation identifier.</param>
        internal void WithoutTransaction_Delete(int logViewId, RestrictionType restrictionType,
            List<FilterGroup> filterGroups, List<FilterGroup> oldFilterGroups, Guid correlationId)
        {
            // With no old groups there is nothing stored to remove.
            if (oldFilterGroups == null || oldFilterGroups.Count == 0) { return; }


            var allFilters = this.GetAllFilters(filterGroups);
            var allOldFilters = this.GetAllFilters(oldFilterGroups);
            var removedFilters =
                ((allOldFilters.Except(allFilters, new FilterComparer())).ToList());
            foreach (var v in removedFilters)
            {
                this.DeleteHard_Filter(v, correlationId);
            }

            var allFilterGroups = this.GetAllFilterGroups(filterGroups);
            var allOldFilterGroups = this.GetAllFilterGroups(oldFilterGroups);
            var removedFilterGroups =
                ((allOldFilterGroups.Except(allFilterGroups, new FilterGroupComparer())).ToList());
            foreach (var fg in removedFilterGroups)
            {
                // Each removed group is deleted on its own; its removed children are also in
                // removedFilterGroups because the old tree is flattened.
                this.DeleteHard_FilterGroup(fg, correlationId);
                // Children of a deleted group lose their parent id in memory, so later code
                // working on the old tree does not refer to a removed group.
                foreach (var rfg in allOldFilterGroups.Where(child => child.ParentFilterGroupId == fg.FilterGroupId))
                {
                    rfg.ParentFilterGroupId = null;
                }
            }
        }


        /// <summary>
        /// Gets all filters.
        /// </summary>
        /// <param name="filterGroups">The filter groups.</param>
        /// <returns>List&lt;Filter&gt;.</returns>
        private List<Filter> GetAllFilters(List<FilterGroup> filterGroups)
        {
            var filters = new List<Filter>();
            if (filterGroups == null) { return (filters); }

            foreach (var fg in filterGroups)
            {
                if (fg.Filters != null)
                {
                    filters.AddRange(fg.Filters);
                }

                // Recursion walks child groups at any depth; a null child list yields nothing.
                filters.AddRange(this.GetAllFilters(fg.FilterGroups));
            }

            return (filters);
        }

        /// <summary>
        /// Gets all filter groups.
        /// </summary>
        /// <param name="filterGroups">The filter groups.</param>
        /// <returns>System.Collections.Generic.List&lt;VALRITO.Libraries.Model.Config.FilterGroup&gt;.</returns>
        private List<FilterGroup> GetAllFilterGroups(List<FilterGroup> filterGroups)
        {
            var allFilterGroups = new List<FilterGroup>();
            if (filterGroups == null) { return (allFilterGroups); }

            // Parents are listed before their children, level by level.
            allFilterGroups.AddRange(filterGroups);
            foreach (var fg in filterGroups)
            {
                allFilterGroups.AddRange(this.GetAllFilterGroups(fg.FilterGroups));
            }

            return (allFilterGroups);
        }


        /// <summary>
        /// Inserts or updates the filter groups and their filters, including all child filter groups.
        /// </summary>
        /// <param name="logViewId">The message view identifier.</param>
        /// <param name="restrictionType">The restriction type.</param>
        /// <param name="parentFilterGroupId">The parent filter group identifier.</param>
        /// <param name="filterGroups">The filter groups.</param>
        /// <param name="oldAllFilterGroups"> the old filter groups that are already in db</param>
        /// <param name="oldFilters">the old filters that are already in db</param>
        /// <param name="correlationId">The correlation identifier.</param>
        /// <returns>List&lt;VALRITO.Libraries.Model.Config.FilterGroup&gt;.</returns>
        private List<FilterGroup> WithoutTransaction_InsertOrUpdateFilterGroup(int logViewId,
            RestrictionType restrictionType, int? parentFilterGroupId, List<FilterGroup> filterGroups,
            List<FilterGroup> oldAllFilterGroups, List<Filter> oldFilters, Guid correlationId)
        {
            if (filterGroups == null) { return (null); }
            foreach (var fg in filterGroups)
            {
                // Every group, including nested ones, takes the view, restriction type and parent
                // from the caller, overwriting what it held.
                fg.MessageViewId = logViewId;
                fg.RestrictionType = restrictionType;
                fg.ParentFilterGroupId = parentFilterGroupId;

                if (fg.FilterGroupId.HasValue)
                {
                    var idComparer = new FilterGroup_Id_Comparer();
                    var dataComparer = new FilterGroup_Data_Comparer();

                    // SingleOrDefault throws if two old groups match the same id.
                    var oldFg = oldAllFilterGroups.SingleOrDefault(fg2 => idComparer.Equals(fg2, fg));
                    // An update is sent only when the group is unknown among the old ones or its
                    // data changed, saving a round trip for unchanged groups.
                    if (oldFg == null || !dataComparer.Equals(fg, oldFg))
                    {
                        this.Update(fg, correlationId);
                    }
                }
                else
                {
                    // The id must be set before the filters and children below, as both use
                    // FilterGroupId.Value as their parent key.
                    fg.FilterGroupId = this.Insert(fg, correlationId).FilterGroupId;
                }

                var fs = new List<Filter>();
                // Filters must not be null here; a null list throws.
                foreach (var f in fg.Filters)
                {
                    f.FilterGroupId = fg.FilterGroupId.Value;
                    fs.Add(this.WithoutTransaction_InsertOrUpdateFilter(f, oldFilters, correlationId));
                }

                // The list is replaced by the rows returned from the database, which carry ids
                // assigned on insert.
                fg.Filters = fs;

                // Children are saved after their parent so they can reference its id.
                fg.FilterGroups =
                    this.WithoutTransaction_InsertOrUpdateFilterGroup(logViewId, restrictionType,
                        fg.FilterGroupId.Value, fg.FilterGroups, oldAllFilterGroups, oldFilters, correlationId);
            }

            return (filterGroups);
        }

        /// <summary>
        /// Clears the filter group ids and filter ids.
        /// </summary>
        /// <param name="filterGroups">The filter groups.</param>
        internal void ClearFilterGroupIdsAndFilterIds(List<FilterGroup> filterGroups)
        {
            if (filterGroups == null)
            {
                return;
            }

            foreach (var fg in filterGroups)
            {
                // Clearing every id makes the whole tree insert as new rows on the next save.
                fg.FilterGroupId = null;

                if (fg.Filters != null)
                {
                    foreach (var f in fg.Filters)
                    {
                        f.FilterId = null;
                    }
                }

                this.ClearFilterGroupIdsAndFilterIds(fg.FilterGroups);

            }
        }

        /// <summary>
        /// Deletes the hard filter group.
        /// </summary>
        /// <param name="filterGroup">The filter group.</param>
        /// <param name="correlationId">THe Correlation ID</param>
        private void DeleteHard_FilterGroup(FilterGroup filterGroup, Guid correlationId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@filterGroupId", filterGroup.FilterGroupId.Value);
            parameters.Add("@domainUser", this.currentUser);
            parameters.Add("@correlationId", correlationId);
            this.Execute(parameters, "cnfg_FilterGroups_DeleteHard");
        }


        /// <summary>
        /// Deletes the hard filter
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <param name="correlationId">The CorrelationId.</param>
        private void DeleteHard_Filter(Filter filter, Guid correlationId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@filterId", filter.FilterId.Value);
            parameters.Add("@domainUser", this.currentUser);
            parameters.Add("@correlationId", correlationId);
            this.Execute(parameters, "cnfg_Filters_DeleteHard");
        }


        /// <summary>
        /// Updates the specified filter group.
        /// </summary>
        /// <param name="filterGroup">The filter group.</param>
        /// <param name="correlationId">THe CorrelationID.</param>
        /// <returns>FilterGroup.</returns>
        private FilterGroup Update(FilterGroup filterGroup, Guid correlationId)
        {
            var parameters = this.CreateDefaultParameters(filterGroup, correlationId);
            parameters.Add("@filterGroupId", filterGroup.FilterGroupId.Value);
            // The procedure must return exactly one group, otherwise Single throws.
            return this.Query(parameters, "cnfg_FilterGroups_Update").Single();
        }

        /// <summary>
        /// Inserts the specified filter group.
        /// </summary>
        /// <param name="filterGroup">The filter group.</param>
        /// <param name="correlationId">THe CorrelationID.</param>
        /// <returns>FilterGroup.</returns>
        private FilterGroup Insert(FilterGroup filterGroup, Guid correlationId)
        {
            var parameters = this.CreateDefaultParameters(filterGroup, correlationId);
            var returnedFilterGroup = this.Query(parameters, "cnfg_FilterGroups_Insert").Single();
            // Only the new id is copied back; the caller's object is returned rather than the row
            // read back.
            filterGroup.FilterGroupId = returnedFilterGroup.FilterGroupId;
            return (filterGroup);
        }

        /// <summary>
        /// Creates the default filter group parameters.
        /// </summary>
        /// <param name="filterGroup">The filter group.</param>
        /// <param name="correlationId">the correlationID</param>
        /// <returns>DynamicParameters.</returns>
        private DynamicParameters CreateDefaultParameters(FilterGroup filterGroup, Guid correlationId)
        {
            var p = new DynamicParameters();

            if (filterGroup.ParentFilterGroupId != null)
            {
                p.Add("@parentFilterGroupId", filterGroup.ParentFilterGroupId.Value);
            }
            else
            {
                // The DbType is given so a null parent is still sent as a typed Int32 parameter.
                p.Add("@parentFilterGroupId", null, DbType.Int32);
            }


            p.Add("@logicalOperatorId", filterGroup.LogicalOperatorId);
            p.Add("@messageViewId", filterGroup.MessageViewId);
            p.Add("@isPostGroup", filterGroup.IsPostGroup);
            p.Add("@displayOrder", filterGroup.DisplayOrder);
            // The enum is passed as its integer value.
            p.Add("@restrictionType", (int) filterGroup.RestrictionType, DbType.Int32);
            p.Add("@domainUser", this.currentUser);
            p.Add("@correlationId", correlationId);

            return (p);
        }

        /// <summary>
        /// Inserts the or updates the filter.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <param name="oldFilters">The old filters.</param>
        /// <param name="correlationId">The correlation identifier.</param>
        /// <returns>VALRITO.Libraries.Model.Config.Filter.</returns>
        private Filter WithoutTransaction_InsertOrUpdateFilter(Filter filter, List<Filter> oldFilters, Guid correlationId)
        {
            var parameters = this.CreateDefaultFilterParameters(filter, correlationId);

            if (filter.FilterId.HasValue)
            {
                var idComparer = new Filter_Id_Comparer();
                // SingleOrDefault throws if two old filters share the id.
                var oldFilter = oldFilters.SingleOrDefault(fg => { return (idComparer.Equals(fg, filter)); });
                var dataComparer = new Filter_Data_Comparer();
                // Unchanged filters are returned as they are, without a database call.
                if (oldFilter == null || !dataComparer.Equals(filter, oldFilter))
                {
                    parameters.Add("@filterId", filter.FilterId.Value);
                    return this.Query_Filter(parameters, "cnfg_Filters_Update").Single();
                }
                else
                {
                    return (filter);
                }

            }


            // A filter without an id is always inserted; the returned row carries the new
            // FilterId.
            return this.Query_Filter(parameters, "cnfg_Filters_Insert").Single();
        }

        /// <summary>
        /// Creates the default filter parameters.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <param name="correlationId">the correlationId</param>
        /// <returns>DynamicParameters.</returns>
        private DynamicParameters CreateDefaultFilterParameters(Filter filter, Guid correlationId)
        {
            var p = new DynamicParameters();

            if (filter.SearchFieldId != null) { p.Add("@searchFieldId", filter.SearchFieldId.Value); }
            else { p.Add("@searchFieldId", null); }

            if (filter.EventDetailId != null) { p.Add("@eventDetailId", filter.EventDetailId.Value); }
            else { p.Add("@eventDetailId", null); }

            if (filter.EventCommentId != null) { p.Add("@eventCommentId", filter.EventCommentId.Value); }
            else { p.Add("@eventCommentId", null); }

            p.Add("@logicalOperatorId", filter.LogicalOperatorId);

            p.Add("@mathematicalOperatorId", filter.MathematicalOperatorId);

            p.Add("@postGroupOperatorId", filter.PostGroupOperatorId);

            p.Add("@filterGroupId", filter.FilterGroupId);

            p.Add("@displayOrder", filter.DisplayOrder);
            p.Add("@value", filter.Value);
            p.Add("@placeholder", filter.Placeholder);
            p.Add("@domainUser", this.currentUser);
            p.Add("@correlationId", correlationId);
            return (p);
        }

        /// <summary>
        /// Queries the specified procedure name.
        /// </summary>
        /// <param name="p">The p.</param>
        /// <param name="procedureName">Name of the procedure.</param>
        /// <returns>List&lt;Filter&gt;.</returns>
        private List<Filter> Query_Filter(DynamicParameters p, string procedureName)
        {
            // Each call opens its own connection, so the writes here do not share a transaction
            // unless the caller provides one.
            using (var conn = this.GetSqlConnection())
            {
                return conn.Query<Filter>(procedureName, p, commandType: CommandType.StoredProcedure).ToList();
            }
        }

        /// <summary>
        /// Queries the specified p.
        /// </summary>
        /// <param name="p">The p.</param>
        /// <param name="procedureName">Name of the procedure.</param>
        /// <returns>List&lt;FilterGroup&gt;.</returns>
        private List<FilterGroup> Query(DynamicParameters p, string procedureName)
        {
            FilterGroup current = null;
            var filterGroups = new List<FilterGroup>();


            using (var conn = this.GetSqlConnection())
            {




                // The mapper's return value is ignored; the result is built through the captured
                // current and filterGroups.
                conn.Query<FilterGroup, Filter, FilterGroup>(procedureName,
                    (fg, f) =>
                    {


                        //If its the first loop of this flat IN dataset then current wont be assigned yet
                        if (current == null || current.FilterGroupId != fg.FilterGroupId)
                        {
                            fg.Filters = new List<Filter>();
                            fg.FilterGroups = new List<FilterGroup>();
                            filterGroups.Add(fg);
                            current = fg;
                        }

                        //Not all FilterGroups will contain filters, but we will have them in the current dataset
                        if (f != null)
                        {
                            current.Filters.Add(f);
                        }

                        return current;
                    }, p, splitOn: "FilterId", commandType: CommandType.StoredProcedure);


            }


            // The flat rows hold every group of the view; only groups whose ParentFilterGroupId is
            // null become roots, and each child is attached under its parent. A group whose parent
            // is not among the rows is dropped from the result.
            return this.SetRecursiveChildrenFilterGroups(filterGroups, null);
        }

        /// <summary>
        /// Sets the recursive children filter groups.
        /// </summary>
        /// <param name="filterGroups">The filter groups.</param>
        /// <param name="parentFilterGroupId">The parent filter group identifier.</param>
        /// <returns>System.Collections.Generic.List&lt;VALRITO.Libraries.Model.Config.FilterGroup&gt;.</returns>
        private List<FilterGroup> SetRecursiveChildrenFilterGroups(List<FilterGroup> filterGroups,
            int? parentFilterGroupId)
        {
            if (filterGroups == null) { return (null); }

            var rtnVal = new List<FilterGroup>();
            foreach (var v in filterGroups.Where(fg => fg.ParentFilterGroupId == parentFilterGroupId))
            {
                rtnVal.Add(v);
                v.FilterGroups = this.SetRecursiveChildrenFilterGroups(filterGroups, v.FilterGroupId);
            }

            return (rtnVal);
        }






    }
}
