/*
 * Lists resources under one subscription as ApiApp objects by passing a subscription-wide
 * resources path and a fixed API version to the inherited GetList.
 */
using VALRITO.Libraries.Azure.Connections.Interfaces;
using VALRITO.Libraries.Azure.Models;
using VALRITO.Libraries.Azure.Models.ApiApps;
using System.Collections.Generic;

namespace VALRITO.Libraries.Azure.Managers
{
    public class ApiAppManager : _BaseResourceManager
    {
        public ApiAppManager(IAzureApiConnection azureConnectionManager, string subscriptionId, string resourceGroup, string subscriptionName)
            : base(azureConnectionManager, subscriptionId, resourceGroup, subscriptionName)
        {               
        }

        public List<ApiApp> GetApiApps()
        {
            // The path uses only the subscription ID; the resource group given to the constructor
            // is not part of it.
            return GetList<ApiApp>("subscriptions/" + _subscriptionId + "/resources", ApiVersion.V_2020_06_01);
        }
    }
}
