/*
 * Declares a WCF service contract with four operations, each called by HTTP POST with a JSON
 * request body and each returning an ApiCollection; it also inherits the members of ICoreServices
 * and IBaseContract.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;
using VALRITO.Libraries.Contracts.ServiceContracts;
using VALRITO.Libraries.Model.Api.v1_0;
using VALRITO.Libraries.Model.Api.v4.SearchFieldExpressions;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Models.Generic.Api.Collection_Json;

namespace Gallerel.Service.LoggingService.Contracts;

[ServiceContract]
public interface ILoggingService : ICoreServices, IBaseContract
{
    /// <summary>
    /// Only RequestFormat is set, so the response format falls back to the WebInvoke default.
    /// </summary>
    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json)]
    ApiCollection SearchFieldExpressionTest(ExpressionTest expressionTest);

    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json)]
    ApiCollection SearchFieldResolveExpressions(ResolveExpressions resolveExpressions);

    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json)]
    ApiCollection Reindex(List<MessageType> messageTypes);

    /// <summary>
    /// With the default bare body style, the client posts a JSON array as the whole body.
    /// </summary>
    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json)]
    ApiCollection ReindexEvents(List<EventItem> eventsToReindex);
}
