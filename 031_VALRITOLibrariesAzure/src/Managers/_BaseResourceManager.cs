using VALRITO.Libraries.Azure.Connections.Interfaces;

namespace VALRITO.Libraries.Azure.Managers
{
    /// <summary>
    /// Adds nothing to _BaseManager; managers that work inside one subscription and resource group
    /// derive from it.
    /// </summary>
    public class _BaseResourceManager : _BaseManager
    {
        public _BaseResourceManager(IAzureApiConnection azureApiConnection, string subscriptionId, string resourceGroup) : base(azureApiConnection, subscriptionId, resourceGroup)
        {
        }
    }
}
