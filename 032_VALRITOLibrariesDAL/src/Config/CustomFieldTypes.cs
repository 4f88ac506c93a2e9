/*
 * Reads and writes custom field type records by calling stored procedures through Dapper. Each
 * public method builds a DynamicParameters set and hands it to a procedure by name. Reads go
 * through the private Query helper, which gets a connection from the base class on each call,
 * while counting and deleting use the base class's Count and Execute. Insert, update and delete
 * also send the current user from the base class and a caller-supplied correlation id. They run
 * inside an ambient TransactionScope that is completed only after the procedure returns.
 */
using Dapper;
using VALRITO.Libraries.DAL.Base;
using VALRITO.Libraries.Model.Config;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Transactions;

namespace VALRITO.Libraries.DAL.Config
{
    public class CustomFieldTypes : DataAccess
    {
        public CustomFieldTypes(string connectionString, string currentUser)
            : base(connectionString, currentUser)
        {
        }

        public IEnumerable<CustomFieldType> SelectAll(bool includeDeleted, int numberOfItems, int page, string filter = "")
        {
            var procedureParameters = new DynamicParameters();

            procedureParameters.Add("@includeDeleted", includeDeleted);
            procedureParameters.Add("@numberOfItems", numberOfItems);
            procedureParameters.Add("@page", page);

            if (!String.IsNullOrEmpty(filter))
                procedureParameters.Add("@filter", filter);

            return Query(procedureParameters, "cnfg_CustomFieldTypes_SelectAll");
        }

        /// <summary>
        /// Returns the row the procedure selects back, replacing the argument, or null if the
        /// procedure returns no row. Dapper is called with buffered set to true, so all rows are
        /// read before the scope completes and the connection is disposed.
        /// </summary>
        public virtual CustomFieldType Insert(CustomFieldType customField, Guid correlationId)
        {
            using (var connection = GetSqlConnection())
            {
                var procedureParameters = new DynamicParameters();

                procedureParameters.Add("@pluginGUID", customField.PluginGUID);
                procedureParameters.Add("@name", customField.Name);
                procedureParameters.Add("@description", customField.Description);
                procedureParameters.Add("@webSite", customField.WebSite);
                procedureParameters.Add("@settings", customField.Settings);
                procedureParameters.Add("@settingsSchema", customField.SettingsSchema);
                procedureParameters.Add("@version", customField.Version);
                procedureParameters.Add("@domainUser", currentUser);
                procedureParameters.Add("@correlationId", correlationId);

                // If the query throws, the scope is disposed without Complete and the ambient
                // transaction rolls back.
                using (var scope = new TransactionScope(TransactionScopeOption.Required))
                {
                    customField = connection
                        .Query<CustomFieldType>("cnfg_CustomFieldTypes_Insert", procedureParameters, null, true, null, CommandType.StoredProcedure)
                        .FirstOrDefault();

                    scope.Complete();
                }
            }

            return customField;
        }

        public int CountAll(bool includeDeleted, string filter = "")
        {
            var procedureParameters = new DynamicParameters();

            procedureParameters.Add("@includeDeleted", includeDeleted);

            if (!String.IsNullOrEmpty(filter))
                procedureParameters.Add("@s", filter);

            return Count(procedureParameters, "cnfg_CustomFieldTypes_CountAll");
        }

        /// <summary>
        /// Only CustomFieldTypeId is read from customField, so the other fields may hold any value.
        /// </summary>
        public void Delete(CustomFieldType customField, Guid correlationId)
        {
            var procedureParameters = new DynamicParameters();

            procedureParameters.Add("@customFieldTypeId", customField.CustomFieldTypeId);
            procedureParameters.Add("@domainUser", currentUser);
            procedureParameters.Add("@correlationId", correlationId);

            using (var scope = new TransactionScope(TransactionScopeOption.Required))
            {
                Execute(procedureParameters, "cnfg_CustomFieldTypes_Delete");

                scope.Complete();
            }
        }

        /// <summary>
        /// Sends the same fields as Insert plus the id and IsDeleted. The result is the row the
        /// procedure returns, or null if it returns none.
        /// </summary>
        public CustomFieldType Update(CustomFieldType customField, Guid correlationId)
        {
            var procedureParameters = new DynamicParameters();

            procedureParameters.Add("@customFieldTypeId", customField.CustomFieldTypeId);
            procedureParameters.Add("@pluginGUID", customField.PluginGUID);
            procedureParameters.Add("@name", customField.Name);
            procedureParameters.Add("@description", customField.Description);
            procedureParameters.Add("@webSite", customField.WebSite);
            procedureParameters.Add("@settings", customField.Settings);
            procedureParameters.Add("@settingsSchema", customField.SettingsSchema);
            procedureParameters.Add("@version", customField.Version);
            procedureParameters.Add("@domainUser", currentUser);
            procedureParameters.Add("@isDeleted", customField.IsDeleted);
            procedureParameters.Add("@correlationId", correlationId);

            using (var scope = new TransactionScope(TransactionScopeOption.Required))
            {
                customField = Query(procedureParameters, "cnfg_CustomFieldTypes_Update")
                    .FirstOrDefault();

                scope.Complete();
            }

            return customField;
        }

        /// <summary>
        /// The true argument turns any call to this method into a compile error, so callers must
        /// use SelectById.
        /// </summary>
        [Obsolete("Use SelectById", true)]
        public CustomFieldType SelectByKey(int customFieldTypeId)
        {
            return SelectById(customFieldTypeId);
        }

        /// <summary>
        /// Calls the SelectByKey procedure and returns the first row, or null when no row matches
        /// the id.
        /// </summary>
        public CustomFieldType SelectById(int customFieldTypeId)
        {
            var procedureParameters = new DynamicParameters();

            procedureParameters.Add("@customFieldTypeId", customFieldTypeId);

            return Query(procedureParameters, "cnfg_CustomFieldTypes_SelectByKey")
                .FirstOrDefault();
        }

        /// <summary>
        /// Returns the first row the procedure yields for the name, or null if there is none.
        /// </summary>
        public CustomFieldType SelectByName(string name)
        {
            var procedureParameters = new DynamicParameters();

            procedureParameters.Add("@name", name);

            return Query(procedureParameters, "cnfg_CustomFieldTypes_SelectByName")
                .FirstOrDefault();
        }

        /// <summary>
        /// Returns the first matching row, or null when no record has this plugin GUID.
        /// </summary>
        public CustomFieldType SelectByPluginGUID(Guid pluginGUID)
        {
            var procedureParameters = new DynamicParameters();

            procedureParameters.Add("@pluginGUID", pluginGUID);

            return Query(procedureParameters, "cnfg_CustomFieldTypes_SelectByPluginGUID")
                .FirstOrDefault();
        }

        /// <summary>
        /// Dapper buffers results by default, so the rows are in memory before the using block
        /// disposes the connection. Callers can therefore enumerate the returned sequence after
        /// this method returns.
        /// </summary>
        private IEnumerable<CustomFieldType> Query(DynamicParameters p, string procedureName)
        {
            using (var connection = GetSqlConnection())
                return connection.Query<CustomFieldType>
                    (
                        procedureName,
                        p,
                        commandType: CommandType.StoredProcedure
                    );
        }
    }
}
