/*
 * Holds the subscription id, resource group and subscription name that derived managers use to
 * build resource-scoped paths. The shorter constructors chain to the four-argument one, passing
 * null for the values they lack, so a manager built without a resource group or subscription name
 * has null in those fields.
 */
using VALRITO.Libraries.Azure.Connections;
using VALRITO.Libraries.Azure.Connections.Interfaces;

namespace VALRITO.Libraries.Azure.Managers
{
    public abstract class _BaseResourceManager : _BaseManager
    {
        /// <summary>
        /// These fields are internal, so derived managers in this assembly, such as
        /// EventHubManager, read them directly.
        /// </summary>
        internal string _subscriptionId;
        internal string _subscriptionName;
        internal string _resourceGroup;

        public _BaseResourceManager(IAzureApiConnection azureApiConnection, string subscriptionId, string resourceGroup, string subscriptionName)
            : base(azureApiConnection)
        {
            this._subscriptionId = subscriptionId;
            this._resourceGroup = resourceGroup;
            this._subscriptionName = subscriptionName;
        }
        public _BaseResourceManager(IAzureApiConnection azureApiConnection, string subscriptionId, string resourceGroup)
            : this(azureApiConnection, subscriptionId, resourceGroup, null)
        {
            this._subscriptionId = subscriptionId;
            this._resourceGroup = resourceGroup;
        }
        public _BaseResourceManager(IAzureApiConnection azureApiConnection, string subscriptionId)
            : this(azureApiConnection, subscriptionId, null, null)
        {
            this._subscriptionId = subscriptionId;
        }
    }
}
