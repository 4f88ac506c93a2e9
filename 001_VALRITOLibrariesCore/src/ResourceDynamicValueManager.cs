using VALRITO.Libraries.DAL.Config;
using VALRITO.Libraries.Model.Config;

namespace VALRITO.Libraries.Core
{
    /// <summary>
    /// Read-only manager with a single uncached lookup by id.
    /// </summary>
    public class ResourceDynamicValueManager
    {
        #region Private variables
        private readonly ResourceDynamicValues resourceDynamicValueContext;
        #endregion

        #region Constructors

        /// <summary>
        /// Constructor that instatiates a global context to be used in transactions
        /// </summary>
        /// <param name="connectionString">The database connection string used for transactions</param>
        /// <param name="domainUser">A user associated for all transactions</param>
        public ResourceDynamicValueManager(string connectionString, string domainUser)
        {
            resourceDynamicValueContext = new ResourceDynamicValues(connectionString, domainUser);
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Returns an resourceDynamicValue object from the supplied key
        /// </summary>
        /// <param name="resourceDynamicValueId"></param>
        /// <returns></returns>
        public ResourceDynamicValue GetById(int resourceDynamicValueId)
        {
            // The result comes straight from the data layer, so a missing id is handled there.
            return resourceDynamicValueContext.SelectById(resourceDynamicValueId);
        }

        #endregion
    }
}
