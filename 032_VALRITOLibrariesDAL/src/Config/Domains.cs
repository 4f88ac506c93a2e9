using Dapper;
using VALRITO.Libraries.DAL.Base;
using VALRITO.Libraries.Model.Config;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;

namespace VALRITO.Libraries.DAL.Config {
    /// <summary>Class that handles Domains database calls</summary>
    public class Domains : DataAccess {
        /// <summary>Domains constructor</summary>
        /// <param name="currentUser">User that is doing the calls</param>
        /// <param name="connectionString">DB connection string</param>
        public Domains(string connectionString, string currentUser) : base(connectionString, currentUser) { }

        /// <summary>Get a list of all <see cref="Domain"/></summary>
        /// <param name="includeDeleted">true to include deleted items</param>
        /// <param name="numberOfItems">Take top X items</param>
        /// <param name="page">Page</param>
        /// <param name="filter">Optional filter</param>
        /// <returns>List of Domains</returns>
        public List<Domain> SelectAll(bool includeDeleted, int numberOfItems = -1, int page = -1, string filter = "", string orderBy = null) {
            // Defaults of -1 for numberOfItems and page are passed through unchanged to the
            // procedure.
            var parameters = GetDefaultParameters(includeDeleted, numberOfItems, page, filter, orderBy);
            return QueryLight<Domain>(parameters, "cnfg_Domains_SelectAll");
        }

        public int CountAll(bool includeDeleted, string filter = "", string orderBy = null) {
            // Takes the same filter as SelectAll so the count matches the paged list.
            var parameters = GetDefaultCountParameters(includeDeleted, filter, orderBy);
            return Count(parameters, "cnfg_Domains_CountAll");
        }

        /// <summary>Get a <see cref="Domain"/> by id</summary>
        /// <param name="domainId">Searching Domain id</param>
        /// <returns>Domain</returns>
        public Domain SelectById(int domainId) {
            DynamicParameters dbArgs = new DynamicParameters();
            dbArgs.Add("@domainId", domainId);
            return QueryLight<Domain>(dbArgs, "cnfg_Domains_SelectById").FirstOrDefault();
        }

        /// <summary>Get a <see cref="Domain"/> by name</summary>
        /// <param name="name">Domain name</param>
        /// <returns>Domain</returns>
        public Domain SelectByName(string name) {
            DynamicParameters dbArgs = new DynamicParameters();
            dbArgs.Add("@name", name);
            return QueryLight<Domain>(dbArgs, "cnfg_Domains_SelectByName").FirstOrDefault();
        }

        /// <summary>Adds a new Domain</summary>
        /// <param name="domain">Domain being added</param>
        /// <param name="correlationId">Outter Correlation Id</param>
        /// <returns>Domain</returns>
        public Domain Insert(Domain domain, Guid correlationId) {
            // The last argument marks insert (false) versus update (true) for the shared parameter
            // builder.
            var parameters = GetDefaultInsertUpdateParameters(domain, correlationId, false);
            Domain result;
            // Required joins a caller's ambient transaction if there is one, so Complete here only
            // votes to commit and the outer scope decides.
            using (var scope = new TransactionScope(TransactionScopeOption.Required)) {
                result = QueryLight<Domain>(parameters, "cnfg_Domains_Insert").Single();
                scope.Complete();
            }

            // Re-reads the row after the scope has completed, so the returned Domain is the
            // committed record, not the procedure's output row; Single above throws if the
            // procedure returns zero or several rows.
            return SelectById(result.DomainId.Value);
        }

        /// <summary>Updates a Domain</summary>
        /// <param name="domain">Domain being updated</param>
        /// <param name="correlationId">Outter Correlation Id</param>
        /// <returns>the Domain</returns>
        public Domain Update(Domain domain, Guid correlationId) {
            var parameters = GetDefaultInsertUpdateParameters(domain, correlationId, true);
            parameters.Add("@domainId", domain.DomainId);

            using (var scope = new TransactionScope(TransactionScopeOption.Required)) {
                // Single is used only as a check: it throws unless the procedure returns exactly
                // one row, and the throw skips Complete so the scope rolls the update back.
                QueryLight<Domain>(parameters, "cnfg_Domains_Update").Single();
                scope.Complete();
            }

            // Value throws if DomainId is null, but only after the update has committed; a null id
            // is also passed to the procedure as @domainId.
            return SelectById(domain.DomainId.Value);
        }

        /// <summary>Delete a <see cref="Domain"/></summary>
        /// <param name="domainId">Domain id</param>
        /// <param name="correlationId">Outter correlationId</param>
        public void Delete(int domainId, Guid correlationId) {
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("@domainId", domainId);
            parameters.Add("@domainUser", currentUser);
            parameters.Add("@correlationId", correlationId);

            // Not wrapped in a TransactionScope, so the delete runs in its own statement unless
            // the caller supplies an ambient transaction.
            Execute(parameters, "cnfg_Domains_Delete");
        }

        /// <summary>Restore a <see cref="Domain"/></summary>
        /// <param name="domainId">Domain id</param>
        /// <param name="correlationId">Outter correlationId</param>
        public void Restore(int domainId, Guid correlationId) {
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("@domainId", domainId);
            parameters.Add("@domainUser", currentUser);
            parameters.Add("@correlationId", correlationId);

            Execute(parameters, "cnfg_Domains_Restore");
        }
    }
}
