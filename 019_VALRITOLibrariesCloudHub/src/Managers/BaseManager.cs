/*
 * Holds the connection managers that derived managers use for their requests. Each constructor
 * fills only the managers it is given and leaves the others null, so a derived manager must be
 * built with the constructor matching the connections it calls. The fields keep the references
 * passed in, so managers built from one connection manager share its state.
 */
using VALRITO.Libraries.Api;

namespace VALRITO.Libraries.CloudHub.Managers
{
    public abstract class BaseManager
    {
        internal CloudHubConnectionManager cloudHubConnectionManager;
        internal HybridConnectionManager hybridConnectionManager;
        internal AnypointMqConnectionManager anypointMqConnectionManager;

        public BaseManager( ref CloudHubConnectionManager cloudHubConnectionManager )
        {
            this.cloudHubConnectionManager = cloudHubConnectionManager;
        }

        public BaseManager( ref CloudHubConnectionManager cloudHubConnectionManager, ref HybridConnectionManager hybridConnectionManager )
        {
            this.cloudHubConnectionManager = cloudHubConnectionManager;
            this.hybridConnectionManager = hybridConnectionManager;

        }
        public BaseManager(ref AnypointMqConnectionManager anypointMqConnectionManager)
        {
            this.anypointMqConnectionManager = anypointMqConnectionManager;
        }
    }
}
