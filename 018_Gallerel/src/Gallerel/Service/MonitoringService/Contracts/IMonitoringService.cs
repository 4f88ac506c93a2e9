/*
 * A WCF contract for the monitoring service. It extends the shared core and base contracts with
 * three POST operations, and each returns an ApiCollection.
 */
using VALRITO.Libraries.Contracts.ServiceContracts;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Models.Generic.Api.Collection_Json;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Gallerel.Service.MonitoringService.Contracts
{
    [ServiceContract]
    public interface IMonitoringService : ICoreServices, IBaseContract
    {
        /// <summary>
        /// The wrapped request body carries alarm and status as named members. The default of ERROR
        /// applies when a direct caller leaves status out.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection ExecuteTest(Alarm alarm, MonitorStatusCode status = MonitorStatusCode.ERROR);

        /// <summary>
        /// The JSON body wraps the id and the timeout as named members. SyncMonitorAgent below uses
        /// the same shape for an agent id.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json)]
        ApiCollection SyncSource(int sourceId, int timeout);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json)]
        ApiCollection SyncMonitorAgent(int monitorAgentId, int timeout);
    }
}
