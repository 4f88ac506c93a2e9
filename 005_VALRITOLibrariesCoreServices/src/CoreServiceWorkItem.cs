/*
 * Gives each core-service work item a system-parameter manager and an audit manager, both bound to
 * the service's connection string and current user. It also gives them a serial-key check built on
 * two stored parameters. Subclasses use the managers through protected fields once the base
 * WorkItem constructor has run.
 */
using VALRITO.Libraries.Core;
using VALRITO.Libraries.Service.Contracts;
using VALRITO.Libraries.Service.WorkItems.Base;

namespace VALRITO.Libraries.CoreServices
{
    public abstract class CoreServiceWorkItem : WorkItem
    {
        protected readonly SystemParameterManager systemParameterManager;
        protected readonly AuditManager auditManager;

        protected CoreServiceWorkItem(double interval, string currentUser, ref IServiceSettings settings) : base(interval, currentUser, ref settings)
        {
            systemParameterManager = new SystemParameterManager(settings.ConnectionString, currentUser);
            auditManager = new AuditManager(settings.ConnectionString, currentUser);
        }

        public bool IsSerialKeyValid
        {
            get
            {
                // KeyIsValid is tried first with 3, then with 1, and the customer name and product
                // key parameters are read again for each try. Either success returns true, so
                // false means both checks failed.
                if (Common.ProductSecurity.SerialKeyVerification.KeyIsValid(3, systemParameterManager.GetByKey(SystemParameterKeys.CustomerName).Value, systemParameterManager.GetByKey(SystemParameterKeys.ProductKey).Value))
                {
                    return true;
                }

                if (Common.ProductSecurity.SerialKeyVerification.KeyIsValid(1, systemParameterManager.GetByKey(SystemParameterKeys.CustomerName).Value, systemParameterManager.GetByKey(SystemParameterKeys.ProductKey).Value))
                {
                    return true;
                }

                return false;
            }
        }
    }
}
