using System.ServiceModel;
using System.ServiceModel.Web;
using VALRITO.Libraries.Models.Generic.Api.Collection_Json;

namespace VALRITO.Libraries.Contracts.ServiceContracts
{
    /// <summary>
    /// Operations of the core services (Logging and Monitoring Service).
    /// </summary>
    [ServiceContract]
    public interface ICoreServices
    {
        /// <summary>
        /// true stops the work items, false starts them again.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST")]
        ApiCollection MaintenanceMode(bool isMaintenance);
    }
}
