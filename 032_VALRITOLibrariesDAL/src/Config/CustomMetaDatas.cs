/*
 * Reads and writes custom metadata definitions and the custom values linked to owning items, all
 * through stored procedures called with Dapper. Most reads go through the private Query, which
 * folds joined metadata/value rows into one CustomMetaData per run of equal ids. SelectAll instead
 * uses the base QueryMultiSelect with a read plan cached on the instance. Public writes wrap their
 * procedure calls and the CustomValues helper calls in one TransactionScope, then re-read the
 * saved row through SelectById. The internal WithoutTransaction_ methods create no scope of their
 * own, so they commit or roll back with whatever ambient transaction their caller opened.
 */
#region using

using Dapper;
using VALRITO.Libraries.DAL.Base;
using VALRITO.Libraries.DAL.TableTypes;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Config.Comparers;
using VALRITO.Libraries.Model.Config.Interfaces;
using Microsoft.Data.SqlClient;
using System.Transactions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

#endregion

namespace VALRITO.Libraries.DAL.Config
{
    /// <summary>
    /// Repository for CustomMetaData built on DataAccess, which supplies connectionString,
    /// currentUser, GetSqlConnection, Count, Execute, QueryMultiSelect and the other helpers used
    /// here.
    /// </summary>
    public class CustomMetaDatas : DataAccess
    {
        //Ignore the Resharper warnings for underscore field names below
        private List<QueryMultiSelectData<CustomMetaData>> _dataToFetch;


        public CustomMetaDatas(string connectionString, string currentUser)
            : base(connectionString, currentUser)
        {
        }


        /// <summary>
        /// Paged list. An empty filter is left out, and so is an orderBy that is only whitespace,
        /// so the procedure falls back to its own defaults. A filter of "  " is still sent, because
        /// it is checked with IsNullOrEmpty. Null type arguments are sent as null parameters.
        /// </summary>
        public List<CustomMetaData> SelectAll(bool includeDeleted, int numberOfItems, int page, string filter = "", CustomMetaDataType? customMetaDataType = null, CustomMetaDataRepositoryTypes? repositoryTypes = null, bool onlySearchable = false, string orderBy = "")
        {
            var parameters = new DynamicParameters();
            parameters.Add("@includeDeleted", includeDeleted);
            parameters.Add("@numberOfItems", numberOfItems);
            parameters.Add("@page", page);
            parameters.Add("@customMetaDataType", customMetaDataType);
            parameters.Add("@repositoryTypes", repositoryTypes);
            parameters.Add("@onlySearchable", onlySearchable);
            if (!string.IsNullOrEmpty(filter))
            {
                parameters.Add("@filter", filter);
            }
            if (!string.IsNullOrWhiteSpace(orderBy))
            {
                parameters.Add("@orderBy", orderBy);
            }
            // The key selector reads CustomMetaDataId.Value, so a row with a null id throws
            // InvalidOperationException.
            return QueryMultiSelect(parameters, "cnfg_CustomMetaDatas_SelectAll", GetDataToFetch(), customMetaData => customMetaData.CustomMetaDataId.Value);
        }

        /// <summary>
        /// Lazily builds and caches the metadata-plus-values read plan that SelectAll passes to
        /// QueryMultiSelect.
        /// </summary>
        private List<QueryMultiSelectData<CustomMetaData>> GetDataToFetch()
        {
            if (_dataToFetch == null)
            {
                _dataToFetch = MakeReadMethods<CustomMetaData, CustomValue>(null);
            }
            return _dataToFetch;
        }

        /// <summary>
        /// Counts what SelectAll pages over. It takes the same filter and type arguments but no
        /// paging, and an empty filter is again omitted.
        /// </summary>
        public int CountAll(bool includeDeleted, string filter = "", CustomMetaDataType? customMetadataType = null, CustomMetaDataRepositoryTypes? repositoryTypes = null, bool onlySearchable = false)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@includeDeleted", includeDeleted);
            if (!string.IsNullOrEmpty(filter))
            {
                parameters.Add("@filter", filter);
            }
            parameters.Add("@customMetaDataType", customMetadataType);
            parameters.Add("@repositoryTypes", repositoryTypes);
            parameters.Add("@onlySearchable", onlySearchable);
            return Count(parameters, "cnfg_CustomMetaDatas_CountAll");
        }

        /// <summary>
        /// Loads the metadata enabled for the given repository types and then fills in values for
        /// those of type DefaultTableValue. The flags value is sent as a plain int.
        /// </summary>
        public List<CustomMetaData> SelectCustomMetaDatasForRepositoryTypes(CustomMetaDataRepositoryTypes repositoryTypes)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@repositoryTypes", (int)repositoryTypes);
            var results = Query(parameters, "cnfg_CustomMetaDatas_SelectForRepositoryTypes");
            //Get the custom values for default table values.
            var customValues = new CustomValues(connectionString, currentUser);
            // One extra query per DefaultTableValue entry. It replaces whatever CustomValues the
            // main Query had already folded in for that entry.
            foreach (var result in results.Where(cmd => cmd.DataType == CustomMetaDataType.DefaultTableValue))
            {
                result.CustomValues = customValues.SelectDefaultTableValueByCustomMetaDataId(result.CustomMetaDataId.Value);
            }
            return results;

        }

        /// <summary>
        /// Like the other SelectBy...Id methods below, this runs a junction procedure for one owner
        /// id and folds the rows through Query, so each metadata comes back with only the values
        /// joined for that owner.
        /// </summary>
        public List<CustomMetaData> SelectByIntegrationId(int integrationId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@integrationId", integrationId);
            return this.Query(parameters, "cnfg_CustomMetaDatasInIntegrations_SelectByIntegrationId");
        }

        /// <summary>
        /// Takes no parameters. An empty DynamicParameters is passed because Query requires one.
        /// </summary>
        public List<CustomMetaData> SelectForIntegrations()
        {
            var parameters = new DynamicParameters();
            return this.Query(parameters, "cnfg_CustomMetaDatas_SelectForIntegrations");
        }

        /// <summary>
        /// The procedure gets the id, the acting user and the correlation id.
        /// </summary>
        public void Restore(CustomMetaData customMetadata, Guid correlationId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@customMetaDataId", customMetadata.CustomMetaDataId);
            parameters.Add("@domainUser", this.currentUser);
            parameters.Add("@correlationId", correlationId);

            // Required joins an ambient transaction if there is one. Complete only votes to
            // commit, so an exception from Execute leaves the scope to roll back on dispose.
            using (var transaction = new TransactionScope(TransactionScopeOption.Required))
            {
                this.Execute(parameters, "cnfg_CustomMetaDatas_Restore");
                transaction.Complete();
            }
        }

        public List<CustomMetaData> SelectByServiceId(int serviceId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@serviceId", serviceId);
            return this.Query(parameters, "cnfg_CustomMetaDatasInServices_SelectByServiceId");
        }

        public List<CustomMetaData> SelectByContractId(int contractId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@contractId", contractId);
            return this.Query(parameters, "cnfg_CustomMetaDatasInContracts_SelectByContractId");
        }

        public List<CustomMetaData> SelectBySystemId(int systemId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@systemId", systemId);
            return this.Query(parameters, "cnfg_CustomMetaDatasInSystems_SelectBySystemId");
        }

        public List<CustomMetaData> SelectByEndPointId(int endpointId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@endPointId", endpointId);
            return this.Query(parameters, "cnfg_CustomMetaDatasInEndPoints_SelectByEndPointId");
        }

        public List<CustomMetaData> SelectByMessageTypeId(int messageTypeId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@messageTypeId", messageTypeId);
            return this.Query(parameters, "cnfg_CustomMetaDatasInMessageTypes_SelectByMessageTypeId");
        }

        public List<CustomMetaData> SelectByResourceId(int resourceId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@resourceId", resourceId);
            return this.Query(parameters, "cnfg_CustomMetaDatasInResources_SelectByResourceId");
        }

        public List<CustomMetaData> SelectByArticleId(int articleId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@articleId", articleId);
            return this.Query(parameters, "cnfg_CustomMetaDatasInArticles_SelectByArticleId");
        }

        /// <summary>
        /// Inserts the definition and its values atomically and returns a fresh read that includes
        /// deleted values.
        /// </summary>
        public CustomMetaData Insert(CustomMetaData customMetadata, Guid correlationId)
        {
            var customValues = new CustomValues(connectionString, currentUser);
            var parameters = CreateDefaultParameters(customMetadata, correlationId);
            CustomMetaData result;

            using (var transaction = new TransactionScope(TransactionScopeOption.Required))
            {
                // Single applies to the folded models, not raw rows, so it throws unless the
                // procedure returns exactly one metadata id.
                result = this.Query(parameters, "cnfg_CustomMetaDatas_Insert").Single();
                // The new id is copied onto the caller's object before the helper runs, so the
                // helper can link the values to the saved row. The input object is therefore
                // changed even if the transaction later rolls back.
                customMetadata.CustomMetaDataId = result.CustomMetaDataId.Value;
                customValues.WithoutTransaction_InsertOrUpdateCustomValuesForCustomMetadataStatic(customMetadata, correlationId);

                transaction.Complete();
            }
            // The re-read runs after the scope is disposed. With no outer transaction it therefore
            // sees committed data.
            return this.SelectById(result.CustomMetaDataId.Value, false, true);
        }

        /// <summary>
        /// Deletes by id inside its own required scope. The rest of the model is not sent.
        /// </summary>
        public void Delete(CustomMetaData customMetadata, Guid correlationId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@customMetaDataId", customMetadata.CustomMetaDataId);
            parameters.Add("@domainUser", this.currentUser);
            parameters.Add("@correlationId", correlationId);

            using (var transaction = new TransactionScope(TransactionScopeOption.Required))
            {
                this.Execute(parameters, "cnfg_CustomMetaDatas_Delete");
                transaction.Complete();
            }
        }

        /// <summary>
        /// Update sends the insert parameters plus the id and the IsDeleted and IsActive flags. It
        /// then rewrites the values and returns a fresh read.
        /// </summary>
        public CustomMetaData Update(CustomMetaData customMetadata, Guid correlationId)
        {
            var customValues = new CustomValues(connectionString, currentUser);
            var parameters = CreateDefaultParameters(customMetadata, correlationId);
            parameters.Add("@customMetaDataId", customMetadata.CustomMetaDataId);
            parameters.Add("@isDeleted", customMetadata.IsDeleted);
            parameters.Add("@isActive", customMetadata.IsActive);
            CustomMetaData model;
            
            using (var transaction = new TransactionScope(TransactionScopeOption.Required))
            {
                // Single throws unless the procedure returns exactly one folded metadata.
                model = this.Query(parameters, "cnfg_CustomMetaDatas_Update").Single();
                // The delete call runs before the insert-or-update call, and both run inside the
                // scope, so either all three steps commit or none do.
                customValues.WithoutTransaction_DeleteCustomValuesForCustomMetadataStatic(customMetadata, correlationId);
                customValues.WithoutTransaction_InsertOrUpdateCustomValuesForCustomMetadataStatic(customMetadata, correlationId);
                transaction.Complete();
            }
            return SelectById(model.CustomMetaDataId.Value, false, true);
        }

        public CustomMetaData SelectById(int key, bool basicModel = false, bool includeDeletedCustomValues = false)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@customMetaDataId", key);
            parameters.Add("@basicModel", basicModel);
            parameters.Add("@includeDeleted", includeDeletedCustomValues);
            return this.Query(parameters, "cnfg_CustomMetaDatas_SelectById").FirstOrDefault();
        }

        /// <summary>
        /// Returns the first match, or null when the name is not found.
        /// </summary>
        public CustomMetaData SelectByName(string name)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@name", name);
            return this.Query(parameters, "cnfg_CustomMetaDatas_SelectByName").FirstOrDefault();
        }

        public int CountUses(List<CustomMetaDataFilter> customMetadataFilters, CustomMetaDataRepositoryTypes repositoryTypes, bool includeDeleted = false, string filter = "", List<int> roleIds = null)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@includeDeleted", includeDeleted);
            parameters.Add("@filter", filter);

            //add the custom metadata filters, we build a datatable here because we could get an arbitrary number of 
            //custom metadata filters and id's
            CustomMetaDataFilterTableType.AddCustomMetaDataFilters(parameters, customMetadataFilters, "customMetaDataFilters");

            //Add the repository types
            parameters.Add("@repositoryTypes", repositoryTypes);
            // The role ids go in as a table-valued parameter named roleIds, built by
            // IdArrayTableType.
            IdArrayTableType.AddIdTable(parameters, roleIds, "roleIds");

            return this.Count(parameters, "cnfg_CustomMetaDatas_CountUses");
        }

        /// <summary>
        /// Reads a page of items that use custom metadata, together with the metadata values each
        /// item carries. The first result set holds the items, and each result set after it holds
        /// value rows for one repository type.
        /// </summary>
        public List<CustomMetaDataUses> GetUses(List<CustomMetaDataFilter> customMetadataFilters, CustomMetaDataRepositoryTypes repositoryTypes, int numberOfItems = -1, int page = -1, bool includeDeleted = false, string filter = "", string orderBy = "", List<int> roleIds = null)
        {
            // GetDefaultParameters comes from the base class and carries includeDeleted, paging,
            // filter and orderBy. The -1 defaults are passed through unchanged.
            var parameters = GetDefaultParameters(includeDeleted, numberOfItems, page, filter, orderBy);

            //add the custom metadata filters, we build a datatable here because we could get an arbitrary number of 
            //custom metadata filters and id's
            CustomMetaDataFilterTableType.AddCustomMetaDataFilters(parameters, customMetadataFilters, "customMetaDataFilters");
            parameters.Add("@repositoryTypes", repositoryTypes);
            IdArrayTableType.AddIdTable(parameters, roleIds, "roleIds");

            using (var connection = GetSqlConnection())
            {
                // QueryMultiple reads result sets strictly in order, so the procedure must return
                // them in exactly the sequence the loop below consumes.
                var reader = connection.QueryMultiple("cnfg_CustomMetaDatas_GetUses", parameters, commandType: CommandType.StoredProcedure);
                //Read the main result
                var customMetaDataUses = reader.Read<CustomMetaDataUses>(true).ToList();
                //need to add this otherwise we get a blank list returned from the split operation below
                customMetaDataUses.ForEach(i => i.CustomMetaDatas = new List<CustomMetaData>());

                //create a dictionary of the results for quick lookup in the split operation. And done so that it perfroms better
                //when merging the resulting custom meta data models
                var itemDictionary = customMetaDataUses.ToDictionary(i => string.Format("{0}_{1}", i.Id, i.RepositoryType));
                //iterate through all the enum values, ignoring
                foreach (CustomMetaDataRepositoryTypes repositoryType in Enum.GetValues(typeof(CustomMetaDataRepositoryTypes)))
                {
                    //we dont want to do any of these
                    if (repositoryType == CustomMetaDataRepositoryTypes.None || repositoryType == CustomMetaDataRepositoryTypes.Country || repositoryType == CustomMetaDataRepositoryTypes.ContractPrice || repositoryType == CustomMetaDataRepositoryTypes.LookUp)
                    {
                        // No result set is read for these types, so the procedure must not return
                        // one for them either, or every later set would be matched to the wrong
                        // type.
                        continue;
                    }
                    // Each row is split into id, CustomMetaDataId, DataType and Value columns. The
                    // mapper returns 1 only because Dapper needs a return value, and ToList forces
                    // the rows to be read before the next set is requested.
                    reader.Read<int, int, int, string, int>((id, customMetaDataId, dataType, value) =>
                    {
                        var key = string.Format("{0}_{1}", id, repositoryType);
                        // The indexer throws KeyNotFoundException if a value row names an item
                        // that is not in the main result set.
                        var customMetaDataUse = itemDictionary[key];
                        // Rows with the same metadata id under one item are gathered onto a single
                        // CustomMetaData.
                        var uiCustomMetaData = customMetaDataUse.CustomMetaDatas.FirstOrDefault(c => c.CustomMetaDataId.Value == customMetaDataId);
                        if (uiCustomMetaData == null)
                        {
                            // These entries carry only the id, the data type and the values, not
                            // the name or other definition fields.
                            uiCustomMetaData = new CustomMetaData { CustomMetaDataId = customMetaDataId, CustomValues = new List<CustomValue>(), DataType = (CustomMetaDataType)dataType };
                            customMetaDataUse.CustomMetaDatas.Add(uiCustomMetaData);
                        }
                        // Only the Value text is filled in. The values have no id of their own.
                        uiCustomMetaData.CustomValues.Add(new CustomValue { Value = value });
                        return 1;
                    }, "CustomMetaDataId,DataType,Value", true).ToList();
                }
                //return the result.
                return customMetaDataUses;
            }
        }

        #region special methods for the ICustomMetadataItem interface, as we do not have the static types here, we cannot follow the same patterns used in the rest of the code base
        /// <summary>
        /// For each metadata on the item, it rewrites that metadata's values through CustomValues
        /// and then links to the item any values the old version did not have. It returns at once
        /// if the item carries no metadata list, and a null old list is treated as empty.
        /// </summary>
        internal void WithoutTransaction_InsertOrUpdateCustomMetaDatasForIRepositoryItem(ICustomMetaDataItem customMetadataItem, List<CustomMetaData> oldCustomMetadatas, Guid correlationId)
        {
            if (customMetadataItem.CustomMetaDatas == null)
            {
                return;
            }
            if (oldCustomMetadatas == null)
            {
                oldCustomMetadatas = new List<CustomMetaData>();
            }
            var customValues = new CustomValues(connectionString, currentUser);
            foreach (var customMetaData in customMetadataItem.CustomMetaDatas)
            {
                List<CustomValue> oldCustomValues = null;
                // SingleOrDefault throws if the old list holds the same metadata id twice.
                var oldCustomMetadata = oldCustomMetadatas.SingleOrDefault(cf => cf.CustomMetaDataId.Value == customMetaData.CustomMetaDataId.Value);
                if (oldCustomMetadata != null)
                {
                    oldCustomValues = oldCustomMetadata.CustomValues;
                }
                var model = customValues.WithoutTransaction_DeleteCustomValuesForCustomMetadataDynamic(customMetaData, correlationId);
                // The CustomValues of the model returned by this call, not the incoming values,
                // are the ones compared against the old values and linked.
                model = customValues.WithoutTransaction_InsertOrUpdateCustomValuesForCustomMetadataDynamic(customMetaData, correlationId);
                WithoutTransaction_InsertCustomValuesForIRepositoryItem(customMetadataItem, model.CustomValues, oldCustomValues, correlationId);
            }
        }

        /// <summary>
        /// Walks the previously stored metadata and unlinks from the item any stored value the item
        /// no longer carries. It returns at once when there is no old list.
        /// </summary>
        internal void WithoutTransaction_DeleteCustomMetaDatasForIRepositoryItem(ICustomMetaDataItem customMetadataItem, List<CustomMetaData> oldCustomMetadatas, Guid correlationId)
        {
            if (oldCustomMetadatas == null)
            {
                return;
            }            
            if (customMetadataItem.CustomMetaDatas == null)
            {
                // A null list is replaced on the caller's item itself, so the item leaves this
                // call with an empty list rather than null.
                customMetadataItem.CustomMetaDatas = new List<CustomMetaData>();
            }
            var customValues = new CustomValues(connectionString, currentUser);
            foreach (var customMetaData in oldCustomMetadatas)
            {
                List<CustomValue> oldCustomValues = null;
                var oldCustomMetadata = customMetadataItem.CustomMetaDatas.SingleOrDefault(cf => cf.CustomMetaDataId.Value == customMetaData.CustomMetaDataId.Value);
                if (oldCustomMetadata != null)
                {
                    oldCustomValues = oldCustomMetadata.CustomValues;
                }
                // The item's current values go in as the new list and the stored values as the old
                // list. When the item has dropped a metadata entirely, the new list is null, which
                // the callee treats as empty, so every stored value of that metadata is unlinked.
                WithoutTransaction_DeleteCustomValuesForIRepositoryItem(customMetadataItem, customMetaData, oldCustomValues, customMetaData.CustomValues, correlationId);
            }
        }

        /// <summary>
        /// Links to the item every value in newCustomValues that has no match in oldCustomValues
        /// under CustomValue_Id_Comparer. A null new list does nothing, and a null old list means
        /// everything is added.
        /// </summary>
        internal void WithoutTransaction_InsertCustomValuesForIRepositoryItem(ICustomMetaDataItem customMetaDataItem, List<CustomValue> newCustomValues, List<CustomValue> oldCustomValues, Guid correlationId)
        {
            if (newCustomValues == null)
            {
                return;
            }
            if (oldCustomValues == null)
            {
                oldCustomValues = new List<CustomValue>();
            }
            using (var connection = GetSqlConnection())
            {
                // Except also drops duplicates within the new list, so each distinct value is
                // linked at most once.
                var addedCustomValues = newCustomValues.Except(oldCustomValues, new CustomValue_Id_Comparer()).ToList();
                foreach (var customValue in addedCustomValues)
                {
                    var cv = (CustomValue)customValue;
                    var parameters = new DynamicParameters();
                    parameters.Add("@customValueId", cv.CustomValueId);
                    parameters.Add("@isActive", cv.IsActive);
                    parameters.Add("@domainUser", this.currentUser);
                    parameters.Add("@correlationId", correlationId);

                    // Each supported repository type has its own junction procedure and id
                    // parameter name. Supporting a new type needs a case here and in the delete
                    // method below.
                    switch (customMetaDataItem.GetCustomMetaDataRepositoryType())
                    {
                        case CustomMetaDataRepositoryTypes.Integration:
                            parameters.Add("@integrationId", customMetaDataItem.GetItemId());
                            connection.Execute("cnfg_CustomValuesInIntegrations_Insert", parameters, commandType: CommandType.StoredProcedure);
                            break;
                        case CustomMetaDataRepositoryTypes.Service:
                            parameters.Add("@serviceId", customMetaDataItem.GetItemId());
                            connection.Execute("cnfg_CustomValuesInServices_Insert", parameters, commandType: CommandType.StoredProcedure);
                            break;
                        case CustomMetaDataRepositoryTypes.System:
                            parameters.Add("@systemId", customMetaDataItem.GetItemId());
                            connection.Execute("cnfg_CustomValuesInSystems_Insert", parameters, commandType: CommandType.StoredProcedure);
                            break;
                        case CustomMetaDataRepositoryTypes.MessageType:
                            parameters.Add("@messageTypeId", customMetaDataItem.GetItemId());
                            connection.Execute("cnfg_CustomValuesInMessageTypes_Insert", parameters, commandType: CommandType.StoredProcedure);
                            break;
                        case CustomMetaDataRepositoryTypes.EndPoint:
                            parameters.Add("@endPointId", customMetaDataItem.GetItemId());
                            connection.Execute("cnfg_CustomValuesInEndPoints_Insert", parameters, commandType: CommandType.StoredProcedure);
                            break;
                        case CustomMetaDataRepositoryTypes.Contract:
                            parameters.Add("@contractId", customMetaDataItem.GetItemId());
                            connection.Execute("cnfg_CustomValuesInContracts_Insert", parameters, commandType: CommandType.StoredProcedure);
                            break;
                        case CustomMetaDataRepositoryTypes.Resource:
                            parameters.Add("@resourceId", customMetaDataItem.GetItemId());
                            connection.Execute("cnfg_CustomValuesInResources_Insert", parameters, commandType: CommandType.StoredProcedure);
                            break;
                        case CustomMetaDataRepositoryTypes.Article:
                            parameters.Add("@articleId", customMetaDataItem.GetItemId());
                            connection.Execute("cnfg_CustomValuesInArticles_Insert", parameters, commandType: CommandType.StoredProcedure);
                            break;
                        default:
                            // This is reached only when at least one value is being added, so an
                            // unsupported type with nothing new to link does not throw.
                            throw new NotImplementedException(string.Format("Could not find any implementation for repository type ({0})!!", customMetaDataItem.GetCustomMetaDataRepositoryType()));
                    }
                }
            }
        }

        /// <summary>
        /// Unlinks from the item every old value with no match in the filtered new list. For most
        /// data types it also hard-deletes the value row itself. A null old list does nothing.
        /// </summary>
        internal void WithoutTransaction_DeleteCustomValuesForIRepositoryItem(ICustomMetaDataItem customMetadataItem, CustomMetaData customMetadata, List<CustomValue> newCustomValues, List<CustomValue> oldCustomValues, Guid correlationId)
        {
            if (oldCustomValues == null)
            {
                return;
            }
            if (newCustomValues == null)
            {
                newCustomValues = new List<CustomValue>();
            }
            //remove any empty values, if user has no options for a select then the Value may be empty, we dont want to carry that through as an exception.
            newCustomValues = newCustomValues.Where(cv => !string.IsNullOrWhiteSpace(cv.Value)).ToList();

            var customValues = new CustomValues(connectionString, currentUser);
            using (var connection = GetSqlConnection())
            {
                // Any old value whose counterpart was dropped by the blank-value filter above
                // counts as removed here.
                var removedCustomValues = oldCustomValues.Except(newCustomValues, new CustomValue_Id_Comparer()).ToList();
                foreach (var customValue in removedCustomValues)
                {
                    var cv = (CustomValue)customValue;
                    var parameters = new DynamicParameters();
                    parameters.Add("@customValueId", cv.CustomValueId);
                    parameters.Add("@domainUser", this.currentUser);
                    parameters.Add("@correlationId", correlationId);
                    // The switch mirrors the insert method: the same types and id parameters, but
                    // the _Delete procedures.
                    switch (customMetadataItem.GetCustomMetaDataRepositoryType())
                    {
                        case CustomMetaDataRepositoryTypes.Integration:
                            parameters.Add("@integrationId", customMetadataItem.GetItemId());
                            connection.Execute("cnfg_CustomValuesInIntegrations_Delete", parameters, commandType: CommandType.StoredProcedure);
                            break;
                        case CustomMetaDataRepositoryTypes.Service:
                            parameters.Add("@serviceId", customMetadataItem.GetItemId());
                            connection.Execute("cnfg_CustomValuesInServices_Delete", parameters, commandType: CommandType.StoredProcedure);
                            break;
                        case CustomMetaDataRepositoryTypes.System:
                            parameters.Add("@systemId", customMetadataItem.GetItemId());
                            connection.Execute("cnfg_CustomValuesInSystems_Delete", parameters, commandType: CommandType.StoredProcedure);
                            break;
                        case CustomMetaDataRepositoryTypes.MessageType:
                            parameters.Add("@messageTypeId", customMetadataItem.GetItemId());
                            connection.Execute("cnfg_CustomValuesInMessageTypes_Delete", parameters, commandType: CommandType.StoredProcedure);
                            break;
                        case CustomMetaDataRepositoryTypes.EndPoint:
                            parameters.Add("@endPointId", customMetadataItem.GetItemId());
                            connection.Execute("cnfg_CustomValuesInEndPoints_Delete", parameters, commandType: CommandType.StoredProcedure);
                            break;
                        case CustomMetaDataRepositoryTypes.Contract:
                            parameters.Add("@contractId", customMetadataItem.GetItemId());
                            connection.Execute("cnfg_CustomValuesInContracts_Delete", parameters, commandType: CommandType.StoredProcedure);
                            break;
                        case CustomMetaDataRepositoryTypes.Resource:
                            parameters.Add("@resourceId", customMetadataItem.GetItemId());
                            connection.Execute("cnfg_CustomValuesInResources_Delete", parameters, commandType: CommandType.StoredProcedure);
                            break;
                        case CustomMetaDataRepositoryTypes.Article:
                            parameters.Add("@articleId", customMetadataItem.GetItemId());
                            connection.Execute("cnfg_CustomValuesInArticles_Delete", parameters, commandType: CommandType.StoredProcedure);
                            break;
                        default:
                            throw new NotImplementedException(string.Format("Could not find any implementation for repository type ({0})!!", customMetadataItem.GetCustomMetaDataRepositoryType()));
                    }
                    // For Select, CustomCurrency and DefaultTableValue only the link is removed
                    // and the value row is kept. All other data types also lose the value row.
                    if (customMetadata.DataType != CustomMetaDataType.Select && customMetadata.DataType != CustomMetaDataType.CustomCurrency && customMetadata.DataType != CustomMetaDataType.DefaultTableValue)
                    {
                        //Remove the values, actually can just call this once for the delete operation, no need to loop over the content.
                        var parms = new DynamicParameters();
                        parms.Add("@customValueId", cv.CustomValueId);
                        parms.Add("@domainUser", this.currentUser);
                        parms.Add("@correlationId", correlationId);
                        // A 300-second timeout is allowed for this procedure, unlike the default
                        // timeout used for the link calls.
                        connection.Execute("cnfg_CustomValues_DeleteHard", parms, commandTimeout: 300, commandType: CommandType.StoredProcedure);
                    }
                }
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// for commonly used code in the customMetadata in integrations, services, contracts Insert&amp;Update methods.
        /// this method adds the required parameters for the stored procedure to run successfully.
        /// </summary>
        private DynamicParameters CreateDefaultParameters(CustomMetaData customMetadata, Guid correlationId)
        {
            // Shared by Insert and Update. Update appends the id and the two state flags to the
            // set returned here.
            var parameters = new DynamicParameters();
            parameters.Add("@name", customMetadata.Name);
            parameters.Add("@description", customMetadata.Description);
            parameters.Add("@webSite", customMetadata.WebSite);
            parameters.Add("@dataType", customMetadata.DataType);
            parameters.Add("@repositoryTypes", (int)customMetadata.RepositoryTypes);
            parameters.Add("@repositoryTypesRequired", (int)customMetadata.RepositoryTypesRequired);
            parameters.Add("@domainUser", this.currentUser);
            parameters.Add("@correlationId", correlationId);
            return parameters;
        }

        /// <summary>
        /// Runs a procedure that returns metadata joined to values and builds one model per run of
        /// consecutive rows with the same CustomMetaDataId, splitting each row at the CustomValueId
        /// column.
        /// </summary>
        private List<CustomMetaData> Query(DynamicParameters p, string procedureName)
        {
            // current is the model that value rows are being attached to. It changes whenever the
            // metadata id differs from the previous row.
            CustomMetaData current = null;
            var models = new List<CustomMetaData>();
            using (var connection = GetSqlConnection())
            {
                connection.Query<CustomMetaData, CustomValue, CustomMetaData>(procedureName, (cf, cv) =>
                {                    
                    // The grouping relies on the procedure returning rows grouped by metadata id.
                    // For example, ids 1, 1, 2, 1 produce three models, two of them with id 1.
                    if (current == null || (current.CustomMetaDataId != cf.CustomMetaDataId))
                    {
                        cf.CustomValues = new List<CustomValue>();
                        models.Add(cf);
                        current = cf;
                    }
                    // cv is null when a row carries no value, which keeps metadata without values
                    // in the result. A value id already on the model is not added twice.
                    if (cv != null && (!current.CustomValues.Any(customValue => customValue.CustomValueId == cv.CustomValueId)))
                    {
                        current.CustomValues.Add(cv);
                    }
                    // Dapper's own mapped list is discarded. models is the result, and it is
                    // complete once Query returns, because the rows are read before the connection
                    // is disposed.
                    return cf;
                }, p, splitOn: "CustomValueId", commandType: CommandType.StoredProcedure);
            }
            return models;
        }
        #endregion 
    }
}
