/*
 * Windows service base that sets the service name at construction and makes subclasses supply
 * Init.
 */
using System.ServiceProcess;

namespace VALRITO.Libraries.Service
{
    public abstract class SimpleServiceBase : ServiceBase
    {
        public SimpleServiceBase(string serviceName)
        {
            ServiceName = serviceName;
        }

        public abstract void Init();
    }
}
