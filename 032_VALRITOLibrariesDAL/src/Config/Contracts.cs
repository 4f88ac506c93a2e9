/*
 * Reads and writes contract records in SQL Server through Dapper, mostly via stored procedures.
 * Read paths fold multi-mapped joined rows into one contract per id, either fully (system,
 * service, transport contract with endpoints and message types, integrations) or lightly (system
 * only). Another path uses per-result-set reader callbacks that are built once and cached. Insert
 * and Update run inside one TransactionScope and reconcile integration links, resource links,
 * custom fields and custom metadata by diffing the incoming contract against what is stored. The
 * contract id must be known before any link rows are written.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Transactions;
using Dapper;
using VALRITO.Libraries.DAL.Base;
using static VALRITO.Libraries.DAL.Base.DataAccess;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Config.Comparers;
using VALRITO.Libraries.Model.Config.Types;
using VALRITO.Libraries.Model.Config.Interfaces;
using VALRITO.Libraries.DAL.TableTypes;
using VALRITO.Libraries.Common.Sql.DAL.Dapper;
using Microsoft.Data.SqlClient;
using VALRITO.Libraries.Model.Queries.Interfaces;
using VALRITO.Libraries.Model.Queries;
namespace VALRITO.Libraries.DAL.Config
{
    public class Contracts : DynamicDataAccess<Contract>
    {
        #region arrange

        /// <summary>
        /// Reader descriptors for the multi-result-set SelectAll path, built on the first call to
        /// GetDataToFetch and reused by every later SelectAll on this instance.
        /// </summary>
        List<QueryMultiSelectData<Contract>> _dataToFetch;

        #endregion

        #region construct

        public Contracts(string connectionString, string currentUser)
            : base(connectionString, currentUser, ConfigItemTypes.Contract)
        { }

        #endregion

        /// <summary>
        /// Hands query building to the base SelectInternal and supplies QueryRaw as the callback
        /// that runs the generated SQL text and maps its rows.
        /// </summary>
        public List<Contract> Select(ItemSelect select,
            List<IQueryWhere> queryWhere, OrderedPagedResult limitResult)
        {
            return SelectInternal(select, queryWhere, limitResult, QueryRaw);
        }

        /// <summary>
        /// Runs SQL text with no command type, so Dapper treats it as text rather than a procedure
        /// name. Service rows are attached only when the include list is non-empty and every entry
        /// is a Service; otherwise plain contract columns are mapped. Folding compares each row
        /// with the previous contract only, so a contract's rows must be adjacent. For example,
        /// rows (C1,S1),(C1,S1),(C2,S2) give two contracts, but rows C1,C2,C1 would give three
        /// entries.
        /// </summary>
        List<Contract> QueryRaw(string sql, DynamicParameters p, ItemSelect select)
        {
            Contract current = null;
            List<VALRITO.Libraries.Model.Config.Contract> contracts = new List<VALRITO.Libraries.Model.Config.Contract>();
            using (SqlConnection con = GetSqlConnection())
            {
                if (select.Included != null && select.Included.Any() && select.Included.All(i => i.Type == ConfigItemTypes.Service))
                {
                    var ss = select.Included.First();
                    // A non-null but empty nested include list also satisfies All, so it throws
                    // here too.
                    if (ss.Included != null && ss.Included.All(i => i.Type == ConfigItemTypes.TransportContract)) {
                        throw new NotImplementedException("Transport Contracts include is not implemented");
                    }
                    // The mapped sequence Query returns is discarded; the result is built in the
                    // captured contracts list, with the service taken from the first row of each
                    // contract.
                    con.Query<Contract, Service, Contract>(sql, (c,ser) => {
                        if (current == null || current.ContractId != c.ContractId)
                        {
                            c.Service = ser;
                            contracts.Add(c);
                            current = c;
                        }
                        return current;
                    }, p, splitOn: "ServiceId");
                }
                else {
                    // Returning inside the using block still disposes the connection before the
                    // caller gets the list.
                    return con.Query<Contract>(sql, p).ToList();    
                }
                
            }
            return contracts;
        }

        /// <summary>
        /// Shorthand that keeps only the deleted-flag choice and passes -1 for the item count, so
        /// no paging limit is applied.
        /// </summary>
        public List<Contract> SelectAll(bool includeDeleted)
        {
            //numberOfItems -1 means all results should be returned 
            return SelectAll(includeDeleted, -1);
        }

        /// <summary>
        /// Optional ids are added only when they have a value, so an absent id leaves that
        /// procedure parameter out entirely. Rows are read through QueryMultiSelect with the cached
        /// reader list, and each contract is keyed by its ContractId. That key uses .Value, so a
        /// row without an id throws InvalidOperationException.
        /// </summary>
        public List<Contract> SelectAll(
            bool includeDeleted = false,
            int numberOfItems = -1,
            int page = -1,
            string filter = "",
            string orderBy = "",
            int? systemId = null,
            int? serviceId = null,
            int? transportContractId = null,
            List<CustomMetaDataFilter> customMetaDataFilters = null)
        {
            DynamicParameters arguments = GetDefaultParameters(includeDeleted, numberOfItems, page, filter, orderBy);
            // Custom metadata filters go in as a table-typed parameter named
            // customMetaDataFilters, alongside the paging and filter values from
            // GetDefaultParameters.
            CustomMetaDataFilterTableType.AddCustomMetaDataFilters(arguments, customMetaDataFilters, "customMetaDataFilters");
            if (systemId.HasValue)
            {
                arguments.Add("@systemId", systemId.Value);
            }
            if (serviceId.HasValue)
            {
                arguments.Add("@serviceId", serviceId.Value);
            }
            if (transportContractId.HasValue)
            {
                arguments.Add("@transportContractId", transportContractId.Value);
            }

            return QueryMultiSelect<Contract>(arguments, "cnfg_Contracts_SelectAll", GetDataToFetch(), (c) => c.ContractId.Value);
        }

        /// <summary>
        /// The three SelectLight methods differ only in the parameter name and procedure. They go
        /// through QueryLight, so each returned contract carries its System and nothing else
        /// joined.
        /// </summary>
        public List<Contract> SelectLightByServiceId(int serviceId)
        {
            DynamicParameters arguments = new DynamicParameters();
            arguments.Add("@serviceId", serviceId);
            return QueryLight(arguments, "cnfg_Contracts_SelectLightByServiceId");
        }

        public List<Contract> SelectLightBySystemId(int systemId)
        {
            DynamicParameters arguments = new DynamicParameters();
            arguments.Add("@systemId", systemId);
            return QueryLight(arguments, "cnfg_Contracts_SelectLightBySystemId");
        }

        public List<Contract> SelectLightByIntegrationId(int integrationId)
        {
            DynamicParameters arguments = new DynamicParameters();
            arguments.Add("@integrationId", integrationId);
            return QueryLight(arguments, "cnfg_Contracts_SelectLightByIntegrationId");
        }

        /// <summary>
        /// The true flag makes any call a compile error. The body would throw
        /// InvalidOperationException on a null id.
        /// </summary>
        [Obsolete("Use SelectById", true)]
        public Contract SelectByKey(int? contractId)
        {
            return SelectById(contractId.Value);
        }

        /// <summary>
        /// Uses the full multi-mapped Query, so the contract comes back with its system, service,
        /// transport contract, endpoints, message types and integrations. FirstOrDefault yields
        /// null when the procedure returns no row.
        /// </summary>
        public Contract SelectById(int contractId)
        {
            DynamicParameters arguments = new DynamicParameters();
            arguments.Add("@contractId", contractId);
            return Query(arguments, "cnfg_Contracts_SelectByKey").FirstOrDefault();
        }

        /// <summary>
        /// Returns the first contract the name procedure yields, or null when there is none.
        /// </summary>
        public Contract SelectByName(string name)
        {
            DynamicParameters arguments = new DynamicParameters();
            arguments.Add("@contractName", name);
            return Query(arguments, "cnfg_Contracts_SelectByName").FirstOrDefault();
        }

        /// <summary>
        /// The order inside the transaction matters. The transport contract is inserted first
        /// because the contract row needs its id. The new contract id is then copied onto the input
        /// object, because every link helper reads contract.ContractId. Null old lists mean every
        /// incoming integration and resource counts as new. An exception before Complete leaves the
        /// scope uncommitted, so disposal rolls back all of these writes together.
        /// </summary>
        public Contract Insert(Contract contract, Guid correlationId)
        {
            TransportContracts transportContractsDA = new TransportContracts(connectionString, currentUser);
            CustomFields customFieldsDA = new CustomFields(connectionString, currentUser);
            CustomMetaDatas customMetaDatasDA = new CustomMetaDatas(connectionString, currentUser);

            DynamicParameters arguments = CreateDefaultParameters(contract, correlationId);

            Contract result;
            VALRITO.Libraries.Model.Config.TransportContract newTransportContract;

            using (TransactionScope ts = new TransactionScope(TransactionScopeOption.Required))
            {
                // Uses the WithoutTransaction variant so the insert joins this ambient scope.
                newTransportContract = transportContractsDA.WithoutTransaction_Insert(contract.TransportContract, correlationId);

                arguments.Add("@transportContractId", newTransportContract.TransportContractId);

                // Single throws unless the insert procedure returns exactly one row.
                result = Query(arguments, "cnfg_Contracts_Insert").Single();

                contract.ContractId = result.ContractId;

                InsertIntegrationsInContract(contract, null, correlationId);

                customFieldsDA.WithoutTransaction_InsertOrUpdateCustomFieldsForIRepositoryItem(contract, null, correlationId);
                customMetaDatasDA.WithoutTransaction_InsertOrUpdateCustomMetaDatasForIRepositoryItem(contract, null, correlationId);

                InsertResourcesInContract(contract, null, correlationId);

                ts.Complete();
            }
            // Re-reads after the scope commits, so the caller gets the stored contract with its
            // joined data rather than the input object.
            return SelectById(result.ContractId.Value);
        }

        /// <summary>
        /// Loads the stored links inside the transaction, removes the ones missing from the input,
        /// updates the contract row, and then inserts the new ones. Integrations and resources
        /// treat null differently. A null Integrations list deletes every stored integration link.
        /// A null Resources list leaves oldResources null, so resource links are neither deleted
        /// nor inserted. The input object is returned as is, without a reload.
        /// </summary>
        public Contract Update(Contract contract, Guid correlationId)
        {
            Integrations integrationsDA = new Integrations(connectionString, currentUser);
            TransportContracts transportContractsDA = new TransportContracts(connectionString, currentUser);
            CustomFields customFieldsDA = new CustomFields(connectionString, currentUser);
            CustomMetaDatas customMetaDatasDA = new CustomMetaDatas(connectionString, currentUser);
            Resources resourcesDA = new Resources(connectionString, currentUser);

            // The Update procedure receives the shared fields plus id, active and deleted flags,
            // but no transportContractId. The transport contract is updated separately below.
            DynamicParameters arguments = CreateDefaultParameters(contract, correlationId);

            arguments.Add("@contractId", contract.ContractId);
            arguments.Add("@isActive", contract.IsActive);
            arguments.Add("@isDeleted", contract.IsDeleted);

            using (TransactionScope ts = new TransactionScope(TransactionScopeOption.Required))
            {
                var oldCustomFields = customFieldsDA.SelectByContractId(contract.ContractId.Value);
                var oldCustomMetaDatas = customMetaDatasDA.SelectByContractId(contract.ContractId.Value);
                var oldIntegrations = integrationsDA.SelectByContractId(contract.ContractId.Value, true);
                // Stays null when the input has no resource list, which turns both resource
                // helpers into no-ops.
                List<Resource> oldResources = null;
                if (contract.Resources != null)
                {
                    oldResources = resourcesDA.SelectByContractId(null, contract.ContractId.Value, -1, -1, true);
                }

                // Integrations Update - delete and insert as necessary

                DeleteIntegrationsInContract(contract, oldIntegrations, correlationId);

                // CustomFields Update - delete or insert as necessary
                customFieldsDA.WithoutTransaction_DeleteCustomFieldsForIRepositoryItem(contract, oldCustomFields, correlationId);

                // CustomMetaDatas Update - delete or insert as necessary
                customMetaDatasDA.WithoutTransaction_DeleteCustomMetaDatasForIRepositoryItem(contract, oldCustomMetaDatas, correlationId);

                // Resources Update - delete or insert as necessary
                DeleteResourcesInContract(contract, oldResources, correlationId);

                // The returned row, if any, is ignored; only the side effect is needed.
                Query(arguments, "cnfg_Contracts_Update")
                   .FirstOrDefault();


                // Passing the old list means only integrations not already linked, compared by id,
                // get inserted.
                InsertIntegrationsInContract(contract, oldIntegrations, correlationId);

                transportContractsDA.WithoutTransaction_Update(contract.TransportContract, correlationId);

                // Receives the old values read at the start of the scope, so it can tell inserts
                // from updates.
                customFieldsDA.WithoutTransaction_InsertOrUpdateCustomFieldsForIRepositoryItem(contract, oldCustomFields, correlationId);
                customMetaDatasDA.WithoutTransaction_InsertOrUpdateCustomMetaDatasForIRepositoryItem(contract, oldCustomMetaDatas, correlationId);
                if (contract.Resources != null)
                {
                    InsertResourcesInContract(contract, oldResources, correlationId);
                }

                ts.Complete();
            }
            return contract;
        }

        /// <summary>
        /// Builds the fields common to Insert and Update. System and service ids become null
        /// through ?. when the navigation property is absent, so the procedure receives a null id
        /// rather than the call throwing.
        /// </summary>
        DynamicParameters CreateDefaultParameters(Contract contract, Guid correlationId)
        {
            DynamicParameters arguments = new DynamicParameters();
            arguments.Add("@name", contract.Name);
            arguments.Add("@description", contract.Description);
            arguments.Add("@webSite", contract.WebSite);
            arguments.Add("@systemId", contract.System?.SystemId);
            arguments.Add("@serviceId", contract.Service?.ServiceId);
            arguments.Add("@domainUser", currentUser);
            arguments.Add("@correlationId", correlationId);
            return arguments;
        }

        /// <summary>
        /// Sends only the id, the current user and the correlation id. What Delete changes in the
        /// row is decided by cnfg_Contracts_Delete.
        /// </summary>
        public void Delete(Contract contract, Guid correlationId)
        {
            DynamicParameters arguments = new DynamicParameters();
            arguments.Add("@contractId", contract.ContractId);
            arguments.Add("@domainUser", currentUser);
            arguments.Add("@correlationId", correlationId);

            Execute(arguments, "cnfg_Contracts_Delete");
        }

        /// <summary>
        /// Mirror of Delete using the restore procedure, with the same three parameters.
        /// </summary>
        public void Restore(Contract contract, Guid correlationId)
        {
            DynamicParameters arguments = new DynamicParameters();
            arguments.Add("@contractId", contract.ContractId);
            arguments.Add("@domainUser", currentUser);
            arguments.Add("@correlationId", correlationId);

            Execute(arguments, "cnfg_Contracts_Restore");
        }

        /// <summary>
        /// Builds its parameters by hand rather than through GetDefaultParameters, so no paging
        /// values are sent. An empty or null filter is left out, not sent as an empty string.
        /// </summary>
        public int CountAll(
            bool includeDeleted,
            string filter = "",
            int? systemId = null,
            int? serviceId = null,
            int? transportContractId = null,
            List<CustomMetaDataFilter> customMetaDataFilters = null)
        {
            DynamicParameters arguments = new DynamicParameters();
            arguments.Add("@includeDeleted", includeDeleted);
            if (!String.IsNullOrEmpty(filter))
            {
                arguments.Add("@filter", filter);
            }
            if (systemId.HasValue)
            {
                arguments.Add("@systemId", systemId.Value);
            }
            if (serviceId.HasValue)
            {
                arguments.Add("@serviceId", serviceId.Value);
            }
            if (transportContractId.HasValue)
            {
                arguments.Add("@transportContractId", transportContractId.Value);
            }
            CustomMetaDataFilterTableType.AddCustomMetaDataFilters(arguments, customMetaDataFilters, "customMetaDataFilters");

            return Count(arguments, "cnfg_Contracts_CountAll");
        }

        /// <summary>
        /// Deletes the links whose integration ids are stored but missing from the input. For
        /// example, stored {1,2,3} and incoming {2,4} delete 1 and 3. When the input list is null,
        /// every stored link is deleted. oldIntegrations must be non-null, because both Except and
        /// the foreach need a list.
        /// </summary>
        void DeleteIntegrationsInContract(Contract contract, List<Integration> oldIntegrations, Guid correlationId)
        {
            IEnumerable<Integration> diff;
            if (contract.Integrations != null)
            {
                // ToList materialises the difference before any delete runs.
                diff = oldIntegrations.Except(contract.Integrations, new Integration_Id_Comparer()).ToList();
            }
            else
            {
                diff = oldIntegrations;
            }
            foreach (var d in diff)
            {
                DynamicParameters arguments = new DynamicParameters();
                arguments.Add("@contractId", contract.ContractId.Value);
                arguments.Add("@integrationId", d.IntegrationId.Value);
                arguments.Add("@domainUser", currentUser);
                arguments.Add("@correlationId", correlationId);

                Execute(arguments, "cnfg_ContractsInIntegrations_Delete");
            }
        }

        /// <summary>
        /// Inserts a link for each incoming integration whose id is not already stored. With stored
        /// {1,2,3} and incoming {2,4}, only 4 is inserted. A null or empty input list inserts
        /// nothing, and a null old list, as on Insert, makes every incoming integration new.
        /// </summary>
        void InsertIntegrationsInContract(Contract contract, List<Integration> oldIntegrations, Guid correlationId)
        {
            if (contract.Integrations == null || contract.Integrations.Count == 0)
            {
                return;
            }
            if (oldIntegrations == null)
            {
                oldIntegrations = new List<Integration>();
            }
            foreach (var n in contract.Integrations)
            {
                // Compared by id through Integration_Id_Comparer, so a differently populated
                // instance with the same id still counts as existing.
                if (!oldIntegrations.Contains(n, new Integration_Id_Comparer()))
                {
                    DynamicParameters arguments = new DynamicParameters();
                    arguments.Add("@contractId", contract.ContractId);
                    arguments.Add("@integrationId", n.IntegrationId);
                    arguments.Add("@domainUser", currentUser);
                    arguments.Add("@correlationId", correlationId);

                    Execute(arguments, "cnfg_ContractsInIntegrations_Insert");
                }
            }
        }

        /// <summary>
        /// Maps each row as a contract plus its System, splitting at SystemId. As in QueryRaw, a
        /// contract is added only when its id differs from the previous row, so rows for one
        /// contract must be adjacent. The callback's return value is discarded; the list is built
        /// in the closure.
        /// </summary>
        List<Contract> QueryLight(DynamicParameters p, string procedureName)
        {
            Contract current = null;
            List<VALRITO.Libraries.Model.Config.Contract> contract = new List<VALRITO.Libraries.Model.Config.Contract>();
            using (SqlConnection con = GetSqlConnection())
            {
                con.Query<Contract, VALRITO.Libraries.Model.Config.System, Contract>(procedureName, (c, sy) =>
                {
                    if (current == null || current.ContractId != c.ContractId)
                    {
                        c.System = sy;
                        contract.Add(c);
                        current = c;
                    }
                    return c;
                }, p, commandType: System.Data.CommandType.StoredProcedure, splitOn: "SystemId");
            }
            return contract;
        }

        /// <summary>
        /// Goes through the full Query mapping, so each contract arrives with all of its joined
        /// children.
        /// </summary>
        public List<Contract> SelectByIntegrationId(int integrationId, bool includeDeleted)
        {
            DynamicParameters arguments = new DynamicParameters();
            arguments.Add("@integrationId", integrationId);
            arguments.Add("@includeDeleted", includeDeleted);

            return Query(arguments, "cnfg_Contracts_SelectByIntegrationId");
        }

        /// <summary>
        /// Each row is one contract joined with at most one endpoint, message type and integration.
        /// A contract therefore repeats across rows, and its child lists are built up row by row.
        /// For example, a contract with 2 endpoints and 3 message types can arrive as 6 rows, and
        /// the id checks below keep 2 and 3. The transport contract must be present on the first
        /// row of each contract, because its lists are set without a null check.
        /// </summary>
        List<Contract> Query(DynamicParameters p, string procedureName)
        {
            Contract current = null;
            List<VALRITO.Libraries.Model.Config.Contract> contracts = new List<VALRITO.Libraries.Model.Config.Contract>();
            using (SqlConnection con = GetSqlConnection())
            {
                con.Query<Contract, VALRITO.Libraries.Model.Config.System, Service, VALRITO.Libraries.Model.Config.TransportContract, VALRITO.Libraries.Model.Config.EndPoint, VALRITO.Libraries.Model.Config.EndPointType, VALRITO.Libraries.Model.Config.LogAgent, VALRITO.Libraries.Model.Config.MessageType, VALRITO.Libraries.Model.Config.Integration, Contract>(procedureName, (c, sy, se, tc, e, ept, las, mt, i) =>
                {
                    // Only adjacent rows are folded, so the procedure must return each contract's
                    // rows together.
                    if (current == null || current.ContractId != c.ContractId)
                    {
                        c.System = sy;
                        c.Service = se;
                        c.Integrations = new List<Integration>();
                        tc.EndPoints = new List<EndPoint>();
                        tc.MessageTypes = new List<MessageType>();
                        c.TransportContract = tc;

                        contracts.Add(c);
                        current = c;
                    }
                    // An endpoint's type and log agent are taken from the row on which that
                    // endpoint first appears; later duplicates are skipped by id.
                    if (e != null && !current.TransportContract.EndPoints.Any(ep => ep.EndPointId == e.EndPointId))
                    {
                        e.EndPointType = ept;
                        e.LogAgent = las;
                        current.TransportContract.EndPoints.Add(e);
                    }
                    if (mt != null && !current.TransportContract.MessageTypes.Any(m => m.MessageTypeId == mt.MessageTypeId))
                    {
                        current.TransportContract.MessageTypes.Add(mt);
                    }
                    if (i != null && !current.Integrations.Any(inte => inte.IntegrationId == i.IntegrationId))
                    {
                        current.Integrations.Add(i);
                    }
                    return c;
                },
                        p,
                        commandType: System.Data.CommandType.StoredProcedure,
                        splitOn: "SystemId,ServiceId,TransportContractId,EndPointId,EndPointTypeId,LogAgentId,MessageTypeId,IntegrationId"
                    );
            }
            return contracts;
        }

        /// <summary>
        /// Shared loop for resource link inserts and deletes: one procedure call per resource, all
        /// within the caller's ambient transaction. ResourceId.Value throws if a resource has no
        /// id.
        /// </summary>
        void DeleteOrInsertResourcesInContract(string procedure, int contractId, List<Resource> diff, Guid correlationId)
        {
            if (diff == null || diff.Count == 0)
            {
                return;
            }
            foreach (var d in diff)
            {
                DynamicParameters arguments = new DynamicParameters();
                arguments.Add("@resourceId", d.ResourceId.Value);
                arguments.Add("@contractId", contractId);
                arguments.Add("@domainUser", currentUser);
                arguments.Add("@correlationId", correlationId);

                Execute(arguments, procedure);
            }
        }

        /// <summary>
        /// Stored resources minus incoming ones, by id. Stored {5,6} and incoming {6,7} delete 5.
        /// When the input list is null, the whole stored list is passed on; in Update that list is
        /// itself null then, so nothing is deleted.
        /// </summary>
        void DeleteResourcesInContract(Contract contract, List<Resource> oldResources, Guid correlationId)
        {
            List<Resource> diff = oldResources;
            if (contract.Resources != null)
            {
                Resource_Id_Comparer resourceDeleteComparer = new Resource_Id_Comparer();
                diff = diff.Except(contract.Resources, resourceDeleteComparer).Select(r => (Resource)r).ToList();
            }
            DeleteOrInsertResourcesInContract("cnfg_ResourcesInContracts_Delete", contract.ContractId.Value, diff, correlationId);
        }

        /// <summary>
        /// Incoming resources minus stored ones, by id. Stored {5,6} and incoming {6,7} insert 7.
        /// With no stored list, as on Insert, every incoming resource is inserted, and a null
        /// incoming list makes the call a no-op.
        /// </summary>
        void InsertResourcesInContract(Contract contract, List<Resource> oldResources, Guid correlationId)
        {
            List<Resource> diff = contract.Resources;
            if (oldResources != null)
            {
                Resource_Id_Comparer resourceComparer = new Resource_Id_Comparer();
                diff = diff.Except(oldResources, resourceComparer).Select(r => (Resource)r).ToList();
            }
            DeleteOrInsertResourcesInContract("cnfg_ResourcesInContracts_Insert", contract.ContractId.Value, diff, correlationId);
        }

        /// <summary>
        /// Reads a result set of (transport contract id, message type) rows, split at
        /// MessageTypeId. Each message type is attached to every loaded contract whose transport
        /// contract has that id, creating the list on first use. Each row scans all loaded
        /// contracts. The constant return value is a placeholder; ToList forces Dapper's deferred
        /// reader to consume the whole grid.
        /// </summary>
        void MessageTypeReader(QueryMultiSelectData<Contract> tpl, Dictionary<int, Contract> iD, SqlMapper.GridReader g)
        {
            g.Read<int, MessageType, int>((transportContractId, mt) =>
            {
                foreach (var item in iD.Values)
                {
                    if (item.TransportContract != null)
                    {
                        var tc = item.TransportContract;
                        if (tc != null && tc.TransportContractId == transportContractId)
                        {
                            tc.MessageTypes ??= new List<MessageType>();
                            tc.MessageTypes.Add(mt);
                        }
                    }
                }
                return 1;
            }, splitOn: "MessageTypeId").ToList();
        }

        /// <summary>
        /// Same pattern as MessageTypeReader for (transport contract id, endpoint, endpoint type)
        /// rows. The type is attached first, so each endpoint added to a transport contract already
        /// carries its EndPointType when present.
        /// </summary>
        void EndPointReader(QueryMultiSelectData<Contract> tpl, Dictionary<int, Contract> iD, SqlMapper.GridReader g)
        {
            g.Read<int, EndPoint, EndPointType, int>((transportContractId, ep, ept) =>
            {
                if (ept != null)
                {
                    ep.EndPointType = ept;
                }
                foreach (var item in iD.Values)
                {
                    if (item.TransportContract != null)
                    {
                        var tc = item.TransportContract;
                        if (tc != null && tc.TransportContractId == transportContractId)
                        {
                            tc.EndPoints ??= new List<EndPoint>();
                            tc.EndPoints.Add(ep);
                        }
                    }
                }
                return 1;
            }, splitOn: "EndPointId,EndPointTypeId").ToList();
        }

        /// <summary>
        /// Matches log agents to endpoints already attached to loaded transport contracts, so
        /// endpoints must have been read before this result set. A log agent whose endpoint is not
        /// found is dropped. EndPointId.Value throws if an attached endpoint has no id.
        /// </summary>
        void LogAgentReader(QueryMultiSelectData<Contract> tpl, Dictionary<int, Contract> iD, SqlMapper.GridReader g)
        {
            g.Read<int, LogAgent, int>((endPointId, logAgent) =>
            {
                foreach (var item in iD.Values)
                {
                    if (item.TransportContract != null)
                    {
                        var tc = item.TransportContract;
                        var ep = tc?.EndPoints?.FirstOrDefault(e => e.EndPointId.Value == endPointId);
                        if (ep != null)
                        {
                            ep.LogAgent = logAgent;
                        }
                    }
                }
                return 1;
            }, splitOn: "LogAgentId").ToList();
        }

        /// <summary>
        /// The eight arguments line up by position with the eight type arguments after Contract, so
        /// EndPointReader pairs with EndPoint, LogAgentReader with LogAgent and MessageTypeReader
        /// with MessageType. The null positions supply no reader of this class for System, Service,
        /// TransportContract and Integration.
        /// </summary>
        List<QueryMultiSelectData<Contract>> GetDataToFetch()
        {
            if (_dataToFetch == null)
            {
                _dataToFetch = MakeReadMethods<Contract, VALRITO.Libraries.Model.Config.System, Service, VALRITO.Libraries.Model.Config.TransportContract, VALRITO.Libraries.Model.Config.EndPoint, VALRITO.Libraries.Model.Config.LogAgent, VALRITO.Libraries.Model.Config.MessageType, VALRITO.Libraries.Model.Config.Integration, VALRITO.Libraries.Model.Config.CustomMetaData>(
                    null,
                    null,
                    null,
                    EndPointReader,
                    LogAgentReader,
                    MessageTypeReader,
                    null,
                    DefaultReadMethod_CustomMetaDataFilterResult<Contract>
                );
            }
            return _dataToFetch;
        }

    }
}
