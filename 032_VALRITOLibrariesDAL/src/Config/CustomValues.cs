/*
 * Reads, counts and writes custom values, which belong either to a custom field or to a custom
 * metadata table, through stored procedures called with Dapper or plain SqlClient. The public
 * methods look values up by key, field or metadata id. The internal WithoutTransaction_ methods
 * bring a parent object's CustomValues list in line with the database. A delete pass removes rows
 * the parent no longer lists and soft-deletes the ones flagged IsDeleted. An insert-or-update pass
 * writes each listed value and stores the returned id back on the object. Every write sends
 * currentUser and the caller's correlationId.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using Microsoft.Data.SqlClient;
using VALRITO.Libraries.Common.Sql;
using VALRITO.Libraries.DAL.Base;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Config.Comparers;

namespace VALRITO.Libraries.DAL.Config
{
    public class CustomValues : DataAccess
    {
        #region constructors

        public CustomValues(string connectionString, string currentUser)
            : base(connectionString, currentUser)
        {
        }

        #endregion

        #region public methods

        /// <summary>
        /// Gets a CustomValue by its Key
        /// </summary>
        /// <param name="customValueId"></param>
        /// <returns>CustomValue</returns>
        public CustomValue Select(int customValueId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@customValueId", customValueId);

            // Query merges joined rows that share an id into one CustomValue; FirstOrDefault
            // returns null when the procedure finds no row for the key.
            return Query(parameters, "cnfg_CustomValues_SelectByKey").FirstOrDefault();
        }

        /// <summary>
        /// Counts CustomValues by CustomFieldId
        /// </summary>
        /// <param name="customFieldId"></param>
        /// <returns>int</returns>
        public int CountByCustomFieldId(int customFieldId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@customFieldId", customFieldId);

            // Only @customFieldId is sent here, so the procedure's own defaults decide deleted
            // rows and filtering; the overload below calls the same procedure with both set
            // explicitly.
            return Count(parameters, "cnfg_CustomValues_CountByCustomFieldId");
        }

        /// <summary>
        /// Counts CustomValues by CustomFieldId, including option to include deleted CustomValues
        /// </summary>
        /// <param name="customFieldId"></param>
        /// <param name="includeDeleted"></param>
        /// <param name="filter"></param>
        /// <returns>int</returns>
        public int CountByCustomFieldId(int customFieldId, bool includeDeleted, string filter)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@customFieldId", customFieldId);
            parameters.Add("@includeDeleted", includeDeleted);
            parameters.Add("@filter", filter);

            return Count(parameters, "cnfg_CustomValues_CountByCustomFieldId");
        }

        /// <summary>
        /// Gets CustomValues by CustomFieldId
        /// </summary>
        /// <param name="customFieldId"></param>
        /// <returns>CustomValues</returns>
        public List<CustomValue> SelectByCustomFieldId(int customFieldId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@customFieldId", customFieldId);

            // Goes through Query, so each returned value also carries its ValueType when the
            // procedure joins one in.
            return Query(parameters, "cnfg_CustomValues_SelectByCustomFieldId");
        }

        /// <summary>
        /// Gets CustomValues by CustomFieldId, including paging
        /// </summary>
        /// <param name="customFieldId"></param>
        /// <returns>CustomValues</returns>
        public List<CustomValue> SelectByCustomFieldId(int customFieldId, int numberOfItems, int page, bool includeDeleted, string filter, bool basicModel)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@customFieldId", customFieldId);
            parameters.Add("@numberOfItems", numberOfItems);
            parameters.Add("@page", page);
            parameters.Add("@includeDeleted", includeDeleted);
            parameters.Add("@filter", filter);
            parameters.Add("@basicModel", basicModel);

            // The delete pass for custom fields calls this with -1, -1, includeDeleted true and an
            // empty filter to load every row it compares against.
            return Query(parameters, "cnfg_CustomValues_SelectByCustomFieldId");
        }

        /// <summary>
        /// Counts CustomValues by CustomMetaData
        /// </summary>
        /// <param name="customMetadataId"></param>
        /// <returns>int</returns>
        public int CountByCustomMetaDataId(int customMetadataId)
        {
            // Defaults to excluding deleted values, no filter text and full matching, which is the
            // same as calling the overload with false, "" and false.
            return CountByCustomMetaDataId(customMetadataId, false, "");
        }

        /// <summary>
        /// Counts CustomValues by CustomMetaData, including option to include deleted CustomValues
        /// </summary>
        /// <param name="customMetadataId"></param>
        /// <param name="includeDeleted"></param>
        /// <param name="filter"></param>
        /// <returns>int</returns>
        public int CountByCustomMetaDataId(int customMetadataId, bool includeDeleted, string filter, bool matchNameOnly = false)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@customMetaDataId", customMetadataId);
            parameters.Add("@includeDeleted", includeDeleted);
            parameters.Add("@filter", filter);
            parameters.Add("@matchNameOnly", matchNameOnly);

            return Count(parameters, "cnfg_CustomValues_CountByCustomMetaDataId");
        }

        /// <summary>
        /// Gets CustomValues by CustomMetaData
        /// </summary>
        /// <param name="customMetadataId"></param>
        /// <returns>CustomValues</returns>
        public List<CustomValue> SelectByCustomMetaDataId(int customMetadataId)
        {
            // Passes -1 for both numberOfItems and page, as the internal sync methods do, with
            // deleted values excluded and the full model requested.
            return SelectByCustomMetaDataId(customMetadataId, -1, -1, false, "", false);
        }

        /// <summary>
        /// Gets CustomValues by CustomMetaData, including paging
        /// </summary>
        /// <param name="customMetadataId"></param>
        /// <returns>CustomValues</returns>
        public List<CustomValue> SelectByCustomMetaDataId(int customMetadataId, int numberOfItems, int page, bool includeDeleted, string filter, bool basicModel, bool matchNameOnly = false)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@customMetaDataId", customMetadataId);
            parameters.Add("@numberOfItems", numberOfItems);
            parameters.Add("@page", page);
            parameters.Add("@includeDeleted", includeDeleted);
            parameters.Add("@filter", filter);
            parameters.Add("@basicModel", basicModel);
            parameters.Add("@matchNameOnly", matchNameOnly);

            using (SqlConnection sqlConnection = GetSqlConnection())
            {
                // Unlike Query, this maps each row straight to a CustomValue with no split on
                // CustomFieldTypeId, so ValueType is not filled here and rows that share an id are
                // not merged.
                return sqlConnection.Query<CustomValue>("cnfg_CustomValues_SelectByCustomMetaDataId", parameters, commandType: CommandType.StoredProcedure).ToList();
            }
        }

        /// <summary>
        /// gets a specific custom values file
        /// </summary>
        /// <param name="customValueId"></param>
        /// <returns></returns>
        public byte[] SelectFile(int customValueId)
        {
            // Reads only the first row the procedure returns. The result is null when there is no
            // row or when its File column is DBNull. Any failure is rethrown wrapped in an
            // exception that names the id.
            try
            {
                var parameters = new List<SqlParameter>
				{
                    new SqlParameter { ParameterName = "@customValueId", SqlDbType = SqlDbType.Int, Value = customValueId }
				};

                using (var sqlConnection = GetSqlConnection())
                {
                    using (var sqlCommand = GetSqlCommand(sqlConnection, "cnfg_CustomValues_SelectFileByKey", parameters))
                    {
                        var reader = sqlCommand.ExecuteReader();
                        while (reader.Read())
                        {
                            // Checking for DBNull first keeps the byte[] cast below from failing
                            // on a row that has no stored file.
                            if (reader.IsDBNull(reader.GetOrdinal("File")))
                            {
                                return null;
                            }
                            return (byte[])reader["File"];
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Failed to get the file using Custom Value with id '{0}'.", customValueId), ex);
            }

            // Reached only when the reader returns no rows at all.
            return null;
        }

        /// <summary>
        /// Gets CustomValues by Custom Meta Data Id as a Default Table Value.
        /// </summary>
        /// <param name="customMetadataId"></param>
        /// <returns>List of Custom Values</returns>
        public List<CustomValue> SelectDefaultTableValueByCustomMetaDataId(int customMetadataId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@customMetaDataId", customMetadataId);

            using (SqlConnection sqlConnection = GetSqlConnection())
            {
                // Also a direct mapping without the CustomFieldType split, so the returned values
                // have no ValueType set.
                return sqlConnection.Query<CustomValue>("cnfg_CustomValues_SelectDefaultTableValueByCustomMetaDataId", parameters, commandType: CommandType.StoredProcedure).ToList();
            }
        }

        #endregion

        #region internal methods

        /// <summary>
        /// Applies only to metadata types other than the three checked below, DefaultTable for
        /// example. Values whose Value is blank are dropped from the list. A blank value with a
        /// positive id is also hard-deleted in the database, while a blank value with no id is
        /// simply dropped. Example: [id 5 "", id null "", id 7 "A"] hard-deletes 5 and leaves the
        /// list as [7 "A"]. The insert pass then never writes the blank ones.
        /// </summary>
        internal CustomMetaData WithoutTransaction_DeleteCustomValuesForCustomMetadataDynamic(CustomMetaData customMetadata, Guid correlationId)
        {
            if (customMetadata.CustomValues == null)
            {
                return customMetadata;
            }

            // Dynamic tables do no support CustomValues or Default table values as named entities
            if (customMetadata.DataType == CustomMetaDataType.Dynamic || customMetadata.DataType == CustomMetaDataType.MultiSelectHeader || customMetadata.DataType == CustomMetaDataType.Static)
            {
                return customMetadata;
            }

            List<CustomValue> iterativeValues = new List<CustomValue>();
            foreach (CustomValue customValue in customMetadata.CustomValues)
            {
                if (string.IsNullOrWhiteSpace(customValue.Value))
                {
                    if (customValue.CustomValueId.HasValue)
                    {
                        if (customValue.CustomValueId.Value > 0)
                        {
                            DeleteHardCustomValue(customValue, correlationId);
                        }
                    }
                }
                else
                {
                    iterativeValues.Add(customValue);
                }
            }
            // Replacing the list is what stops the blank values from being written again by
            // WithoutTransaction_InsertOrUpdateCustomValuesForCustomMetadataDynamic.
            customMetadata.CustomValues = iterativeValues;

            return customMetadata;
        }

        internal CustomField WithoutTransaction_InsertOrUpdateCustomValuesForCustomField(CustomField customField, Guid correlationId)
        {
            if (customField.CustomValues == null) {
                return customField;
            }

            foreach (CustomValue customValue in customField.CustomValues) {
                customValue.CustomValueId = InsertOrUpdateCustomValue("@customFieldId", customField.CustomFieldId.Value, customValue, correlationId);
            }

            return customField;
        }

        /// <summary>
        /// Loads every row of the field, deleted ones included, and removes the ids still present
        /// in customField.CustomValues. What remains is hard-deleted. Listed values flagged
        /// IsDeleted are then soft-deleted. Example: the database holds 1, 2 and 3, and the list
        /// holds 1 (IsDeleted) and 3, so 2 is hard-deleted and 1 is soft-deleted. Unlike its
        /// siblings this method does not check CustomValues for null, and LINQ's Except throws
        /// ArgumentNullException on a null second sequence.
        /// </summary>
        internal void WithoutTransaction_DeleteCustomValuesForCustomField(CustomField customField, Guid correlationId)
        {
            //
            // Find any custom values that are not meant to be there
            //
            List<CustomValue> cvsToDelete = SelectByCustomFieldId(customField.CustomFieldId.Value, -1, -1, true, string.Empty, false)
                .Except(customField.CustomValues, new CustomValue_Id_Comparer())
                .ToList();

            //
            // Hard delete these values
            //
            foreach (var cv in cvsToDelete)
            {
                // Rows that came back from the database carry an id, so the .Value inside
                // DeleteHardCustomValue has something to read.
                DeleteHardCustomValue(cv, correlationId);
            }

            //
            // Soft delete the custom fields that let us know users want them deleted.
            var cvsToSoftDelete = customField.CustomValues
                .Except(cvsToDelete, new CustomValue_Id_Comparer())
                .Where(cv => cv.IsDeleted)
                .ToList();

            if (cvsToSoftDelete.Count > 0)
            {
                foreach (var cv in cvsToSoftDelete)
                {
                    DeleteCustomValue(cv, correlationId);
                }
            }
        }


        internal CustomMetaData WithoutTransaction_InsertOrUpdateCustomValuesForCustomMetadataDynamic(CustomMetaData customMetadata, Guid correlationId)
        {
            if (customMetadata.CustomValues == null) {
                return customMetadata;
            }

            // Dynamic tables do no support CustomValues or Default table values as named entities
            if (customMetadata.DataType == CustomMetaDataType.Dynamic || customMetadata.DataType == CustomMetaDataType.MultiSelectHeader || customMetadata.DataType == CustomMetaDataType.Static) {
                return customMetadata;
            }

            foreach (CustomValue customValue in customMetadata.CustomValues) {
                customValue.CustomValueId = InsertOrUpdateCustomValue("@customMetaDataId", customMetadata.CustomMetaDataId.Value, customValue, correlationId);
            }
            return customMetadata;
        }

        /// <summary>
        /// Hard-deletes database rows missing from the list, by id, for MultiSelectHeader, Static
        /// and Dynamic. For DefaultTable, only rows whose Description equals "Default table
        /// layout", compared case-insensitively, are considered. Other types get no hard deletes
        /// and only the soft-delete pass. The loads use basicModel true and include deleted rows.
        /// </summary>
        internal CustomMetaData WithoutTransaction_DeleteCustomValuesForCustomMetadataStatic(CustomMetaData customMetadata, Guid correlationId)
        {
            if (customMetadata.CustomValues == null) {
                return customMetadata;
            }

            List<CustomValue> cvsToDelete = null;

            if (customMetadata.DataType == CustomMetaDataType.MultiSelectHeader || customMetadata.DataType == CustomMetaDataType.Static || customMetadata.DataType == CustomMetaDataType.Dynamic) {
                //
                // Find any custom values that are not meant to be there
                //
                cvsToDelete = SelectByCustomMetaDataId(customMetadata.CustomMetaDataId.Value, -1, -1, true, string.Empty, true)
                    .Except(customMetadata.CustomValues, new CustomValue_Id_Comparer())
                    .ToList();
            }
            else if (customMetadata.DataType == CustomMetaDataType.DefaultTable) {
                //NOTE: The default table value is special. It appears to the user as a name-only table
                //      in reality it has a single custom value so any other existing CVs must be deleted
                cvsToDelete = SelectByCustomMetaDataId(customMetadata.CustomMetaDataId.Value, -1, -1, true, string.Empty, true)
                    .Where(cv => String.Compare(cv.Description, "Default table layout", true) == 0)
                    .ToList()
                    .Except(customMetadata.CustomValues, new CustomValue_Id_Comparer())
                    .ToList();
            }

            //
            // Hard delete these values
            //
            if (cvsToDelete != null) {
                // Runs before the soft-delete pass so that rows just removed are excluded from it
                // through the Except below.
                foreach (var cv in cvsToDelete) {
                    DeleteHardCustomValue(cv, correlationId);
                }
            }

            //
            // Soft delete the custom values that let us know users want them deleted.
            //
            if (customMetadata.CustomValues.Count > 0) {
                // If cvsToDelete is still null at this point, because the type matched neither
                // branch, an empty list stands in for it.
                var cvsToSoftDelete = customMetadata.CustomValues
                    .Except(cvsToDelete ?? new List<CustomValue>(), new CustomValue_Id_Comparer())
                    .Where(cv => cv.IsDeleted)
                    .ToList();

                // Only values that the caller still lists and has flagged IsDeleted get here; they
                // are soft-deleted through cnfg_CustomValues_Delete rather than removed.
                if (cvsToSoftDelete.Count > 0) {
                    foreach (var cv in cvsToSoftDelete) {
                        DeleteCustomValue(cv, correlationId);
                    }
                }
            }

            return customMetadata;
        }

        internal void WithoutTransaction_InsertOrUpdateCustomValuesForCustomMetadataStatic(CustomMetaData customMetadata, Guid correlationId) {
            if (customMetadata.CustomValues == null) {
                return;
            }

            if (customMetadata.DataType == CustomMetaDataType.MultiSelectHeader || customMetadata.DataType == CustomMetaDataType.Static || customMetadata.DataType == CustomMetaDataType.Dynamic) {
                foreach (CustomValue customValue in customMetadata.CustomValues) {
                    customValue.CustomValueId = InsertOrUpdateCustomValue("@customMetaDataId", customMetadata.CustomMetaDataId.Value, customValue, correlationId);
                }
            }
            else if (customMetadata.DataType == CustomMetaDataType.DefaultTable) {
                //NOTE: The default table value is special. It appears to the user as a name-only table
                //      in reality it has a single custom value. 
                //      The way we familiarise ourselves with what it really is, is we look for custom values with the description ("Default table layout").
                if (customMetadata.CustomValues.Count != 1) {
                    // Thrown before any write, so a DefaultTable listing 0 or 2 values leaves the
                    // database untouched by this method.
                    throw new Exception(string.Format("Custom Meta Data Table '{0}' MUST contain exactly 1 default value, found '{1}'. You must either choose NOT to Import this Table or fix it in the originating instance.", customMetadata.Name, customMetadata.CustomValues.Count));
                }

                foreach (CustomValue customValue in customMetadata.CustomValues) {
                    customValue.CustomValueId = InsertOrUpdateCustomValue("@customMetaDataId", customMetadata.CustomMetaDataId.Value, customValue, correlationId);
                }
            }

        }
        #endregion

        #region private methods
        /// <summary>
        /// Builds the parameters that are common to both procedures. When the id is positive it
        /// tries cnfg_CustomValues_Update. If that throws, or if Single finds zero or more than one
        /// merged value, the value is inserted under the parent id instead. A null or non-positive
        /// id goes straight to insert. The id returned is always read from the row the procedure
        /// hands back.
        /// </summary>
        private int InsertOrUpdateCustomValue(string idName, int idValue, CustomValue customValue, Guid correlationId)
        {
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("@value", customValue.Value);
            parameters.Add("@description", customValue.Description);
            parameters.Add("@webSite", customValue.WebSite);

            // @fileChanged and @file are sent only together, when the file changed and bytes
            // exist; otherwise neither parameter is passed.
            if (customValue.FileChanged && (customValue.File != null))
            {
                parameters.Add("@fileChanged", customValue.FileChanged);
                parameters.Add("@file", customValue.File, DbType.Binary);
            }
            parameters.Add("@domainUser", currentUser);
            parameters.Add("@correlationId", correlationId);

            if (customValue.CustomValueId.HasValue)
            {
                if (customValue.CustomValueId.Value > 0)
                {
                    parameters.Add("@customValueId", customValue.CustomValueId.Value);
                    parameters.Add("@isActive", customValue.IsActive);
                    parameters.Add("@isDeleted", customValue.IsDeleted);
                    try
                    {
                        // If Query or Single throws, this assignment never completes, so the catch
                        // still reads the caller's original customValue.
                        customValue = Query(parameters, "cnfg_CustomValues_Update").Single();
                    }
                    catch (Exception)
                    {
                        // The insert gets a fresh parameter set that carries the parent id and
                        // leaves out @customValueId, @isActive and @isDeleted, which were already
                        // added for the update.
                        parameters = new DynamicParameters();
                        parameters.Add("@value", customValue.Value);
                        parameters.Add("@description", customValue.Description);
                        parameters.Add("@webSite", customValue.WebSite);

                        if (customValue.FileChanged && (customValue.File != null))
                        {
                            parameters.Add("@fileChanged", customValue.FileChanged);
                            parameters.Add("@file", customValue.File, DbType.Binary);
                        }
                        parameters.Add("@domainUser", currentUser);
                        parameters.Add("@correlationId", correlationId);
                        parameters.Add(idName, idValue);

                        customValue = Query(parameters, "cnfg_CustomValues_Insert").Single();
                    }
                }
                else
                {
                    parameters.Add(idName, idValue);
                    customValue = Query(parameters, "cnfg_CustomValues_Insert").Single();
                }
            }
            else
            {
                parameters.Add(idName, idValue);
                customValue = Query(parameters, "cnfg_CustomValues_Insert").Single();
            }

            // Reads the id from the returned row, so a value inserted by the fallback comes back
            // with its new id, not the one it was sent with.
            return customValue.CustomValueId.Value;
        }

        /// <summary>
        /// CustomValueId must be non-null, since .Value throws otherwise; callers pass only
        /// database rows or values whose id is known to be positive.
        /// </summary>
        private void DeleteHardCustomValue(CustomValue customValue, Guid correlationId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@customValueId", customValue.CustomValueId.Value);
            parameters.Add("@domainUser", currentUser);
            parameters.Add("@correlationId", correlationId);

            Execute(parameters, "cnfg_CustomValues_DeleteHard");
        }

        /// <summary>
        /// Soft delete through cnfg_CustomValues_Delete. Like the hard delete, it needs a non-null
        /// CustomValueId.
        /// </summary>
        private void DeleteCustomValue(CustomValue customValue, Guid correlationId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@customValueId", customValue.CustomValueId.Value);
            parameters.Add("@domainUser", currentUser);
            parameters.Add("@correlationId", correlationId);

            Execute(parameters, "cnfg_CustomValues_Delete");
        }

        /// <summary>
        /// Maps each row in two parts, splitting at the CustomFieldTypeId column: the columns
        /// before it fill a CustomValue and the rest fill a CustomFieldType. Consecutive rows with
        /// the same CustomValueId collapse into one value, which keeps the first non-null type.
        /// Example: rows (5, typeA), (5, typeB) and (6, no type) give [5 with typeA, 6 with no
        /// ValueType]. Only adjacent duplicates merge, so rows of one value that the procedure
        /// returns apart become separate entries.
        /// </summary>
        private List<CustomValue> Query(DynamicParameters p, string procedureName)
        {
            CustomValue currentCustomValue = null;
            List<CustomValue> customValues = new List<CustomValue>();

            using (SqlConnection sqlConnection = GetSqlConnection())
            {
                sqlConnection.Query<CustomValue, CustomFieldType, CustomValue>(procedureName,
                    (cv, ct) =>
                    {
                        if (currentCustomValue == null || currentCustomValue.CustomValueId != cv.CustomValueId)
                        {
                            customValues.Add(cv);
                            currentCustomValue = cv;
                        }

                        // Dapper returns null for the type part when its columns are all null; a
                        // value whose first row had no type can still pick one up from a later
                        // row.
                        if (ct != null && currentCustomValue.ValueType == null)
                        {
                            currentCustomValue.ValueType = ct;
                        }

                        // The return value is discarded because results are collected in
                        // customValues; buffered: true makes Dapper read every row, so this
                        // callback runs for all of them before the connection is disposed.
                        return cv;
                    }, 
                    p, commandType: CommandType.StoredProcedure, buffered: true, splitOn: "CustomFieldTypeId");
            }

            return customValues;
        }

        #endregion
    }
}
