/*
 * Passes a connection and subscription ID to the base resource manager and adds no operations of
 * its own.
 */
using VALRITO.Libraries.Azure.Connections.Interfaces;
using VALRITO.Libraries.Azure.Models;

namespace VALRITO.Libraries.Azure.Managers
{
    public class CosmosDBManager : _BaseResourceManager
    {
        public CosmosDBManager(IAzureApiConnection azureConnectionManager, string subscriptionId) : base(azureConnectionManager, subscriptionId) { }
    }
}
