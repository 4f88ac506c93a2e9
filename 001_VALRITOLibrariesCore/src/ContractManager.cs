using VALRITO.Libraries.Core.Interfaces;
using VALRITO.Libraries.DAL.Config;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Queries;
using VALRITO.Libraries.Model.Queries.Interfaces;
using Polly;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VALRITO.Libraries.Core
{
    /// <summary>
    /// The contract manager class
    /// </summary>
    public class ContractManager : QueriesBaseManager<Contract>
    {
        private readonly Contracts contractContext;

        /// <summary>
        /// Initialises a new instance of <see cref="ContractManager"/>.
        /// </summary>
        /// <param name="databaseConnectionString">Database connection string</param>
        /// <param name="currentUser">Current user</param>
        public ContractManager(string databaseConnectionString, string currentUser)
            : base(databaseConnectionString, currentUser, new Contracts(databaseConnectionString, currentUser))
        {
            // The base class creates the context, and it is cast back here so the
            // Contracts-specific methods can be used.
            contractContext = (Contracts)dynamicContext;
        }

        /// <summary>
        /// Runs a query built from a select, where clauses and paging, passed directly to the data
        /// layer.
        /// </summary>
        public List<Contract> Get(ItemSelect select, List<IQueryWhere> queryWhere, OrderedPagedResult limitResult)
        {
            return contractContext.Select(select, queryWhere, limitResult);
        }

        /// <summary>
        /// Get all active contracts (not deleted).
        /// </summary>
        public List<Contract> GetAllActive()
        {
            return contractContext.SelectAll(false);
        }

        /// <summary>
        /// Get all active contracts (not deleted).
        /// </summary>
        /// <param name="numberOfItems">The amount of items to return, set to -1 to get all the items</param>
        /// <param name="page">The page number the items are fetched from, The first page is page 0</param>
        /// <param name="filter">Filter</param>
        /// <param name="orderBy">Filter</param>
        /// <param name="systemId"></param>
        /// <param name="serviceId"></param>
        /// <param name="customMetaDataFilters">Custom MetaData filter values</param>
        public List<Contract> GetAllActive(int numberOfItems = -1, int page = -1, string filter = "", string orderBy = "", int? systemId = null, int? serviceId = null, List<CustomMetaDataFilter> customMetaDataFilters = null)
        {
            // The null fills a parameter of SelectAll that this manager always leaves unset; false
            // excludes deleted contracts.
            return contractContext.SelectAll(false, numberOfItems, page, filter, orderBy, systemId, serviceId, null, customMetaDataFilters);
        }

        /// <summary>
        /// Get all contracts.
        /// </summary>
        /// <param name="numberOfItems">The amount of items to return, set to -1 to get all the items</param>
        /// <param name="page">The page number the items are fetched from, The first page is page 0</param>
        /// <param name="filter">Filter</param>
        /// <param name="orderBy">Filter</param>
        /// <param name="systemId"></param>
        /// <param name="serviceId"></param>
        /// <param name="customMetaDataFilters">Custom MetaData filter values</param>
        public List<Contract> GetAll(int numberOfItems = -1, int page = -1, string filter = "", string orderBy = "", int? systemId = null, int? serviceId = null, List<CustomMetaDataFilter> customMetaDataFilters = null)
        {
            // Same query as GetAllActive but true includes deleted contracts.
            return contractContext.SelectAll(true, numberOfItems, page, filter, orderBy, systemId, serviceId, null, customMetaDataFilters);
        }

        /// <summary>
        /// Count all active contracts (not deleted).
        /// </summary>
        /// <param name="filter">Filter</param>
        /// <param name="systemId"></param>
        /// <param name="serviceId"></param>
        /// <param name="customMetaDataFilters">Custom MetaData filter values</param>
        public int CountAllActive(string filter = "", int? systemId = null, int? serviceId = null, List<CustomMetaDataFilter> customMetaDataFilters = null)
        {
            // Counting takes the same filters as the matching listing, so page totals line up with
            // it.
            return contractContext.CountAll(false, filter, systemId, serviceId, null, customMetaDataFilters);
        }

        /// <summary>
        /// Count all contracts.
        /// </summary>
        /// <param name="filter">Filter</param>
        /// <param name="systemId"></param>
        /// <param name="serviceId"></param>
        /// <param name="customMetaDataFilters">Custom MetaData filter values</param>
        public int CountAll(string filter = "", int? systemId = null, int? serviceId = null, List<CustomMetaDataFilter> customMetaDataFilters = null)
        {
            return contractContext.CountAll(true, filter, systemId, serviceId, null, customMetaDataFilters);
        }

        /// <summary>
        /// Get all light contracts for certain service id.
        /// </summary>
        /// <param name="serviceId">Service id</param>
        /// <returns>A list of contracts</returns>
        public List<Contract> GetLightByService(int serviceId)
        {
            // The "light" selects return a reduced form of each contract, for use in lists.
            return contractContext.SelectLightByServiceId(serviceId);
        }

        /// <summary>
        /// Get all light contracts for certain system id.
        /// </summary>
        /// <param name="systemId">System id</param>
        /// <returns>A list of contracts</returns>
        public List<Contract> GetLightBySystem(int systemId)
        {
            return contractContext.SelectLightBySystemId(systemId);
        }

        /// <summary>
        /// Get all light contracts for certain integration id.
        /// </summary>
        /// <param name="integrationId">Integration id</param>
        /// <returns>A list of contracts</returns>
        public List<Contract> GetLightByIntegration(int integrationId)
        {
            return contractContext.SelectLightByIntegrationId(integrationId);
        }

        /// <summary>
        /// Save Contract.
        /// </summary>
        /// <param name="contract">A contract</param>
        /// <param name="correlationId">Correlation id</param>
        /// <returns>A contract</returns>
        public Contract Save(Contract contract, Guid correlationId)
        {
            // An existing id means update; otherwise the contract is inserted.
            if (contract.ContractId != null) // Update
            {
                // Custom values are compressed before the write, inside the retried call, so each
                // retry compresses again.
                return policy.Execute(() => contractContext.Update(contract.CompressNewCustomValuesFileBase64(), GetGuid(correlationId)));
            }

            // Insert
            return policy.Execute(() => contractContext.Insert(contract.CompressNewCustomValuesFileBase64(), GetGuid(correlationId)));
        }

        /// <summary>
        /// Get contract by key.
        /// </summary>
        /// <param name="contractId">Contract Id</param>
        /// <returns>A contract</returns>
        [Obsolete("Use GetById")]
        public Contract GetByKey(int contractId)
        {
            // Kept only to forward old callers to GetById.
            return GetById(contractId);
        }

        /// <summary>
        /// Get contract by id.
        /// </summary>
        /// <param name="contractId">Contract Id</param>
        /// <returns>A contract</returns>
        public Contract GetById(int contractId)
        {
            return contractContext.SelectById(contractId);
        }

        /// <summary>
        /// Get contract by name.
        /// </summary>
        /// <param name="contractName">Contract Name</param>
        /// <returns>A contract</returns>
        public Contract GetByName(string contractName)
        {
            return contractContext.SelectByName(contractName);
        }

        /// <summary>
        /// Delete a contract.
        /// </summary>
        /// <param name="contract">A contract</param>
        /// <param name="correlationId">Correlation id</param>
        public void Delete(Contract contract, Guid correlationId)
        {
            // Delete and Restore do not use the retry policy, unlike Save.
            contractContext.Delete(contract, GetGuid(correlationId));
        }

        /// <summary>
        /// Restore a contract.
        /// </summary>
        /// <param name="contract">A contract</param>
        /// <param name="correlationId">Correlation id</param>
        public void Restore(Contract contract, Guid correlationId)
        {
            contractContext.Restore(contract, GetGuid(correlationId));
        }

        /// <summary>
        /// Check if a contract name is available.
        /// </summary>
        /// <param name="contractName">A contract name</param>
        /// <returns>True if name available, False if name not available</returns>
        public bool IsNameAvailable(string contractName)
        {
            // A name is free only if SelectByName finds no contract with it.
            return contractContext.SelectByName(contractName) == null;
        }
    }
}
