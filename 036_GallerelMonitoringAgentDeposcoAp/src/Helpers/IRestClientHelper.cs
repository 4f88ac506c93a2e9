/*
 * Contract for HTTP calls: a GET on a partUrl with optional query parameters, or sending a
 * prepared request.
 */
using Flurl;
using VALRITO.Libraries.Api;
using VALRITO.Libraries.Api.Requests;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Gallerel.MonitoringAgent.Deposco.App.Helpers;

public interface IRestClientHelper
{
    Task<ApiResponse> HttpGet(string partUrl, List<QueryParameter>? queryParameters = null);
    Task<ApiResponse> SendRequest(IApiRequest apiRequest);
}
