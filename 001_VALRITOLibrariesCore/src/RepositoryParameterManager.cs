using LazyCache;
using VALRITO.Libraries.Core.Interfaces;
using VALRITO.Libraries.DAL.Config;
using VALRITO.Libraries.Model.Config;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using VALRITO.Libraries.Model.Queries;

namespace VALRITO.Libraries.Core
{
    /// <summary>
    /// Keys of known repository parameters.
    /// </summary>
    public static class RepositoryParameterKeys
    {
        /// <summary>
        /// Cache and lookup keys for GetByKey. A key must match the stored parameter key exactly.
        /// </summary>
        public static readonly string AutomappingOperationsOnIntegrations = "AutomappingOperationsOnIntegrations";
        public static readonly string AutomappingOperationsOnServices = "AutomappingOperationsOnServices";
        public static readonly string AutomappingOperationsOnContracts = "AutomappingOperationsOnContracts";
        public static readonly string AutomappingOperationsOnSystems = "AutomappingOperationsOnSystems";
        public static readonly string RepositoryTypesOrder = "RepositoryTypesOrder";
    }

    /// <summary>
    /// Class for managing RepositoryParameter entities.
    /// <br/> <b>Repository parameters read by key are added to a cache with absolute expiration</b>
    /// </summary>
    public class RepositoryParameterManager : BaseManager
    {
        #region Private variables
        private readonly RepositoryParameters repositoryParametersContext;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor that initialises repositoryParametersContext
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="domainUser"></param>
        public RepositoryParameterManager(string connectionString, string domainUser) : base(connectionString, domainUser)
        {
            repositoryParametersContext = new RepositoryParameters(connectionString, domainUser);
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Returns all RepositoryParameter objects
        /// </summary>
        /// <returns></returns>
        public IList<RepositoryParameter> GetAll()
        {
            return repositoryParametersContext.SelectAll();
        }

        /// <summary>
        /// Returns an repositoryParameter by id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public RepositoryParameter GetById(int id)
        {
            return repositoryParametersContext.SelectById(id);
        }

        /// <summary>
        /// Returns an repositoryParameter by key
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public RepositoryParameter GetByKey(string key)
        {
            RepositoryParameter parameter = null;

            try
            {
                // Cached for one minute per key. Save and Delete do not clear this cache, so
                // changes can show up to a minute late.
                parameter = _cache.GetOrAdd($"RepositoryParameterManager_{key}", () =>
                {
                    return repositoryParametersContext.SelectByKey(key);
                }, DateTimeOffset.Now.AddMinutes(1));
            }
            catch (SqlException ex)
            {
                // SQL errors are rethrown and not wrapped. Because the code uses "throw ex", the
                // stack trace restarts here.
                throw ex;
            }
            catch (Exception ex)
            {
                // Any other failure is wrapped with the key name, and the original exception is
                // kept as the inner exception.
                throw new Exception($"An exception was raised retrieving the key='{key}' from the cache.", ex);
            }

            return parameter;
        }

        /// <summary>
        /// Saves a repository parameter
        /// </summary>
        /// <param name="repositoryParameter"></param>
        /// <returns></returns>
        public RepositoryParameter Save(RepositoryParameter repositoryParameter, Guid correlationId)
        {
            // RepositoryParameterId decides between update and insert.
            if (repositoryParameter.RepositoryParameterId.HasValue)
            {
                return repositoryParametersContext.Update(repositoryParameter, GetGuid(correlationId));
            }
            else
            {
                return repositoryParametersContext.Insert(repositoryParameter, GetGuid(correlationId));
            }
        }

        /// <summary>
        /// Deletes a repository parameter
        /// </summary>
        /// <param name="repositoryParameter"></param>
        public void Delete(RepositoryParameter repositoryParameter)
        {
            repositoryParametersContext.Delete(repositoryParameter);
        }

        #endregion
    }
}
