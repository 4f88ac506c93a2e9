using VALRITO.Libraries.Service.WorkItems;
using VALRITO.Libraries.Service.Contracts;
using System;

namespace VALRITO.Libraries.Service.Core
{
    /// <summary>
    /// Defines the class <c>WorkItemControllerServiceCore</c>, a service core that provides a work item controller
    /// </summary>
    public abstract class WorkItemControllerServiceCore : ServiceCore
    {
        /// <summary>
        /// WorkItemController
        /// </summary>
        public WorkItemController workItemController = WorkItemController.Instance;

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkItemControllerServiceCore"/> class.
        /// </summary>
        public WorkItemControllerServiceCore(Type serviceType, ref IServiceSettings settings) : base(serviceType, ref settings)
        {
        }
    }
}
