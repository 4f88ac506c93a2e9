using System.ServiceModel;
using System.ServiceModel.Web;
using VALRITO.Libraries.Contracts.DataContracts;
using VALRITO.Libraries.Models.Generic.Api.Collection_Json;

namespace VALRITO.Libraries.Contracts.ServiceContracts
{
    /// <summary>
    /// Operations of a monitoring agent, polled by the Monitoring Service ({url}/source and
    /// {url}/exportconfiguration).
    /// </summary>
    [ServiceContract]
    public interface IMonitorAgentService
    {
        [OperationContract]
        [WebGet]
        ApiCollection ExportConfiguration();

        [OperationContract]
        [WebInvoke(Method = "POST")]
        ApiCollection ImportConfiguration(string settings);

        [OperationContract]
        [WebGet]
        Source Source();
    }
}
