/*
 * Reads and writes display field configuration through SQL Server stored procedures using Dapper,
 * with the connection and current user coming from the DataAccess base class. The select methods
 * fill a DynamicParameters set and pass it to Query or QueryLogView, which turn one joined row set
 * into DisplayField objects with their linked details attached and then relabel two event detail
 * names. The internal WithoutTransaction methods compare a new list with an old list by display
 * field id. Delete methods remove ids that are only in the old list, and insert-or-update methods
 * add new ids and update those whose stored values changed. Each delete method has an
 * insert-or-update partner that takes the same old list.
 */
using Dapper;
using VALRITO.Libraries.Common.Generic;
using VALRITO.Libraries.Common.Sql.DAL.Dapper;
using VALRITO.Libraries.DAL.Base;
using VALRITO.Libraries.DAL.TableTypes;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Config.Comparers;
using VALRITO.Libraries.Model.Config.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace VALRITO.Libraries.DAL.Config {

    public class DisplayFields : DataAccess {

        public DisplayFields(string connectionString, string currentUser) : base(connectionString, currentUser) { }

        /// <summary>
        /// The true flag makes any call to this method a compile error, so it only forwards to
        /// SelectById.
        /// </summary>
        [Obsolete("Use SelectById", true)]
        public DisplayField SelectByKey(int displayFieldId) {
            return SelectById(displayFieldId);
        }
        
        public DisplayField SelectById(int displayFieldId) {
            var p = new DynamicParameters();
            p.Add("@displayFieldId", displayFieldId);

            // FirstOrDefault gives null when the procedure returns no row for the id.
            return Query(p, "cnfg_DisplayFields_SelectByKey").FirstOrDefault();
        }

        /// <summary>
        /// Paging values are sent unchanged. Filter and orderBy are sent only when they have
        /// content, so otherwise the procedure's own defaults apply. A filter of only spaces is
        /// still sent because it passes IsNullOrEmpty, but a whitespace-only orderBy is dropped by
        /// IsNullOrWhiteSpace.
        /// </summary>
        public List<DisplayField> SelectAll(bool includeDeleted, int numberOfItems, int page, string filter, List<DisplayFieldType> displayFieldTypes, string orderBy) {

            var p = new DynamicParameters();
            p.Add("@includeDeleted", includeDeleted);
            p.Add("@numberOfItems", numberOfItems);
            p.Add("@page", page);
            if (!string.IsNullOrEmpty(filter))
                p.Add("@filter", filter);
            // Each enum value is cast to its int and sent as a table-valued parameter. The list
            // must not be null because Select is called on it directly.
            p.AddIntTable(displayFieldTypes.Select(dft => (int)dft).ToList(), "displayFieldTypes");
            if (!string.IsNullOrWhiteSpace(orderBy))
                p.Add("@orderBy", orderBy);

            var results = Query(p, "cnfg_DisplayFields_SelectAll");
            return results.ToList();
        }

        /// <summary>
        /// Uses the same include-deleted, filter and type rules as SelectAll but without paging, so
        /// it can supply the total row count for a paged list.
        /// </summary>
        public int CountAll(bool includeDeleted, string filter, List<DisplayFieldType> displayFieldTypes) {
            var p = new DynamicParameters();
            p.Add("@includeDeleted", includeDeleted);
            if (!string.IsNullOrEmpty(filter))
                p.Add("@filter", filter);
            p.AddIntTable(displayFieldTypes.Select(dft => (int)dft).ToList(), "displayFieldTypes");

            return Count(p, "cnfg_DisplayFields_CountAll");
        }

        public List<DisplayField> SelectForDisplayFieldConfiguration(int displayFieldConfigurationId) {
            var p = new DynamicParameters();
            p.Add("@displayFieldConfigurationId", displayFieldConfigurationId);

            var results = Query(p, "cnfg_DisplayFields_SelectByDisplayFieldConfigurationId");
            return results.ToList();
        }

        public List<DisplayField> SelectForMessageView(int logViewId) {
            var p = new DynamicParameters();
            // The argument is bound to @messageViewId whatever its local name.
            p.Add("@messageViewId", logViewId);

            var results = Query(p, "cnfg_DisplayFields_SelectByMessageViewId");
            return results.ToList();
        }

        public List<DisplayField> SelectFieldsForLogView(int logViewId) {
            var p = new DynamicParameters();
            p.Add("@logViewId", logViewId);

            var results = Query(p, "cnfg_DisplayFields_SelectByLogViewId");
            return results.ToList();
        }

        public List<DisplayField> SelectLogViewGroupBy(int logViewId) {
            var p = new DynamicParameters();
            p.Add("@logViewId", logViewId);

            // QueryLogView maps six object types per row, not eight, so resource detail and
            // resource dynamic value stay unset on these results.
            var results = QueryLogView(p, "cnfg_LogViewsGroupByDisplayFields_SelectByLogViewId");

            return results.ToList();
        }

        #region 'Insert, Update and Delete Operations

        /// <summary>
        /// Deletes group-by rows for ids that are in oldGroupByDisplayFields but not in
        /// logView.GroupByFields. For example, old ids {1,2,3} and new ids {2,4} delete 1 and 3. A
        /// null GroupByFields is replaced on the LogView object itself with an empty list, so every
        /// old id is deleted.
        /// </summary>
        internal void WithoutTransaction_LogViewGroupBy_Delete(LogView logView, List<DisplayField> oldGroupByDisplayFields, Guid correlationId) {
            if (logView.GroupByFields == null) 
                logView.GroupByFields = new List<DisplayField>();

            // ToList takes a snapshot of the difference before any procedure runs.
            foreach (var displayField in oldGroupByDisplayFields.Except(logView.GroupByFields, new DisplayField_Id_Comparer()).ToList()) {
                var p = new DynamicParameters();
                // Value throws InvalidOperationException when LogViewId or DisplayFieldId has no
                // value.
                p.Add("@logViewId", logView.LogViewId.Value);
                p.Add("@displayFieldId", displayField.DisplayFieldId.Value);
                p.Add("@domainUser", currentUser);
                p.Add("@correlationId", correlationId);

                Execute(p, "cnfg_LogViewsGroupByDisplayFields_Delete");
            }
        }
        
        /// <summary>
        /// Returns early when there are no group-by fields, so clearing the list is left to the
        /// delete method.
        /// </summary>
        internal void WithoutTransaction_LogViewGroupBy_InsertOrUpdate(LogView logView, List<DisplayField> oldGroupByDisplayFields, Guid correlationId) {
            // If there is no Group By then do not update
            if (logView.GroupByFields == null || logView.GroupByFields.Count == 0)
                return;

            if (oldGroupByDisplayFields == null)
                oldGroupByDisplayFields = new List<DisplayField>();

            foreach (var displayField in logView.GroupByFields) {
                var p = new DynamicParameters();
                p.Add("@logViewId", logView.LogViewId.Value);
                p.Add("@displayFieldId", displayField.DisplayFieldId.Value);
                // A blank or whitespace renaming is stored as a database null.
                if (!string.IsNullOrWhiteSpace(displayField.ArtifactRenaming))
                    p.Add("@artifactRenaming", displayField.ArtifactRenaming);
                else
                    p.Add("@artifactRenaming", null);
                p.Add("@order", displayField.Order);
                p.Add("@domainUser", currentUser);
                p.Add("@correlationId", correlationId);

                var cmp = new DisplayField_Id_Comparer();
                // A field whose id is not among the old fields is inserted. A field that is found
                // goes to the update branch.
                if (!oldGroupByDisplayFields.Contains(displayField, cmp))
                    Execute(p, "cnfg_LogViewsGroupByDisplayFields_Insert");
                else {
                    // Single throws if the old list holds the same id more than once.
                    var old_value = oldGroupByDisplayFields.Single(df => cmp.Equals(df, displayField));
                    // Ordinal string inequality and Order decide whether anything changed. When
                    // nothing changed, no procedure runs for that field.
                    if (old_value.ArtifactRenaming != displayField.ArtifactRenaming || old_value.Order != displayField.Order) {
                        Execute(p, "cnfg_LogViewsGroupByDisplayFields_Update");
                    }
                }
            }
        }

        /// <summary>
        /// Deletes customized columns from a message view using the same id difference as the
        /// group-by delete. Here the new list is reset only locally, and the old list is used
        /// without a null check.
        /// </summary>
        internal void WithoutTransaction_DeleteCustomizedColumnsInMessageView(int messageViewId, List<DisplayField> customizedColumns, List<DisplayField> oldCustomizedColumns, Guid correlationId) {
            if (customizedColumns == null) 
                customizedColumns = new List<DisplayField>();

            foreach (var displayField in oldCustomizedColumns.Except(customizedColumns, new DisplayField_Id_Comparer()).ToList()) {
                var p = new DynamicParameters();
                p.Add("@displayFieldId", displayField.DisplayFieldId.Value);
                p.Add("@messageViewId", messageViewId);
                p.Add("@domainUser", currentUser);
                p.Add("@correlationId", correlationId);

                Execute(p, "cnfg_CustomizedColumnsInMessageViews_Delete");
            }
        }

        /// <summary>
        /// Deletes the log view field links whose ids are only in oldFields.
        /// </summary>
        internal void WithoutTransaction_DeleteFieldsInLogView(int logViewId, List<DisplayField> fields, List<DisplayField> oldFields, Guid correlationId) {
            if (fields == null) 
                fields = new List<DisplayField>();

            foreach (var displayField in oldFields.Except(fields, new DisplayField_Id_Comparer()).ToList()) {
                var p = new DynamicParameters();
                p.Add("@displayFieldId", displayField.DisplayFieldId.Value);
                p.Add("@logViewId", logViewId);
                p.Add("@domainUser", currentUser);
                p.Add("@correlationId", correlationId);

                Execute(p, "cnfg_DisplayFieldsInLogViews_Delete");
            }
        }

        /// <summary>
        /// Inserts new customized columns and updates existing ones whose order or renaming
        /// changed. It returns early on a null or empty list.
        /// </summary>
        internal void WithoutTransaction_InsertOrUpdateCustomizedColumnsInMessageView(int messageViewId, List<DisplayField> customizedColumns, List<DisplayField> oldCustomizedColumns, Guid correlationId) {
            if (customizedColumns == null || customizedColumns.Count == 0)
                return;

            if (oldCustomizedColumns == null)
                oldCustomizedColumns = new List<DisplayField>();

            var comparer = new DisplayField_Id_Comparer();
            foreach (var displayField in customizedColumns) {
                var p = new DynamicParameters();
                // DisplayFieldId is passed as the nullable itself rather than through Value, and
                // the renaming is passed even when blank.
                p.Add("@displayFieldId", displayField.DisplayFieldId);
                p.Add("@messageViewId", messageViewId);
                p.Add("@order", displayField.Order);
                p.Add("@artifactRenaming", displayField.ArtifactRenaming);
                p.Add("@domainUser", currentUser);
                p.Add("@correlationId", correlationId);

                // FirstOrDefault uses the first old entry with a matching id, so duplicate ids in
                // the old list do not throw here.
                var old_value = oldCustomizedColumns.FirstOrDefault(d => comparer.Equals(displayField, d));

                if (old_value == null) {
                    Execute(p, "cnfg_CustomizedColumnsInMessageViews_Insert");
                }
                else if (old_value.Order != displayField.Order || !Strings.Compare(old_value.ArtifactRenaming, displayField.ArtifactRenaming, false)) {
                    Execute(p, "cnfg_CustomizedColumnsInMessageViews_Update");
                }
            }
        }

        /// <summary>
        /// Same insert-or-update pattern as for customized columns, but only the renaming is sent
        /// and compared. Order plays no part for log view fields.
        /// </summary>
        internal void WithoutTransaction_InsertOrUpdateFieldsInLogView(int logViewId, List<DisplayField> fields, List<DisplayField> oldFields, Guid correlationId) {
            if (fields == null || fields.Count == 0)
                return;

            if (oldFields == null)
                oldFields = new List<DisplayField>();

            var comparer = new DisplayField_Id_Comparer();
            foreach (var displayField in fields) {
                var p = new DynamicParameters();
                p.Add("@displayFieldId", displayField.DisplayFieldId);
                p.Add("@logViewId", logViewId);
                p.Add("@artifactRenaming", displayField.ArtifactRenaming);
                p.Add("@domainUser", currentUser);
                p.Add("@correlationId", correlationId);

                var old_value = oldFields.FirstOrDefault(d => comparer.Equals(displayField, d));

                if (old_value == null) {
                    Execute(p, "cnfg_DisplayFieldsInLogViews_Insert");
                }
                else if (!Strings.Compare(old_value.ArtifactRenaming, displayField.ArtifactRenaming, false)) {
                    Execute(p, "cnfg_DisplayFieldsInLogViews_Update");
                }
            }
        }

        #endregion
        #region 'Helpers

        /// <summary>
        /// Runs the procedure and maps each row into eight objects. The row is split at the columns
        /// named in splitOn, so the result set must contain those id columns in that order.
        /// </summary>
        IEnumerable<DisplayField> Query(DynamicParameters p, string procedureName) {
            // The callback captures current and displayFields and builds the result in them. The
            // sequence that Dapper returns is ignored.
            DisplayField current = null;
            List<DisplayField> displayFields = new List<DisplayField>();

            using (var conn = GetSqlConnection()) {
                conn.Query<
                DisplayField,
                EventDetail,
                Repository,
                SearchField,
                SearchFieldDataType,
                EventComment,
                ResourceDetail,
                ResourceDynamicValue,
                DisplayField>
                    (
                    procedureName,
                    (df, ed, r, sf, sfdt, ec, rd, rdv) => {
                        // Rows for one display field must arrive next to each other. A repeated id
                        // keeps adding details to the first object, and its own df instance is
                        // dropped. If the same id appears again after another id, a second entry
                        // is created.
                        if (current == null || current.DisplayFieldId != df.DisplayFieldId)
                        {
                            displayFields.Add(df);
                            current = df;
                        }

                        // Each detail is attached only when the field's type matches. If several
                        // rows carry the same kind of detail, the last non-null one wins.
                        if (ed != null && current.DisplayFieldType == DisplayFieldType.Event)
                        {
                            current.EventDetail = ed;
                        }

                        if (r != null && current.DisplayFieldType == DisplayFieldType.Repository)
                        {
                            current.Repository = r;
                        }

                        if (sf != null && current.DisplayFieldType == DisplayFieldType.SearchField)
                        {
                            current.SearchField = sf;
                            // The data type is set from the same row as the search field and can
                            // be null.
                            current.SearchField.SearchFieldDataType = sfdt;
                        }

                        if (ec != null && current.DisplayFieldType == DisplayFieldType.EventComments)
                        {
                            current.EventComment = ec;
                        }

                        if (rd != null && current.DisplayFieldType == DisplayFieldType.ResourceDetail)
                        {
                            current.ResourceDetail = rd;
                        }

                        if (rdv != null && current.DisplayFieldType == DisplayFieldType.ResourceDynamicValue)
                        {
                            current.ResourceDynamicValue = rdv;
                        }

                        return df;
                    },
                    p, splitOn: "EventDetailId,RepositoryId,SearchFieldId,SearchFieldDataTypeId,EventCommentId,ResourceDetailId,ResourceDynamicValueId", commandType: CommandType.StoredProcedure
                );
            }
            // The connection has been disposed by this point, and the finished list only has its
            // event detail names relabelled.
            displayFields = RenameCorrelations(displayFields);
            return displayFields;
        }

        /// <summary>
        /// Same grouping and attach rules as Query, but with six mapped objects and a five-column
        /// splitOn.
        /// </summary>
        IEnumerable<DisplayField> QueryLogView(DynamicParameters p, string procedureName) {
            DisplayField current = null;
            List<DisplayField> displayFields = new List<DisplayField>();

            using (var conn = GetSqlConnection()) {
                conn.Query<
                    DisplayField,
                    EventDetail,
                    Repository,
                    SearchField,
                    SearchFieldDataType,
                    EventComment,
                    DisplayField>
                    (
                        procedureName,
                        (df, ed, r, sf, sfdt, ec) =>
                        {
                            if (current == null || current.DisplayFieldId != df.DisplayFieldId)
                            {
                                displayFields.Add(df);
                                current = df;
                            }

                            if (ed != null && current.DisplayFieldType == DisplayFieldType.Event)
                            {
                                current.EventDetail = ed;
                            }

                            if (r != null && current.DisplayFieldType == DisplayFieldType.Repository)
                            {
                                current.Repository = r;
                            }

                            if (sf != null && current.DisplayFieldType == DisplayFieldType.SearchField)
                            {
                                current.SearchField = sf;
                                // Assigned whenever a search field is attached, even when sfdt is
                                // null.
                                current.SearchField.SearchFieldDataType = sfdt;
                            }

                            if (ec != null && current.DisplayFieldType == DisplayFieldType.EventComments)
                            {
                                current.EventComment = ec;
                            }

                            return df;
                        },
                        p, splitOn: "EventDetailId,RepositoryId,SearchFieldId,SearchFieldDataTypeId,EventCommentId", commandType: CommandType.StoredProcedure
                    );
            }
            // Applies the same name relabelling as Query before returning.
            displayFields = RenameCorrelations(displayFields);
            return displayFields;
        }

        /// <summary>
        /// Public, and returns the same list it was given after changing it in place. A null list
        /// is returned as null, and null entries are skipped.
        /// </summary>
        public List<DisplayField> RenameCorrelations(List<DisplayField> displayFields) {
            foreach (var displayField in displayFields ?? Enumerable.Empty<DisplayField>()) {
                if (displayField != null) {
                    if (displayField.EventDetail != null) {
                        // The two checks run one after another. A name changed by the first check
                        // no longer matches the second, so no field is renamed twice.
                        if (Strings.Compare(displayField.EventDetail.DisplayName, "System interchange id")) {
                            displayField.EventDetail.DisplayName = "Application interchange id";
                        }
                        if (Strings.Compare(displayField.EventDetail.DisplayName, "Service interchange id")) {
                            displayField.EventDetail.DisplayName = "Service instance activity id";
                        }
                    }
                }
            }

            return displayFields;
        }

        #endregion
    }
}
