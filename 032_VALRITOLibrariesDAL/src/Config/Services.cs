/*
 * Reads and writes Service configuration records through stored procedures with Dapper, folding
 * flat joined rows into Service objects that carry their System, TransportContracts, EndPoints,
 * MessageTypes or Contracts. Insert and Update run inside a TransactionScope. Insert creates the
 * row, copies the new id onto the incoming Service, and then adds its links to integrations,
 * related services, transport contracts, custom fields, custom metadata and resources. Update
 * first loads the stored links and deletes the ones missing from the incoming Service, then
 * updates the row, then inserts the links that are new; id-based comparers decide what counts as
 * the same item. Both write paths end by re-reading the service by id, and the cached dataToFetch
 * lists give QueryMultiSelect the readers that attach nested lists from extra result sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Transactions;
using log4net;
using Dapper;
using VALRITO.Libraries.DAL.Base;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Queries.Interfaces;
using VALRITO.Libraries.Model.Queries;
using VALRITO.Libraries.Model.Config.Types;
using VALRITO.Libraries.DAL.TableTypes;
using VALRITO.Libraries.Model.Config.Comparers;
using VALRITO.Libraries.Model.Config.Interfaces;
using VALRITO.Libraries.DAL.Extensions;

namespace VALRITO.Libraries.DAL.Config
{
    public class Services : DynamicDataAccess<Service>
    {
        #region CONSTRUCTORS

        public Services(string connectionString, string currentUser)
            : base(connectionString, currentUser, ConfigItemTypes.Service)
        { }

        #endregion

        #region SELECT

        /// <summary>
        /// The shape of each returned Service depends on select.Included, because QueryRaw is
        /// passed as the mapper that turns rows into objects.
        /// </summary>
        public List<Service> Select(ItemSelect select, List<IQueryWhere> queryWhere, OrderedPagedResult limitResult)
        {
            return SelectInternal(select, queryWhere, limitResult, QueryRaw);
        }

        /// <summary>
        /// Forwards -1 for both the page size and the page number, and empty strings for the filter
        /// and the order, to the full overload.
        /// </summary>
        public IEnumerable<Service> SelectAll(bool includeDeleted)
        {
            return SelectAll(includeDeleted, -1, -1, "", "");
        }

        public IEnumerable<Service> SelectAll(bool includeDeleted = false, int numberOfItems = -1, int page = -1, string filter = "", string orderBy = "", Direction? direction = null, int? systemId = null, List<CustomMetaDataFilter> customMetaDataFilters = null, bool matchNameOnly = false)
        {
            DynamicParameters p = GetDefaultParameters(includeDeleted, numberOfItems, page, filter, orderBy);
            if (direction != null)
            {
                // The enum goes to the procedure as its integer value, the same way
                // CreateDefaultParameters sends service.Direction.
                p.Add("@direction", (int)direction, null, null, null);
            }
            if (systemId != null)
            {
                p.Add("@systemId", systemId, null, null, null);
            }
            p.AddCustomMetaDataFilters(customMetaDataFilters, "customMetaDataFilters");
            p.Add("@matchNameOnly", matchNameOnly, null, null, null);

            // The key selector calls ServiceId.Value, so a row with a null ServiceId would throw
            // InvalidOperationException instead of being grouped.
            return this.QueryMultiSelect(
                p,
                "cnfg_Services_SelectAll",
                this.GetDataToFetch(),
                serv => serv.ServiceId.Value
            );
        }

        public int CountAll(bool includeDeleted, string filter = "", Direction? direction = null, int? systemId = null, List<CustomMetaDataFilter> customMetaDataFilters = null, bool matchNameOnly = false)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@includeDeleted", includeDeleted, null, null, null);
            if (!String.IsNullOrEmpty(filter))
            {
                p.Add("@filter", filter, null, null, null);
            }
            if (direction != null)
            {
                p.Add("@direction", (int)direction, null, null, null);
            }
            if(systemId != null)
            {
                p.Add("@systemId", systemId, null, null, null);
            }
            p.AddCustomMetaDataFilters(customMetaDataFilters, "customMetaDataFilters");
            p.Add("@matchNameOnly", matchNameOnly, null, null, null);
            return Count(
                p,
                "cnfg_Services_CountAll"
            );
        }

        /// <summary>
        /// Query builds the full graph for each service here: its System, TransportContracts, and
        /// their EndPoints and MessageTypes.
        /// </summary>
        public IEnumerable<Service> SelectByMessageViewId(int messageViewId, bool includeDeleted = false)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@messageViewId", messageViewId, null, null, null);
            p.Add("@includeDeleted", includeDeleted, null, null, null);
            return Query(p, "cnfg_Services_SelectByMessageViewId");
        }

        /// <summary>
        /// QueryLight maps only the service and its System, one object per service id.
        /// </summary>
        public List<Service> SelectLightByMessageTypeId(int messageTypeId, bool includeDeleted = false)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@messageTypeId", messageTypeId, null, null, null);
            p.Add("@includeDeleted", includeDeleted, null, null, null);
            return QueryLight(p, "cnfg_Services_SelectLightByMessageTypeId");
        }

        public List<Service> SelectLightByEndPointId(int endPointId, bool includeDeleted = false)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@endPointId", endPointId, null, null, null);
            p.Add("@includeDeleted", includeDeleted, null, null, null);
            return QueryLight(p, "cnfg_Services_SelectLightByEndPointId");
        }

        public List<Service> SelectByIntegrationId(int integrationId, bool includeDeleted = false)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@integrationId", integrationId, null, null, null);
            p.Add("@includeDeleted", includeDeleted, null, null, null);
            return Query(p, "cnfg_Services_SelectByIntegrationId");
        }

        /// <summary>
        /// Uses the resource-specific readers, which fill TransportContracts, EndPoints and
        /// MessageTypes from extra result sets through one custom reader.
        /// </summary>
        public List<Service> SelectByResourceId(int resourceId, bool includeDeleted = false)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@resourceId", resourceId, null, null, null);
            p.Add("@includeDeleted", includeDeleted, null, null, null);
            return QueryMultiSelect(
                p,
                "cnfg_Services_SelectByResourceId",
                this.GetDataToFetch_ForResources(),
                serv => serv.ServiceId.Value
            );
        }

        /// <summary>
        /// Fetches all Services based on the incoming array of service ids
        /// </summary>
        /// <param name="serviceIds">List of service ids</param>
        /// <param name="includeDeleted">If deleted items also should be fetched</param>
        /// <returns></returns>
        public List<Service> SelectLightByServiceIds(List<int> serviceIds, bool includeDeleted = false)
        {
            DynamicParameters p = new DynamicParameters();
            p.AddIdTable(serviceIds, "serviceIds");
            p.Add("@includeDeleted", includeDeleted, null, null, null);
            // The whole id list goes through AddIdTable under the name serviceIds, so the
            // procedure gets it as one parameter rather than one parameter per id.
            return base.QueryLight<Service>(p, "cnfg_Services_SelectLightByServiceIds");
        }

        #endregion

        #region INSERT

        /// <summary>
        /// Creates the service and all its links as one unit. Link helpers get null as the "old"
        /// list, so every link on the incoming object is inserted, while helpers whose list on the
        /// object is null or empty do nothing.
        /// </summary>
        public Service Insert(Service service, Guid correlationId)
        {
            CustomFields customFieldsDAL = new CustomFields(connectionString, currentUser);
            CustomMetaDatas customMetaDatasDAL = new CustomMetaDatas(connectionString, currentUser);
            DynamicParameters p = CreateDefaultParameters(service, correlationId);
            Service insertedService;
            // TransactionScopeOption.Required joins an ambient transaction if there is one. If any
            // step below throws, Complete is skipped and disposing the scope rolls back the new
            // row and any links already written.
            using (TransactionScope transactionScope = new TransactionScope(TransactionScopeOption.Required))
            {
                // The insert procedure returns the new row. Its ServiceId is copied onto the
                // caller's object so that every helper below, which reads service.ServiceId,
                // writes links against the new row.
                insertedService = Query(p, "cnfg_Services_Insert").FirstOrDefault();
                service.ServiceId = insertedService.ServiceId;
                //Integrations
                InsertIntegrationsInService(service, null, correlationId);
                //Related Service
                InsertServicesRelations(service, null, null, correlationId);
                //TransportContracts and all related MessageTypes or EndPoints
                InsertOrUpdateTransportContractsInService(service, correlationId);
                //Insert all custom fields
                customFieldsDAL.WithoutTransaction_InsertOrUpdateCustomFieldsForIRepositoryItem(service, null, correlationId);
                //Insert all custom metadata
                customMetaDatasDAL.WithoutTransaction_InsertOrUpdateCustomMetaDatasForIRepositoryItem(service, null, correlationId);
                // With oldResources null, the diff is service.Resources itself. A null or empty
                // Resources list ends in DeleteOrInsertResourcesInService returning early, so
                // nothing is written.
                InsertResourcesInService(service, null, correlationId);
                transactionScope.Complete();
            }

            // Re-read after the scope so the returned object holds what the procedures stored,
            // with nested lists filled by Query, rather than the caller's input.
            return SelectById(insertedService.ServiceId.Value);
        }

        #endregion

        #region UPDATE

        /// <summary>
        /// Brings the stored links in line with the incoming Service: all deletes run before the
        /// row update and all inserts after it, inside one transaction. Items present both before
        /// and after are neither deleted nor re-inserted, because each insert helper skips items
        /// found in the old list.
        /// </summary>
        public Service Update(Service service, Guid correlationId)
        {
            //Get Old Values and compare to see which ones has to be sent as diff
            //Also have to save the old values to know what to delete if nessesary
            CustomFields customFieldsDAL = new CustomFields(connectionString, currentUser);
            CustomMetaDatas customMetaDatasDAL = new CustomMetaDatas(connectionString, currentUser);
            Integrations integrationsDAL = new Integrations(connectionString, currentUser);
            Resources resourcesDAL = new Resources(connectionString, currentUser);

            // Update sends the default fields plus the id and the deleted and active flags. The
            // insert procedure gets only the default fields.
            DynamicParameters p = CreateDefaultParameters(service, correlationId);
            p.Add("@serviceId", service.ServiceId);
            p.Add("@isDeleted", service.IsDeleted);
            p.Add("@isActive", service.IsActive);

            // Same scope rule as Insert: a throw anywhere between here and Complete undoes the
            // deletes as well as the update.
            using (TransactionScope transactionScope = new TransactionScope(TransactionScopeOption.Required))
            {
                //Always Select old values
                Service oldValues = SelectById(service.ServiceId.Value);
                // The old values are read inside the scope and include deleted links (true), so
                // the diffs below compare against every stored link row.
                List<Integration> oldIntegrations = integrationsDAL.SelectByServiceId(service.ServiceId.Value, true);
                // Relations are read twice, once across systems (false) and once within the system
                // (true), because each kind is stored and deleted with its own @withinSystem flag.
                List<Service> oldRelations = SelectServiceRelations(service, false, true);
                List<Service> oldRelationsWithinSystem = SelectServiceRelations(service, true, true);
                List<CustomField> oldCustomFields = customFieldsDAL.SelectByServiceId(service.ServiceId.Value);
                List<CustomMetaData> oldMetaDataItems = customMetaDatasDAL.SelectByServiceId(service.ServiceId.Value);
                // Resources differ from the other links: a null Resources list means "leave
                // resources unchanged", so neither the lookup nor the delete/insert runs. An empty
                // list removes them all; for example, old {4,7} and new [] gives a delete of 4 and
                // 7.
                List<Resource> oldResources = null;
                if (service.Resources != null)
                {
                    oldResources = resourcesDAL.SelectByServiceId(null, service.ServiceId.Value, -1, -1, true);
                }
                //Integrations
                DeleteIntegrationsInService(service, oldIntegrations, correlationId);
                //Related Service
                DeleteServicesRelations(service, oldRelations, oldRelationsWithinSystem, correlationId);
                //TransportContracts and all related MessageTypes or EndPoints
                DeleteTransportContractsInService(service, oldValues.TransportContracts, correlationId);
                //Delete all custom fields
                customFieldsDAL.WithoutTransaction_DeleteCustomFieldsForIRepositoryItem(service, oldCustomFields, correlationId);
                //Delete all custom metadata
                customMetaDatasDAL.WithoutTransaction_DeleteCustomMetaDatasForIRepositoryItem(service, oldMetaDataItems, correlationId);
                //Resources
                if (service.Resources != null)
                {
                    // Integrations, by contrast, are normalised from null to an empty list in
                    // DeleteIntegrationsInService, so a null Integrations list removes every
                    // stored integration link.
                    DeleteResourcesInService(service, oldResources, correlationId);
                }

                // Single throws if the procedure returns no row or more than one. That aborts the
                // scope and rolls back the deletes already made above.
                Query(p, "cnfg_Services_Update").Single();

                //Integrations
                InsertIntegrationsInService(service, oldIntegrations, correlationId);
                //Related Service
                InsertServicesRelations(service, oldRelations, oldRelationsWithinSystem, correlationId);
                //TransportContracts and all related MessageTypes or EndPoints
                InsertOrUpdateTransportContractsInService(service, correlationId);
                //Insert all custom fields
                customFieldsDAL.WithoutTransaction_InsertOrUpdateCustomFieldsForIRepositoryItem(service, oldCustomFields, correlationId);
                //Insert all custom metadata
                customMetaDatasDAL.WithoutTransaction_InsertOrUpdateCustomMetaDatasForIRepositoryItem(service, oldMetaDataItems, correlationId);

                // Guarded by the same null check as the delete step, so oldResources is non-null
                // whenever InsertResourcesInService takes the diff path here.
                if (service.Resources != null)
                {
                    InsertResourcesInService(service, oldResources, correlationId);
                }

                // Marks the transaction for commit; the actual commit happens when the scope is
                // disposed at the end of the using block.
                transactionScope.Complete();
            }

            // Like Insert, this returns a fresh read rather than the caller's object.
            return SelectById(service.ServiceId.Value);
        }

        private DynamicParameters CreateDefaultParameters(Service service, Guid correlationId)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@name", service.Name, null, null, null);
            p.Add("@description", service.Description, null, null, null);
            p.Add("@webSite", service.WebSite, null, null, null);
            p.Add("@direction", (int)service.Direction, null, null, null);
            p.Add("@systemId", service.System?.SystemId, null, null, null);
            p.Add("@domainUser", currentUser, null, null, null);
            p.Add("@correlationId", correlationId);

            return p;
        }

        public List<Service> SelectServiceRelations(Service service, bool? withinSystem, bool includeDeleted)
        {
            if (withinSystem == null)
            {
                return new List<Service>();
            }

            DynamicParameters p = new DynamicParameters();
            p.Add("@includeDeleted", includeDeleted, null, null, null);
            p.Add("@withinSystem", withinSystem, null, null, null);

            //Receive -> Send, Two Way Receive -> Two Way Send

            if (service.Direction == Direction.Receive || service.Direction == Direction.TwoWayReceive)
            {
                //Select all the send services that this service should be connected to
                p.Add("@receiveServiceId", service.ServiceId, null, null, null);
            }
            else if (service.Direction == Direction.Send || service.Direction == Direction.TwoWaySend)
            {
                //Select all the recieve service that this service should be connected to
                p.Add("@sendServiceId", service.ServiceId, null, null, null);
            }
            else
            {
                return new List<Service>();
            }

            // Query already returns a List; ToList hands back a separate copy of it.
            return Query(p, "cnfg_ServicesRelations_Select").ToList();
        }

        #endregion

        #region Delete

        /// <summary>
        /// Sends only the id, the user and the correlation id; no link helper runs here, so what
        /// happens to links is up to cnfg_Services_Delete.
        /// </summary>
        public void Delete(Service service, Guid correlationId)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@serviceId", service.ServiceId, null, null, null);
            p.Add("@domainUser", currentUser, null, null, null);
            p.Add("@correlationId", correlationId);
            Execute(p, "cnfg_Services_Delete");
        }

        #endregion

        #region RESTORE

        /// <summary>
        /// Mirrors Delete with cnfg_Services_Restore and the same three parameters.
        /// </summary>
        public void Restore(Service service, Guid correlationId)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@serviceId", service.ServiceId, null, null, null);
            p.Add("@domainUser", currentUser, null, null, null);
            p.Add("@correlationId", correlationId);
            Execute(p, "cnfg_Services_Restore");
        }

        #endregion

        #region SelectById

        /// <summary>
        /// The true argument makes any call to this member a compile-time error. A null serviceId
        /// would throw at .Value.
        /// </summary>
        [Obsolete("Use SelectById", true)]
        public Service SelectByKey(int? serviceId)
        {
            return SelectById(serviceId.Value);
        }

        /// <summary>
        /// Returns null when the procedure yields no row.
        /// </summary>
        public Service SelectById(int serviceId)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@serviceId", serviceId, null, null, null);
            return Query(p, "cnfg_Services_SelectByKey").FirstOrDefault();
        }

        /// <summary>
        /// Like SelectById, this maps the full graph and returns null when no service has that
        /// name.
        /// </summary>
        public Service SelectByName(string name)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@serviceName", name, null, null, null);
            return Query(p, "cnfg_Services_SelectByName").FirstOrDefault();
        }

        #endregion

        #region Dapper Query

        /// <summary>
        /// Reads one result set of (transportContractId, MessageType) rows, split at MessageTypeId.
        /// For each row it scans every loaded service's contracts for a matching id and appends the
        /// message type, creating the list on first use. The cost grows with rows × services ×
        /// contracts. The returned 1 is a placeholder value, and ToList forces every row through
        /// the callback before the next result set is read.
        /// </summary>
        private void MessageTypeReader(QueryMultiSelectData<Service> tpl, Dictionary<int, Service> iD, SqlMapper.GridReader g)
        {

            List<int> mtList = g.Read<int, MessageType, int>((transportContractId, mt) =>
            {
                foreach (Service item in iD.Values)
                {
                    if (item.TransportContracts != null)
                    {
                        TransportContract currentTransportContract = item.TransportContracts.FirstOrDefault(t => t.TransportContractId == transportContractId);
                        if (currentTransportContract != null)
                        {
                            if (currentTransportContract.MessageTypes == null)
                            {
                                currentTransportContract.MessageTypes = new List<MessageType>();
                            }
                            currentTransportContract.MessageTypes.Add(mt);
                        }
                    }
                }
                return 1;
            }, "MessageTypeId", true).ToList();
        }

        /// <summary>
        /// Same pattern as MessageTypeReader with four objects per row. The row is split at
        /// EndPointId, EndPointTypeId and LogAgentId, and the type and log agent are set on the
        /// endpoint before it is added to its contract.
        /// </summary>
        private void EndPointReader(QueryMultiSelectData<Service> tpl, Dictionary<int, Service> iD, SqlMapper.GridReader g)
        {
            List<int> epList = g.Read<int, EndPoint, EndPointType, LogAgent, int>((transportContractId, ep, ept, la) =>
            {
                ep.EndPointType = ept;
                ep.LogAgent = la;
                foreach (Service item in iD.Values)
                {
                    if (item != null && item.TransportContracts != null)
                    {
                        TransportContract currentTransportContract = item.TransportContracts.FirstOrDefault(t => t.TransportContractId == transportContractId);
                        if (currentTransportContract != null)
                        {
                            if (currentTransportContract.EndPoints == null)
                            {
                                currentTransportContract.EndPoints = new List<EndPoint>();
                            }
                            currentTransportContract.EndPoints.Add(ep);
                        }
                    }
                }
                return 1;
            }, "EndPointId,EndPointTypeId,LogAgentId", true).ToList();
        }

        /// <summary>
        /// Built on first use and then kept for the life of this instance, so every SelectAll on
        /// the same object reuses the same reader list.
        /// </summary>
        private List<QueryMultiSelectData<Service>> dataToFetch;

        /// <summary>
        /// Read methods needed to manually fix lists needed in inner objects
        /// </summary>
        /// <returns></returns>
        private List<QueryMultiSelectData<Service>> GetDataToFetch()
        {
            if (dataToFetch == null)
            {
                dataToFetch = MakeReadMethods<Service, Model.Config.System, TransportContract, EndPoint, MessageType, CustomMetaData>(
                    null,
                    null,
                    EndPointReader,
                    MessageTypeReader,
                    DefaultReadMethod_CustomMetaDataFilterResult<Service>
                );
            }
            return dataToFetch;
        }

        /// <summary>
        /// Cache for GetDataToFetch_ForResources, filled the same lazy way as dataToFetch.
        /// </summary>
        List<QueryMultiSelectData<Service>> dataToFetch_forResources;

        /// <summary>
        /// Read methods needed to manually fix lists needed in inner objects
        /// </summary>
        /// <returns></returns>
        private List<QueryMultiSelectData<Service>> GetDataToFetch_ForResources()
        {
            if (dataToFetch_forResources != null)
            {
                return dataToFetch_forResources;
            }
            dataToFetch_forResources = MakeReadMethods<Service, Model.Config.System, Integration, TransportContract>(
                null,
                null,
                (tpl, itemDictionary, grid) =>
                {
                    Dictionary<int, TransportContract> tcDict = new Dictionary<int, TransportContract>();
                    grid.Read<int, TransportContract, int>((serviceId, obj) =>
                    {
                        // Requires that the service id was already read into itemDictionary and
                        // that its TransportContracts list exists. Otherwise the indexer or the
                        // Add throws.
                        itemDictionary[serviceId].TransportContracts.Add(obj);
                        // Keyed on TransportContractId.Value, so each contract row must carry an
                        // id.
                        tcDict[obj.TransportContractId.Value] = obj;
                        return 1;
                    }, tpl.SplitOn).ToList();

                    //TransportContractId, EndPoint, EndPointType, LogAgent
                    grid.Read<int, EndPoint, EndPointType, LogAgent, int>((tcId, ep, ept, las) =>
                    {
                        // An endpoint row whose contract id did not appear in the first set throws
                        // KeyNotFoundException here.
                        var da = tcDict[tcId];
                        if (da.EndPoints == null)
                        {
                            da.EndPoints = new List<EndPoint>();
                        }
                        da.EndPoints.Add(ep);
                        ep.EndPointType = ept;
                        ep.LogAgent = las;
                        return 1;
                    },
                    "EndPointId,EndPointTypeId,LogAgentId").ToList();

                    //TransportContractId, MessageType
                    grid.Read<int, MessageType, int>((tcId, mt) =>
                    {
                        // The same lookup rule applies to message type rows.
                        TransportContract tc = tcDict[tcId];
                        if (tc.MessageTypes == null)
                        {
                            tc.MessageTypes = new List<MessageType>();
                        }
                        tc.MessageTypes.Add(mt);
                        return 1;
                    }, "MessageTypeId").ToList();
                }
            );

            return dataToFetch_forResources;
        }

        /// <summary>
        /// Maps SQL text in one of three ways. If every Included item is a System, each service
        /// gets its System; if every Included item is a Contract, each service gets a Contracts
        /// list; otherwise it maps plain Service objects. An empty Included list passes All and
        /// takes the System branch. Grouping only compares with the previous row, so rows of one
        /// service must be adjacent.
        /// </summary>
        private List<Service> QueryRaw(string sql, DynamicParameters p, ItemSelect select)
        {
            Service current = null;
            List<Service> services = new List<Service>();

            using (var conn = GetSqlConnection())
            {
                if (select.Included != null && select.Included.All(i => i.Type == ConfigItemTypes.System))
                {
                    // Only the first row per service is kept, and its System comes from the
                    // columns after SystemId; later rows with the same id are dropped.
                    conn.Query<Service, Model.Config.System, Service>(sql, (serv, sys) =>
                    {
                        if (current == null || current.ServiceId != serv.ServiceId)
                        {
                            serv.System = sys;
                            services.Add(serv);
                            current = serv;
                        }
                        return current;
                    }, p, null, true, "SystemId", null, CommandType.Text);
                    return services;
                }
                else if (select.Included != null && select.Included.All(i => i.Type == ConfigItemTypes.Contract))
                {
                    // Example: rows (S1,C1), (S1,C2), (S2,null) give S1 with [C1,C2] and S2 with
                    // an empty Contracts list, since a null contract is not added.
                    conn.Query<Service, Contract, Service>(sql, (s, c) =>
                    {
                        if (current == null || current.ServiceId != s.ServiceId)
                        {
                            s.Contracts = new List<Contract>();
                            services.Add(s);
                            current = s;
                        }
                        if (c != null)
                        {
                            current.Contracts.Add(c);
                        }
                        return current;
                    }, p, null, true, "ContractId", null, CommandType.Text);
                    return services;
                }
                else
                {
                    // With no join to split, each row becomes its own Service and nothing is
                    // grouped.
                    return conn.Query<Service>(sql, p, null, true, null, CommandType.Text).ToList();
                }
            }
        }

        /// <summary>
        /// Expects the procedure to return service columns followed by system columns starting at
        /// SystemId. Consecutive rows with the same ServiceId collapse into the first one.
        /// </summary>
        private List<Service> QueryLight(DynamicParameters p, string procedureName)
        {
            Service current = null;
            List<Service> services = new List<Service>();

            using (var conn = GetSqlConnection())
            {
                conn.Query<Service, Model.Config.System, Service>(procedureName, (s, sy) =>
                {
                    if (current == null || current.ServiceId != s.ServiceId)
                    {
                        s.System = sy;
                        services.Add(s);
                        current = s;
                    }
                    // The callback's return value is not used; the result comes from the services
                    // list built as a side effect.
                    return s;
                }, p, null, true, "SystemId", null, CommandType.StoredProcedure);
            }
            return services;
        }

        /// <summary>
        /// Folds the seven-way joined rows into services → contracts → endpoints and message types.
        /// The splitOn list must match the column order of the procedure's output, and rows must be
        /// sorted so that each service's rows, and each contract's rows within it, are adjacent.
        /// </summary>
        private List<Service> Query(DynamicParameters p, string procedureName)
        {
            Service current = null;
            TransportContract currentTransportContract = null;
            List<Service> services = new List<Service>();

            using (var conn = GetSqlConnection())
            {
                conn.Query<Service, Model.Config.System, TransportContract, EndPoint, EndPointType, LogAgent, MessageType, Service>(procedureName, (s, sy, tc, e, ept, las, mt) =>
                {
                    if (current == null || current.ServiceId != s.ServiceId)
                    {
                        s.TransportContracts = new List<TransportContract>();
                        s.System = sy;
                        services.Add(s);
                        current = s;
                    }
                    if (tc != null)
                    {
                        if (currentTransportContract == null || currentTransportContract.TransportContractId != tc.TransportContractId)
                        {
                            // The lists are replaced with new empty ones so that only objects met
                            // in later rows end up in them.
                            tc.MessageTypes = new List<MessageType>();
                            tc.EndPoints = new List<EndPoint>();
                            currentTransportContract = tc;
                            current.TransportContracts.Add(currentTransportContract);
                        }
                    }
                    // The joins repeat each endpoint once per message type and the reverse. For
                    // example, 2 message types and 3 endpoints give 6 rows, and the id checks keep
                    // 2 message types and 3 endpoints.
                    if (mt != null && !currentTransportContract.MessageTypes.Any(mtype => mtype.MessageTypeId == mt.MessageTypeId))
                    {
                        currentTransportContract.MessageTypes.Add(mt);
                    }
                    if (e != null && !currentTransportContract.EndPoints.Any(epoint => epoint.EndPointId == e.EndPointId))
                    {
                        // EndPointType and LogAgent come from the same row and are attached only
                        // when the endpoint is first added.
                        e.EndPointType = ept;
                        e.LogAgent = las;
                        currentTransportContract.EndPoints.Add(e);
                    }
                    return s;
                }, p, null, true, "SystemId,TransportContractId,EndPointId,EndPointTypeId,LogAgentId,MessageTypeId", null, CommandType.StoredProcedure);
            }
            return services;
        }

        #endregion

        /// <summary>
        /// A null Integrations list becomes empty, so every old integration ends up in the diff.
        /// The diff is old minus new, matched by IntegrationComparer, and each item is removed by
        /// its own procedure call. oldIntegrations must be non-null, since it is the source
        /// sequence of Except.
        /// </summary>
        private void DeleteIntegrationsInService(Service service, List<Integration> oldIntegrations, Guid correlationId)
        {
            if (service.Integrations == null)
            {
                service.Integrations = new List<Integration>();
            }
            List<Integration> diff = oldIntegrations.Except(service.Integrations, new IntegrationComparer()).ToList();
            foreach (var item in diff)
            {
                DynamicParameters p = new DynamicParameters();
                p.Add("@integrationId", item.IntegrationId, null, null, null);
                p.Add("@serviceId", service.ServiceId, null, null, null);
                p.Add("@domainUser", currentUser, null, null, null);
                p.Add("@correlationId", correlationId);
                Execute(p, "cnfg_ServicesInIntegrations_Delete");
            }
        }

        /// <summary>
        /// A null oldIntegrations list, as Insert passes, becomes empty so every listed integration
        /// is inserted. In Update, integrations already stored are skipped by the comparer check.
        /// </summary>
        private void InsertIntegrationsInService(Service service, List<Integration> oldIntegrations, Guid correlationId)
        {
            if (service.Integrations == null || service.Integrations.Count == 0)
            {
                return;
            }
            if (oldIntegrations == null)
            {
                oldIntegrations = new List<Integration>();
            }
            foreach (var item in service.Integrations)
            {
                DynamicParameters p = new DynamicParameters();
                p.Add("@integrationId", item.IntegrationId, null, null, null);
                p.Add("@serviceId", service.ServiceId, null, null, null);
                p.Add("@domainUser", currentUser, null, null, null);
                p.Add("@correlationId", correlationId);
                if (!oldIntegrations.Contains(item, new IntegrationComparer()))
                {
                    Execute(p, "cnfg_ServicesInIntegrations_Insert");
                }
            }
        }

        /// <summary>
        /// Contracts are compared by id with TransportContract_Id_Comparer. A new contract with a
        /// null id matches no old one, and an old contract missing from the list is deleted through
        /// TransportContracts, whose WithoutTransaction calls run in the caller's scope.
        /// </summary>
        private void DeleteTransportContractsInService(Service service, List<TransportContract> oldTransportContracts, Guid correlationId)
        {
            if (service.TransportContracts == null)
            {
                service.TransportContracts = new List<TransportContract>();
            }

            List<TransportContract> diff = oldTransportContracts.Except(service.TransportContracts, new Model.Config.Comparers.TransportContract_Id_Comparer()).ToList();

            var contracts = new TransportContracts(connectionString, currentUser);
            foreach (var item in diff)
            {
                contracts.WithoutTransaction_Delete(item, correlationId);
            }
        }

        /// <summary>
        /// Sets the back-reference on each contract before calling the TransportContracts DAL. A
        /// contract with an id is updated, and one without an id is inserted. Contracts that
        /// already exist are updated on every call whether or not they changed.
        /// </summary>
        private void InsertOrUpdateTransportContractsInService(Service service, Guid correlationId)
        {
            if (service.TransportContracts == null || service.TransportContracts.Count == 0)
            {
                return;
            }

            var contracts = new TransportContracts(connectionString, currentUser);
            foreach (var item in service.TransportContracts)
            {
                item.Service = service;
                if (item.TransportContractId != null)
                {
                    contracts.WithoutTransaction_Update(item, correlationId);
                }
                else
                {
                    contracts.WithoutTransaction_Insert(item, correlationId);
                }
            }
        }

        /// <summary>
        /// Picks which incoming collection corresponds to each stored relation list. For Receive
        /// and TwoWayReceive, cross-system relations are the inbound list and within-system ones
        /// the outbound list; for Send and TwoWaySend it is the reverse. Other directions compare
        /// against empty lists, and SelectServiceRelations gives them empty old lists too, so their
        /// diffs are empty. The chosen collections must be non-null, because Except rejects a null
        /// second sequence.
        /// </summary>
        private void DeleteServicesRelations(Service service, List<Service> oldServiceRelations, List<Service> oldServiceRelationsWithinSystem, Guid correlationId)
        {
            //Receive -> Send, Two Way Receive -> Two Way Send
            ICollection<Service> ServiceRelationsWithinSystem;
            ICollection<Service> ServiceRelations;
            if (service.Direction == Direction.Receive || service.Direction == Direction.TwoWayReceive)
            {
                ServiceRelations = service.ServiceRelationsInbound;
                ServiceRelationsWithinSystem = service.ServiceRelationsOutbound;
            }
            else if (service.Direction == Direction.Send || service.Direction == Direction.TwoWaySend)
            {
                ServiceRelations = service.ServiceRelationsOutbound;
                ServiceRelationsWithinSystem = service.ServiceRelationsInbound;
            }
            else
            {
                ServiceRelations = new List<Service>();
                ServiceRelationsWithinSystem = new List<Service>();
            }

            List<Service> diff = oldServiceRelations.Except(ServiceRelations, new Service_Id_Comparer()).ToList();
            DeleteServiceRelationsInList(service, false, diff, correlationId);

            List<Service> diffInSys = oldServiceRelationsWithinSystem.Except(ServiceRelationsWithinSystem, new Service_Id_Comparer()).ToList();
            DeleteServiceRelationsInList(service, true, diffInSys, correlationId);
        }

        /// <summary>
        /// Orders the pair the same way the insert stores it: a send-type service is the sender,
        /// and a receive-type service is the receiver. Any other direction throws, but only when
        /// the list is non-empty.
        /// </summary>
        private void DeleteServiceRelationsInList(Service service, bool withinSystem, List<Service> serviceRelationsToDelete, Guid correlationId)
        {
            foreach (var item in serviceRelationsToDelete)
            {
                int? sendS;
                int? recieveS;

                if (service.Direction == Direction.Send || service.Direction == Direction.TwoWaySend)
                {
                    sendS = service.ServiceId;
                    recieveS = item.ServiceId;
                }
                else if (service.Direction == Direction.Receive || service.Direction == Direction.TwoWayReceive)
                {
                    sendS = item.ServiceId;
                    recieveS = service.ServiceId;
                }
                else
                {
                    throw new Exception("Direction must be send or receive to be able to connect services");
                }

                DynamicParameters p = new DynamicParameters();
                p.Add("@sendServiceId", sendS, null, null, null);
                p.Add("@receiveServiceId", recieveS, null, null, null);
                p.Add("@withinSystem", withinSystem, null, null, null);
                p.Add("@domainUser", currentUser, null, null, null);
                p.Add("@correlationId", correlationId);
                Execute(p, "cnfg_ServicesRelations_Delete");
            }
        }

        /// <summary>
        /// Chooses collections by the IsOutboundWithinSystem and IsInboundWithinSystem flags rather
        /// than by Direction, in the same pairing as DeleteServicesRelations. When neither flag is
        /// true, any relation on the service throws, and a service with no relations returns
        /// without writing.
        /// </summary>
        private void InsertServicesRelations(Service service, List<Service> oldServiceRelations, List<Service> oldServiceRelationsWithinSystem, Guid correlationId)
        {
            //Receive -> Send, Two Way Receive -> Two Way Send
            ICollection<Service> ServiceRelationsWithinSystem;
            ICollection<Service> ServiceRelations;
            if (service.IsOutboundWithinSystem == true)
            {
                ServiceRelations = service.ServiceRelationsInbound;
                ServiceRelationsWithinSystem = service.ServiceRelationsOutbound;
            }
            else if (service.IsInboundWithinSystem == true)
            {
                ServiceRelations = service.ServiceRelationsOutbound;
                ServiceRelationsWithinSystem = service.ServiceRelationsInbound;
            }
            else
            {
                if ((service.ServiceRelationsInbound != null && service.ServiceRelationsInbound.Count > 0) || (service.ServiceRelationsOutbound != null && service.ServiceRelationsOutbound.Count > 0))
                {
                    throw new Exception("A Service with direction Unknown or None can't have any relations to other services");
                }
                else
                {
                    return;
                }
            }

            service.TestServiceRelations();

            // Passed by ref so a null old list, as Insert passes, becomes an empty list in the
            // caller's variable.
            InsertServiceRelationsInList(service, false, ServiceRelations, ref oldServiceRelations, correlationId);
            InsertServiceRelationsInList(service, true, ServiceRelationsWithinSystem, ref oldServiceRelationsWithinSystem, correlationId);
        }

        /// <summary>
        /// Wraps Service.CanConnectTo and logs an error naming the allowed direction pairs, which
        /// differ between cross-system and within-system links, before returning false. It is
        /// static so it can use only the static log.
        /// </summary>
        private static bool CanConnectTo(Service source, Service target, bool withinSystem)
        {
            if (!source.CanConnectTo(target))
            {
                if (!withinSystem)
                {
                    //Receive -> Send, Two Way Receive -> Two Way Send
                    string errorMessage = string.Format("Repository binding can not connect service direction {0} with {1}. Only Send to Receive or Two Way Send to Two Way Receive is allowed!", source.Direction, target.Direction);
                    log.Error(errorMessage);
                }
                else
                {
                    string errorMessage = string.Format("Repository binding can not connect service direction {0} with {1} in the same system. Only Receive/Two Way Receive to Send/Two Way Send is allowed!", source.Direction, target.Direction);
                    log.Error(errorMessage);
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Turns each related service into an ordered (send, receive) pair. Across systems, Send
        /// links only to Receive and TwoWaySend only to TwoWayReceive. Within a system, a Receive
        /// or TwoWayReceive service links to a Send or TwoWaySend one. For example, a Send service
        /// with IsOutboundWithinSystem false and a Receive item gives sendS = service and recieveS
        /// = item.
        /// </summary>
        private void InsertServiceRelationsInList(Service service, bool withinSystem, ICollection<Service> serviceRelations, ref List<Service> oldServiceRelations, Guid correlationId)
        {
            if (serviceRelations == null || serviceRelations.Count == 0)
            {
                return;
            }
            if (oldServiceRelations == null)
            {
                oldServiceRelations = new List<Service>();
            }
            foreach (var item in serviceRelations)
            {
                int? sendS = null;
                int? recieveS = null;

                // Across systems only Send to Receive and TwoWaySend to TwoWayReceive are allowed.
                // Within a system a receive-type service links to a send-type one.
                if (!withinSystem)
                {
                    // The branch is chosen by which flag is false, so a service whose flags are
                    // both null or both true matches neither branch, leaves the ids null, and is
                    // rejected further down.
                    if (service.IsOutboundWithinSystem == false)
                    {
                        if ((service.Direction == Model.Config.Direction.Send && item.Direction == Model.Config.Direction.Receive) || (service.Direction == Model.Config.Direction.TwoWaySend && item.Direction == Model.Config.Direction.TwoWayReceive))
                        {
                            sendS = service.ServiceId;
                            recieveS = item.ServiceId;
                        }
                        else
                        {
                            throw new Exception(string.Format("Service relation can not be setup in this way. Should be (Send -> Receive || Two Way Send -> Two Way Receive). Source Service {0} has direction {1} and target Service {2} has direction {3}", service.Name, service.Direction, item.Name, item.Direction));
                        }
                    }
                    else if (service.IsInboundWithinSystem == false)
                    {
                        if ((item.Direction == Model.Config.Direction.Send && service.Direction == Model.Config.Direction.Receive) || (item.Direction == Model.Config.Direction.TwoWaySend && service.Direction == Model.Config.Direction.TwoWayReceive))
                        {
                            sendS = item.ServiceId;
                            recieveS = service.ServiceId;
                        }
                        else
                        {
                            throw new Exception(string.Format("Service relation can not be setup in this way. Should be (Send -> Receive || Two Way Send -> Two Way Receive). Source Service {0} has direction {1} and target Service {2} has direction {3}", item.Name, item.Direction, service.Name, service.Direction));
                        }
                    }
                }
                else //withinSystem
                {
                    if (service.IsOutboundWithinSystem == true)
                    {
                        // Within a system, a receiving service that flows outward is stored as the
                        // receiver, with the related send-type item as the sender.
                        if ((service.Direction == Model.Config.Direction.Receive || service.Direction == Model.Config.Direction.TwoWayReceive) && (item.Direction == Model.Config.Direction.Send || item.Direction == Model.Config.Direction.TwoWaySend))
                        {
                            sendS = item.ServiceId;
                            recieveS = service.ServiceId;
                        }
                        else
                        {
                            throw new Exception(string.Format("Service relation can not be setup in this way. Should be (Receive or Two Way Receive -> Send or Two Way Send). Source Service {0} has direction {1} and target Service {2} has direction {3}", service.Name, service.Direction, item.Name, item.Direction));
                        }
                    }
                    else if (service.IsInboundWithinSystem == true)
                    {
                        if ((item.Direction == Model.Config.Direction.Receive || item.Direction == Model.Config.Direction.TwoWayReceive) && (service.Direction == Model.Config.Direction.Send || service.Direction == Model.Config.Direction.TwoWaySend))
                        {
                            sendS = service.ServiceId;
                            recieveS = item.ServiceId;
                        }
                        else
                        {
                            throw new Exception(string.Format("Service relation can not be setup in this way. Should be (Receive or Two Way Receive -> Send or Two Way Send). Source Service {0} has direction {1} and target Service {2} has direction {3}", item.Name, item.Direction, service.Name, service.Direction));
                        }
                    }
                }
                // Catches flag combinations that matched no branch above, and items whose
                // ServiceId is null.
                if (sendS == null || recieveS == null)
                {
                    throw new Exception("Direction for related services can not be setup in this way!");
                }
                DynamicParameters p = new DynamicParameters();
                p.Add("@sendServiceId", sendS, null, null, null);
                p.Add("@receiveServiceId", recieveS, null, null, null);
                p.Add("@withinSystem", withinSystem, null, null, null);
                p.Add("@domainUser", currentUser, null, null, null);
                p.Add("@correlationId", correlationId);
                // Relations already stored are matched by id and skipped, so an Update leaves
                // unchanged relations alone.
                if (!oldServiceRelations.Contains(item, new Service_Id_Comparer()))
                {
                    Execute(p, "cnfg_ServicesRelations_Insert");
                }
            }
        }

        /// <summary>
        /// Shared by the resource delete and insert paths; the procedure name decides which one
        /// runs. A null or empty diff writes nothing. Each resource must have an id, because
        /// ResourceId.Value is read.
        /// </summary>
        private void DeleteOrInsertResourcesInService(string procedure, int serviceId, List<Resource> diff, Guid correlationId)
        {
            if (diff == null || diff.Count == 0)
            {
                return;
            }
            foreach (var item in diff)
            {
                DynamicParameters p = new DynamicParameters();
                p.Add("@resourceId", item.ResourceId.Value, null, null, null);
                p.Add("@serviceId", serviceId, null, null, null);
                p.Add("@domainUser", currentUser, null, null, null);
                p.Add("@correlationId", correlationId);
                Execute(p, procedure);
            }
        }

        /// <summary>
        /// Deletes the stored resources that are not in the new list, matched by
        /// Resource_Id_Comparer. Update calls this only with Resources non-null, so the diff branch
        /// runs. The Select cast turns the Except result back into a List&lt;Resource&gt;.
        /// </summary>
        private void DeleteResourcesInService(Service service, List<Resource> oldResources, Guid correlationId)
        {
            List<Resource> diff = oldResources;
            if (service.Resources != null)
            {
                var comparer = new Resource_Id_Comparer();
                diff = oldResources.Except(service.Resources, comparer).Select(r => (Resource)r).ToList();
            }
            DeleteOrInsertResourcesInService("cnfg_ResourcesInServices_Delete", service.ServiceId.Value, diff, correlationId);
        }

        /// <summary>
        /// With no old list, as in Insert, every new resource is inserted. Otherwise only the new
        /// ones are: old {1,2} and new {2,3} insert 3 here, while the delete step removes 1 and
        /// leaves 2 untouched.
        /// </summary>
        private void InsertResourcesInService(Service service, List<Resource> oldResources, Guid correlationId)
        {
            List<Resource> diff = service.Resources;
            if (oldResources != null)
            {
                var comparer = new Resource_Id_Comparer();
                diff = service.Resources.Except(oldResources, comparer).Select(r => (Resource)r).ToList();
            }
            DeleteOrInsertResourcesInService("cnfg_ResourcesInServices_Insert", service.ServiceId.Value, diff, correlationId);
        }

        /// <summary>
        /// Static so the static CanConnectTo can log; the logger is shared by every instance under
        /// the name "DAL Services".
        /// </summary>
        internal static readonly ILog log = LogManager.GetLogger("DAL Services");
    }
}
