/*
 * Lists tenants with one GetList call on the "tenants" path. That path has no subscription
 * segment, so GetAll does not use the constructor's subscriptionId.
 */
using System.Collections.Generic;
using VALRITO.Libraries.Azure.Connections.Interfaces;
using VALRITO.Libraries.Azure.Models;
using VALRITO.Libraries.Azure.Models.Tenants;
using log4net;

namespace VALRITO.Libraries.Azure.Managers
{
    public class TenantManager : _BaseResourceManager
    {
        //Fields
        private static readonly ILog _log = LogManager.GetLogger("Web Sites Manager");

        //Constructors
        public TenantManager(IAzureApiConnection azureConnectionManager, string subscriptionId) : base(azureConnectionManager, subscriptionId, null, null)
        {
        }

        public List<Tenant> GetAll()
        {
            return GetList<Tenant>("tenants", ApiVersion.V_2020_01_01);
        }
    }
}
