using VALRITO.Libraries.DAL.Config;
using VALRITO.Libraries.Model.Config;
using System.Collections.Generic;

namespace VALRITO.Libraries.Core
{
    /// <summary>
    /// Uses two contexts: Repositories for single lookups and RepositoryContext for tree queries.
    /// </summary>
    public class RepositoryManager
    {
        #region Private variables
        private readonly DAL.Config.Repositories _repositories;
        private readonly RepositoryContext _repositoryContext;
        #endregion

        #region Constructor

        /// <summary>
        /// Constructor that instatiates a global context to be used in transactions
        /// </summary>
        /// <param name="connectionString">The database connection string used for transactions</param>
        /// <param name="domainUser">A user associated for all transactions</param>
        public RepositoryManager(string connectionString, string domainUser)
        {
            _repositories = new DAL.Config.Repositories(connectionString, domainUser);
            _repositoryContext = new DAL.Config.RepositoryContext(connectionString, domainUser);
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Returns the repository from the database associated with the supplied key
        /// </summary>
        /// <param name="repositoryId"></param>
        /// <returns></returns>
        public Repository GetById(int repositoryId)
        {
            return _repositories.SelectById(repositoryId);
        }

        /// <summary>
        /// Returns the repository from the database associated with the supplied name
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public Repository GetByName(string name)
        {
            return _repositories.SelectByName(name);
        }

        /// <summary>
        /// Returns the descending repository tree of the supplied item ids
        /// </summary>
        /// <param name="itemIds"></param>
        /// <param name="repositoryType"></param>
        /// <param name="recursions"></param>
        /// <param name="includeDeleted"></param>
        /// <returns></returns>
        public List<RepositoryContext.TreeItem> GetTreeDescending(List<int> itemIds, RepositoryTypes repositoryType, int recursions = 2, bool includeDeleted = false)
        {
            // By default it walks two levels down and skips deleted items.
            return _repositoryContext.SelectTreeDescending(itemIds, repositoryType, recursions, includeDeleted);
        }
        #endregion
    }
}
