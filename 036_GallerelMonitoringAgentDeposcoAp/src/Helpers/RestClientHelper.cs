using Flurl;
using VALRITO.Libraries.Api;
using VALRITO.Libraries.Api.Requests;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Gallerel.MonitoringAgent.Deposco.App.Helpers;

/// <summary>
/// Sends the HTTP calls to the remote service with a client of the host's HTTP client factory. A
/// call never throws: a reply that is not a success keeps its status and body and gets an
/// Exception, and a call that got no reply keeps status OK with the Exception it ended in.
/// </summary>
public class RestClientHelper : IRestClientHelper
{
    private readonly IHttpClientFactory _httpClientFactory;

    public RestClientHelper(IHttpClientFactory httpClientFactory)
    {
        _httpClientFactory = httpClientFactory;
    }

    /// <summary>
    /// partUrl is the address to get; the query parameters are appended to it.
    /// </summary>
    public Task<ApiResponse> HttpGet(string partUrl, List<QueryParameter>? queryParameters = null)
    {
        var query = string.Join("&", (queryParameters ?? new List<QueryParameter>()).Select(parameter => parameter.ToString(false)));
        var uri = query.Length == 0 ? partUrl : partUrl + (partUrl.Contains('?') ? "&" : "?") + query;

        return SendRequest(new ApiRequest { Uri = uri, Method = ApiRequestMethod.Get });
    }

    /// <summary>
    /// A body is sent as JSON.
    /// </summary>
    public async Task<ApiResponse> SendRequest(IApiRequest apiRequest)
    {
        var response = new ApiResponse { StatusCode = HttpStatusCode.OK };
        try
        {
            using var request = new HttpRequestMessage(new HttpMethod(apiRequest.Method.ToString().ToUpperInvariant()), apiRequest.Uri);
            foreach (var header in apiRequest.Headers ?? new Dictionary<string, string>())
            {
                request.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            if (apiRequest.Body != null)
            {
                request.Content = new StringContent(apiRequest.Body, Encoding.UTF8, "application/json");
            }

            using var httpResponse = await _httpClientFactory.CreateClient().SendAsync(request);
            response.StatusCode = httpResponse.StatusCode;
            response.Body = await httpResponse.Content.ReadAsStringAsync();
            if (!httpResponse.IsSuccessStatusCode)
            {
                response.Exception = new HttpRequestException($"{request.Method} {request.RequestUri} was answered {(int)httpResponse.StatusCode} {httpResponse.ReasonPhrase}. {response.Body}", null, httpResponse.StatusCode);
            }
        }
        catch (Exception exception)
        {
            response.Exception = exception;
        }

        return response;
    }
}
