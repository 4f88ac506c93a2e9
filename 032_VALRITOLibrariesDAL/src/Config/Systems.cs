/*
 * Loads and saves System configuration items through stored procedures and Dapper, building each
 * system's object graph (System → Services → TransportContracts → MessageTypes and EndPoints).
 * Single-result reads turn flat joined rows into that graph by keeping the parent last seen, so
 * rows for one system, service or contract must come next to each other. SelectAll instead reads
 * several result sets: the systems come first, then the reader callbacks from GetDataToFetch
 * attach children to them by id. The reader lists are built once per instance and cached in two
 * fields. Insert and Update write the system and its custom fields and metadata inside one
 * TransactionScope, then read the saved system back through SelectById.
 */
using Dapper;
using VALRITO.Libraries.DAL.Base;
using static VALRITO.Libraries.DAL.Base.DataAccess;
using VALRITO.Libraries.DAL.TableTypes;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Queries;
using VALRITO.Libraries.Model.Queries.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;

namespace VALRITO.Libraries.DAL.Config
{
    /// <summary>DAL for CRUD-ing Systems</summary>
    public class Systems : DynamicDataAccess<VALRITO.Libraries.Model.Config.System>
    {
        /// <summary>
        /// Cached reader callbacks without the custom-metadata reader; GetDataToFetch sets it on
        /// first use together with the field below.
        /// </summary>
        private List<QueryMultiSelectData<VALRITO.Libraries.Model.Config.System>> _dataToFetch;
        /// <summary>
        /// Full cached reader list, including the custom-metadata reader that reads the final
        /// result set.
        /// </summary>
        private List<QueryMultiSelectData<VALRITO.Libraries.Model.Config.System>> _dataToFetch_WithCustomMetaData;

        /// <summary>
        /// Passes the System config item type to the base, which the shared base queries use.
        /// </summary>
        public Systems(string connectionString, string currentUser)
            : base(connectionString, currentUser, Model.Config.Types.ConfigItemTypes.System)
        {
        }

        /// <summary>
        /// Lets the base build the SQL from the select, filters and paging, and uses QueryRaw to
        /// turn the resulting rows into systems.
        /// </summary>
        public List<VALRITO.Libraries.Model.Config.System> Select(ItemSelect select, List<IQueryWhere> queryWhere, OrderedPagedResult limitResult)
        {
            return base.SelectInternal(select, queryWhere, limitResult, QueryRaw);
        }

        /// <summary>
        /// Runs generated SQL text, not a stored procedure, and chooses how to split each row from
        /// what the select includes.
        /// </summary>
        private List<Model.Config.System> QueryRaw(string sql, DynamicParameters p, ItemSelect select)
        {
            Model.Config.System current = null;
            var systems = new List<Model.Config.System>();

            using (var sqlConnection = GetSqlConnection())
            {
                // All() is true on an empty list, so an Included list with no entries takes this
                // services branch; a mix of services and contracts falls through to the plain
                // branch.
                if (select.Included != null && select.Included.All(i => i.Type == Model.Config.Types.ConfigItemTypes.Service))
                {
                    // Dapper splits each row at the ServiceId column: columns before it map to the
                    // system, the rest to the service.
                    sqlConnection.Query<Model.Config.System, Model.Config.Service, Model.Config.System>(sql, (sy, s) =>
                    {
                        // Starts a new system when the id changes, so rows must be grouped by
                        // system: rows (1,A),(1,B),(2,C) give system 1 with services A and B, then
                        // system 2 with C.
                        if (current == null || current.SystemId != sy.SystemId)
                        {
                            sy.Services = new List<Model.Config.Service>();

                            systems.Add(sy);

                            current = sy;
                        }

                        // A null service means the row carries a system with no service, which
                        // still gets an empty list.
                        if (s != null)
                        {
                            current.Services.Add(s);
                        }

                        // Dapper's own return value is discarded; the result is collected in the
                        // systems list.
                        return current;

                    }, param: p, splitOn: "ServiceId");
                }
                else if (select.Included != null && select.Included.All(i => i.Type == Model.Config.Types.ConfigItemTypes.Contract))
                {
                    // Same grouping as the services branch, splitting rows at ContractId and
                    // filling Contracts instead.
                    sqlConnection.Query<Model.Config.System, Model.Config.Contract, Model.Config.System>(sql, (sy, c) =>
                    {
                        if (current == null || current.SystemId != sy.SystemId)
                        {
                            sy.Contracts = new List<Model.Config.Contract>();

                            systems.Add(sy);

                            current = sy;
                        }

                        if (c != null)
                        {
                            current.Contracts.Add(c);
                        }

                        return current;

                    }, param: p, splitOn: "ContractId");
                }
                else
                {
                    // No children are mapped here, so the method returns at once and the systems
                    // list is never used.
                    return sqlConnection.Query<Model.Config.System>(sql, p).ToList() ;
                }

                return systems;
            }
        }

        public List<Model.Config.System> SelectAll(bool includeDeleted)
        {
            // Passes -1 for item count and page and empty filter and order; how these are read is
            // left to GetDefaultParameters.
            return SelectAll(includeDeleted, -1, -1, "", "", null, false);
        }

        public List<Model.Config.System> SelectAll(
            bool includeDeleted = false,
            int numberOfItems = -1,
            int page = -1,
            string filter = "",
            string orderBy = "",
            List<CustomMetaDataFilter> customMetaDataFilters = null,
            bool matchNameOnly = false)
        {
            var parameters = GetDefaultParameters(includeDeleted, numberOfItems, page, filter, orderBy);

            // Adds the custom-metadata filters as a table-valued parameter, so the procedure can
            // filter on them.
            CustomMetaDataFilterTableType.AddCustomMetaDataFilters(parameters, customMetaDataFilters);

            parameters.Add("@matchNameOnly", matchNameOnly);

            // Uses the full reader list, so custom metadata is loaded too; SystemId.Value keys the
            // dictionary the readers use, so each returned system needs an id.
            return this.QueryMultiSelect(parameters, "cnfg_Systems_SelectAll", GetDataToFetch(true), (s) => s.SystemId.Value);
        }

        public List<Model.Config.System> SelectByMessageViewId(int messageViewId, bool includeDeleted)
        {
            DynamicParameters parameters = new DynamicParameters();

            parameters.Add("@messageViewId", messageViewId);
            parameters.Add("@includeDeleted", includeDeleted);

            // Query builds the full service, contract, message type and endpoint graph for each
            // system.
            return Query(parameters, "cnfg_Systems_SelectByMessageViewId");
        }

        public Model.Config.System SelectByServiceId(int serviceId)
        {
            DynamicParameters parameters = new DynamicParameters();

            parameters.Add("@serviceId", serviceId);

            // Returns null when no system is found for the service, or the first system when
            // several rows match.
            return Query(parameters, "cnfg_Systems_SelectByServiceId").FirstOrDefault();
        }

        /// <summary>
        /// Selects all <see cref="VALRITO.Libraries.Model.Config.System"/>'s for the specified <paramref name="integrationId"/>.
        /// An <see cref="Integration"/> can serve one or more <see cref="Service"/>'s that can be provided by one or more
        /// <see cref="VALRITO.Libraries.Model.Config.System"/>. The <see cref="Integration"/> is thus best likened to a context for the collection of <see cref="VALRITO.Libraries.Model.Config.System"/>'s.
        /// </summary>
        /// <param name="integrationId">The id of the integration</param>
        /// <param name="includeDeleted">Indicates whether deleted <see cref="VALRITO.Libraries.Model.Config.System"/>'s should be included</param>
        /// <returns>All <see cref="VALRITO.Libraries.Model.Config.System"/>'s for the specified <paramref name="integrationId"/></returns>
        public List<VALRITO.Libraries.Model.Config.System> SelectByIntegrationId(int integrationId, bool includeDeleted)
        {
            DynamicParameters parameters = new DynamicParameters();

            parameters.Add("@integrationId", integrationId);
            parameters.Add("@includeDeleted", includeDeleted);

            // The systems come back with their services and the services' contracts filled in by
            // Query.
            return Query(parameters, "cnfg_Systems_SelectByIntegrationId");
        }

        /// <summary>
        /// Declared with new, so it hides the base Insert only when called through a Systems
        /// reference.
        /// </summary>
        public new VALRITO.Libraries.Model.Config.System Insert(VALRITO.Libraries.Model.Config.System system, Guid correlationId)
        {
            CustomFields customFields = new CustomFields(this.connectionString, this.currentUser);
            CustomMetaDatas customMetaDatas = new CustomMetaDatas(this.connectionString, this.currentUser);

            var parameters = GetDefaultInsertUpdateParameters(system, correlationId);
            VALRITO.Libraries.Model.Config.System s = null;

            // Required joins any ambient transaction or starts one; the WithoutTransaction_
            // helpers below rely on it so that all writes commit or roll back together.
            using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required))
            {
                // Single throws unless the procedure returns exactly one row, which leaves the
                // scope without completing it.
                s = Query(parameters, "cnfg_Systems_Insert").Single();
                // Copies the new id onto the caller's object so the custom field and metadata rows
                // are linked to it.
                system.SystemId = s.SystemId;

                // Insert the CustomFields
                customFields.WithoutTransaction_InsertOrUpdateCustomFieldsForIRepositoryItem(system, null, correlationId);
                customMetaDatas.WithoutTransaction_InsertOrUpdateCustomMetaDatasForIRepositoryItem(system, null, correlationId);

                // If anything above throws, Complete is never reached and disposing the scope
                // rolls every write back.
                scope.Complete();
            }

            // Reads the stored row back after commit, so the result reflects what the database now
            // holds.
            return SelectById(s.SystemId.Value);
        }

        public new VALRITO.Libraries.Model.Config.System Update(VALRITO.Libraries.Model.Config.System system, Guid correlationId)
        {
            CustomFields customFields = new CustomFields(this.connectionString, this.currentUser);
            CustomMetaDatas customMetaDatas = new CustomMetaDatas(this.connectionString, this.currentUser);

            var parameters = GetDefaultInsertUpdateParameters(system, correlationId, true);
            // SystemId identifies the row to update; if it is null, the .Value calls below throw.
            parameters.Add("@systemId", system.SystemId);

            using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required))
            {
                // The existing lists are read once and passed to both the delete and the re-insert
                // helpers.
                List<CustomField> existingCustomFields = customFields.SelectBySystemId(system.SystemId.Value);
                List<CustomMetaData> existingCustomMetaDatas = customMetaDatas.SelectBySystemId(system.SystemId.Value);

                // Remove all the existing CustomFields so that we don't
                // have residual ones left behind when being updated
                customFields.WithoutTransaction_DeleteCustomFieldsForIRepositoryItem(system, existingCustomFields, correlationId);
                customMetaDatas.WithoutTransaction_DeleteCustomMetaDatasForIRepositoryItem(system, existingCustomMetaDatas, correlationId);

                // Single only checks that the update returns exactly one row; the row itself is
                // not used.
                Query(parameters, "cnfg_Systems_Update").Single();

                // Insert the CustomFields
                customFields.WithoutTransaction_InsertOrUpdateCustomFieldsForIRepositoryItem(system, existingCustomFields, correlationId);
                customMetaDatas.WithoutTransaction_InsertOrUpdateCustomMetaDatasForIRepositoryItem(system, existingCustomMetaDatas, correlationId);

                scope.Complete();
            }

            // Returns a fresh copy from the database rather than the caller's object.
            return SelectById(system.SystemId.Value);
        }

        /// <summary>
        /// Gets an integer value indicating the number of <see cref="VALRITO.Libraries.Model.Config.System"/>'s on file
        /// </summary>
        /// <param name="includeDeleted">A flag whether to include deleted rows</param>
        /// <returns>The number of matching <see cref="VALRITO.Libraries.Model.Config.System"/>'s</returns>
        public int CountAll(bool includeDeleted, string filter = "", List<CustomMetaDataFilter> customMetaDataFilters = null, bool matchNameOnly = false)
        {
            // Sends the same filter, metadata-filter and name-only parameters as SelectAll, but no
            // paging or ordering.
            DynamicParameters parameters = new DynamicParameters();

            parameters.Add("@includeDeleted", includeDeleted);
            parameters.Add("@filter", filter);

            CustomMetaDataFilterTableType.AddCustomMetaDataFilters(parameters, customMetaDataFilters);

            parameters.Add("@matchNameOnly", matchNameOnly);

            return Count(parameters, "cnfg_Systems_CountAll");
        }


        /// <summary>
        /// Marks a <see cref="VALRITO.Libraries.Model.Config.System"/> as deleted in the system
        /// </summary>
        /// <param name="system">The <see cref="VALRITO.Libraries.Model.Config.System"/> to mark
        /// as deleted</param>
        public void Delete(VALRITO.Libraries.Model.Config.System system, Guid correlationId)
        {
            // Only the id, the current user and the correlation id are sent; the procedure does
            // the rest.
            DynamicParameters parameters = new DynamicParameters();

            parameters.Add("@systemId", system.SystemId);
            parameters.Add("@domainUser", this.currentUser);
            parameters.Add("@correlationId", correlationId);

            Execute(parameters, "cnfg_Systems_Delete");
        }

        /// <summary>
        /// Removes the deleted flag on a record in the system,
        /// thus restoring the system.
        /// </summary>
        /// <param name="system">The <see cref="VALRITO.Libraries.Model.Config.System"/> to restore</param>
        public void Restore(VALRITO.Libraries.Model.Config.System system, Guid correlationId)
        {
            // Takes the same parameters as Delete, so the procedure can record who restored the
            // system under which correlation.
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("@systemId", system.SystemId);
            parameters.Add("@domainUser", this.currentUser);
            parameters.Add("@correlationId", correlationId);

            Execute(parameters, "cnfg_Systems_Restore");
        }

        /// <summary>
        /// Setting the error flag to true turns any call into a compile error; the body just
        /// forwards to SelectById.
        /// </summary>
        [Obsolete("Use SelectById", true)]
        public VALRITO.Libraries.Model.Config.System SelectByKey(int systemId)
        {
            return SelectById(systemId);
        }

        public VALRITO.Libraries.Model.Config.System SelectById(int systemId)
        {
            DynamicParameters parameters = new DynamicParameters();

            parameters.Add("@systemId", systemId);

            // The procedure still carries the old ByKey name; null is returned when the id is
            // unknown.
            return Query(parameters, "cnfg_Systems_SelectByKey").FirstOrDefault();
        }

        /// <summary>Selects a specific <see cref="VALRITO.Libraries.Model.Config.System"/> by name only.</summary>
        /// <param name="name">The name of the <see cref="VALRITO.Libraries.Model.Config.System"/> to retrieve</param>
        /// <returns>The <see cref="VALRITO.Libraries.Model.Config.System"/> with the specified <paramref name="name"/></returns>
        /// <remarks>If no <see cref="VALRITO.Libraries.Model.Config.System"/> with the <paramref name="name"/> exists, null is returned</remarks>
        public VALRITO.Libraries.Model.Config.System SelectByName(string name)
        {
            DynamicParameters parameters = new DynamicParameters();

            parameters.Add("@systemName", name);

            // Null when no system has that name; if several match, the first is taken.
            return Query(parameters, "cnfg_Systems_SelectByName").FirstOrDefault();
        }


        /// <summary>
        /// Runs a stored procedure whose rows join system, service, transport contract, message
        /// type and endpoint, and builds the nested graph by tracking the current system, service
        /// and contract.
        /// </summary>
        private List<VALRITO.Libraries.Model.Config.System> Query(DynamicParameters p, string procedureName)
        {
            VALRITO.Libraries.Model.Config.System current = null;
            var systems = new List<Model.Config.System>();

            VALRITO.Libraries.Model.Config.Service currentService = null;
            VALRITO.Libraries.Model.Config.TransportContract currentTransportContract = null;

            using (var sqlConnection = GetSqlConnection())
            {
                // The splitOn column names must appear in this order in the result, each starting
                // the columns of the next type.
                sqlConnection.Query<Model.Config.System, Model.Config.Service, Model.Config.TransportContract, Model.Config.MessageType, Model.Config.EndPoint, Model.Config.System>(procedureName, (sy, s, tc, mt, e) =>
                {
                    // CustomFields is reset to an empty list, and this method never fills it.
                    if (current == null || current.SystemId != sy.SystemId)
                    {
                        ((Model.Config.Interfaces.RepositoryItem)sy).CustomFields = new List<Model.Config.CustomField>();
                        sy.Services = new System.Collections.ObjectModel.Collection<Model.Config.Service>();

                        systems.Add(sy);

                        current = sy;
                    }

                    // Services repeat across rows when a service has several contracts, message
                    // types or endpoints, so a service is added only when its id is new for this
                    // system.
                    if (s != null && current.Services.All((s2) => s2.ServiceId != s.ServiceId))
                    {
                        s.TransportContracts = new List<Model.Config.TransportContract>();

                        currentService = s;
                        // Clearing the contract makes the first contract row of a new service
                        // always be added.
                        currentTransportContract = null;
                        current.Services.Add(currentService);
                    }

                    if (tc != null)
                    {
                        // Only the last contract is compared, so rows of one contract must be
                        // adjacent; contract rows also need a service earlier in the stream.
                        if (currentTransportContract == null || currentTransportContract.TransportContractId != tc.TransportContractId)
                        {
                            tc.MessageTypes = new List<Model.Config.MessageType>();
                            tc.EndPoints = new List<Model.Config.EndPoint>();

                            currentTransportContract = tc;
                            currentService.TransportContracts.Add(currentTransportContract);
                        }
                    }

                    // The message-type and endpoint joins multiply rows: a contract with 2 message
                    // types and 3 endpoints yields 6 rows, each message type three times, so
                    // duplicates are skipped by id.
                    if (mt != null &&
                        !currentTransportContract.MessageTypes.Any((mtype) => mtype.MessageTypeId == mt.MessageTypeId))
                    {
                        currentTransportContract.MessageTypes.Add(mt);
                    }

                    // Same de-duplication for endpoints, which in that example each appear twice.
                    if (e != null &&
                        !currentTransportContract.EndPoints.Any((epoint) => epoint.EndPointId == e.EndPointId))
                    {
                        currentTransportContract.EndPoints.Add(e);
                    }

                    return current;

                }, param: p, splitOn: "ServiceId,TransportContractId,MessageTypeId,EndPointId", commandType: System.Data.CommandType.StoredProcedure);
            }

            // Dapper's returned sequence is ignored; the grouped list is the result.
            return systems;
        }

        /// <summary>
        /// Builds the reader callbacks once per instance; the list without custom metadata is taken
        /// from the full one, not built on its own.
        /// </summary>
        private List<QueryMultiSelectData<Model.Config.System>> GetDataToFetch(bool includeCustomMetaData = false)
        {
            if (_dataToFetch == null)
            {
                // The readers are passed in result-set order after the systems: services (null
                // here, handled as MakeReadMethods decides), contracts, message types, endpoints,
                // custom metadata.
                _dataToFetch_WithCustomMetaData = MakeReadMethods<Model.Config.System, Model.Config.Service, Model.Config.TransportContract, Model.Config.MessageType, Model.Config.EndPoint, Model.Config.CustomMetaData>(
                    null,
                    TransportContractReader,
                    MessageTypeReader,
                    EndPointReader,
                    DefaultReadMethod_CustomMetaDataFilterResult);

                // Keeps the first four entries of the full list, leaving out the custom-metadata
                // reader at the end.
                _dataToFetch = _dataToFetch_WithCustomMetaData.Take(4).ToList();
            }

            if (includeCustomMetaData)
            {
                return _dataToFetch_WithCustomMetaData;
            }

            return _dataToFetch;
        }

        /// <summary>
        /// Each row holds a service id and a contract, split at TransportContractId; the contract
        /// is added to that service in every loaded system, so systems sharing a service get the
        /// same contract object.
        /// </summary>
        private void TransportContractReader(QueryMultiSelectData<Model.Config.System> tpl, Dictionary<int, Model.Config.System> iD, Dapper.SqlMapper.GridReader g)
        {
            g.Read<int, Model.Config.TransportContract, int>((serviceId, tc) =>
            {
                foreach (var sys in iD.Values)
                {
                    // Services is used without a null check, so every system in the dictionary
                    // must already have a Services collection.
                    var service = sys.Services.FirstOrDefault(ser => ser.ServiceId == serviceId);

                    if (service != null)
                    {
                        if (service.TransportContracts == null)
                        {
                            service.TransportContracts = new List<Model.Config.TransportContract>();
                        }

                        service.TransportContracts.Add(tc);
                    }
                }

                // The returned 1 is discarded; the ToList call just drains the result set before
                // the next reader runs.
                return 1;

            }, "TransportContractId", true).ToList();
        }

        /// <summary>
        /// Finds the contract by id in every service of every loaded system and adds the message
        /// type to each match, creating the list when missing.
        /// </summary>
        private void MessageTypeReader(QueryMultiSelectData<Model.Config.System> tpl, Dictionary<int, Model.Config.System> iD, Dapper.SqlMapper.GridReader g)
        {
            g.Read<int, Model.Config.MessageType, int>((transportContractId, mt) =>
            {
                foreach (var sys in iD.Values)
                {
                    if (sys.Services != null)
                    {
                        foreach (var service in sys.Services)
                        {
                            if (service.TransportContracts != null)
                            {
                                var tc = service.TransportContracts.FirstOrDefault(t => t.TransportContractId == transportContractId);

                                if (tc != null)
                                {
                                    if (tc.MessageTypes == null)
                                    {
                                        tc.MessageTypes = new List<Model.Config.MessageType>();
                                    }

                                    tc.MessageTypes.Add(mt);
                                }
                            }
                        }
                    }
                }

                return 1;

            }, "MessageTypeId", true).ToList();
        }

        /// <summary>
        /// Works like MessageTypeReader for endpoints, and also skips null services.
        /// </summary>
        private void EndPointReader(QueryMultiSelectData<Model.Config.System> tpl, Dictionary<int, Model.Config.System> iD, Dapper.SqlMapper.GridReader g)
        {

            g.Read<int, Model.Config.EndPoint, int>((transportContractId, ep) =>
            {
                foreach (var sys in iD.Values)
                {
                    if (sys.Services != null)
                    {
                        foreach (var service in sys.Services)
                        {
                            if (service != null && service.TransportContracts != null)
                            {
                                var tc = service.TransportContracts.FirstOrDefault(t => t.TransportContractId == transportContractId);

                                if (tc != null)
                                {
                                    if (tc.EndPoints == null)
                                    {
                                        tc.EndPoints = new List<Model.Config.EndPoint>();
                                    }

                                    tc.EndPoints.Add(ep);
                                }
                            }
                        }
                    }
                }
                return 1;

            }, "EndPointId", true).ToList();
        }

        /// <summary>
        /// Groups values by metadata id on each item: rows (5,10,1,"a") and (5,10,1,"b") give item
        /// 5 one metadata 10 holding two values.
        /// </summary>
        private void CustomMetaDataReader(QueryMultiSelectData<VALRITO.Libraries.Model.Config.System> data, Dictionary<int, Model.Config.System> itemDictionary, SqlMapper.GridReader grid)
        {
            grid.Read<int, int, int, string, int>((id, customMetaDataId, dataType, value) =>
            {
                // The indexer throws if a row names an item that is not in the dictionary.
                var item = itemDictionary[id];

                // CustomMetaDatas must already be non-null on each item, and each stored
                // CustomMetaDataId must have a value.
                var current = ((Model.Config.Interfaces.RepositoryItem)item).CustomMetaDatas.FirstOrDefault(c => c.CustomMetaDataId.Value == customMetaDataId);

                if (current == null)
                {
                    current = new Model.Config.CustomMetaData() {
                        CustomMetaDataId = customMetaDataId,
                        CustomValues = new List<Model.Config.CustomValue>(),
                        DataType = (Model.Config.CustomMetaDataType)dataType
                    };

                    ((Model.Config.Interfaces.RepositoryItem)item).CustomMetaDatas.Add(current);
                }

                // A new CustomValue is added for each row, so repeated values are kept.
                current.CustomValues.Add(new Model.Config.CustomValue() { Value = value});

                return 1;
            }, "CustomMetaDataId,DataType,Value", true).ToList();
        }
    }
}
