using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using VALRITO.Libraries.Api;
using VALRITO.Libraries.Azure.Connections.Interfaces;
using VALRITO.Libraries.Azure.Models;
using VALRITO.Libraries.Azure.Models.ApiManagementServices;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Managers
{
	/// <summary>
	/// Manager for API Management resources in one subscription. Every path is built relative to
	/// the management endpoint, and the subscription id is fixed at construction. Resource group,
	/// service and entity names are put into paths exactly as given, without escaping.
	/// </summary>
	public class ApiManagementServicesManager : _BaseResourceManager
	{
		public ApiManagementServicesManager(IAzureApiConnection azureConnectionManager, string subscriptionId) : base(azureConnectionManager, subscriptionId)
		{
		}

		/// <summary>
		/// Lists every API Management service in the subscription. A service is dropped when its
		/// name matches any of the exclude patterns as a .NET regex, anywhere in the name unless
		/// the pattern is anchored. Patterns are case-sensitive, so "^dev" drops "dev-gw" but keeps
		/// "Dev-gw".
		/// </summary>
		public List<ApiManagementService> GetApiManagementServices(List<string> excludeFilters = null)
		{
			var apisvcList = GetList<ApiManagementService>($"subscriptions/{_subscriptionId}/providers/Microsoft.ApiManagement/service", ApiVersion.V_2022_08_01);

            // Filtering runs only when the list and the filters are both non-empty. Otherwise the
            // list from GetList is returned as is, which may be null.
            if (apisvcList != null && apisvcList.Count > 0 && excludeFilters != null && excludeFilters.Count > 0)
            {
                var filteredApiManagementServices = new List<ApiManagementService>();

                foreach (var apisvc in apisvcList)
                {
                    // An invalid pattern makes Regex.IsMatch throw, and a null service Name throws
                    // as well. Either one aborts the whole call.
                    if (excludeFilters != null && !excludeFilters.Any(x => Regex.IsMatch(apisvc.Name, x)))
                    {
                        filteredApiManagementServices.Add(apisvc);
                    }
                }
                return filteredApiManagementServices;
            }
            else
            {
                return apisvcList;
            }
        }

		public ApiManagementService GetApiManagementService(string resourceGroupName, string serviceName)
		{
		    var apisvc = Get<ApiManagementService>($"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.ApiManagement/service/{serviceName}", ApiVersion.V_2022_08_01);		


			return apisvc;
		}


		/// <summary>
		/// The network status payload is a bare JSON array rather than a paged value wrapper, which
		/// is why GetExplicitType is used instead of GetList.
		/// </summary>
		public List<NetworkStatusContractByLocation> GetApiManagementServiceNetworkStatus(string resourceGroupName, string serviceName)
		{
			var apiNetworkStatus = GetExplicitType<List<NetworkStatusContractByLocation>>($"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.ApiManagement/service/{serviceName}/networkstatus", ApiVersion.V_2022_08_01);



			// The response carries no reference to its owning service. Each entry is stamped with
			// the subscription, resource group and service it was requested for, so callers can
			// merge results from several services. A null result is passed through unchanged.
			if (apiNetworkStatus != null)
			{
				foreach (var item in apiNetworkStatus)
				{
					item.SubscriptionId = _subscriptionId;
					item.ResourceGroupName = resourceGroupName;
					item.ServiceName = serviceName;
				}
			}

			return apiNetworkStatus;
		}


		/// <summary>
		/// Retrieves all API Management loggers for a given resource group and service name.
		/// </summary>
		/// <remarks>
		/// This method uses the Azure Management API to retrieve a list of loggers configured for the specified 
		/// resource group and API Management service. The returned `LoggerContract` objects contain information
		/// about each logger, including its ID, name, and configuration settings.
		/// </remarks>
		/// <param name="resourceGroupName">The name of the resource group that contains the API Management service.</param>
		/// <param name="serviceName">The name of the API Management service for which to retrieve loggers.</param>
		/// <returns>A list of `LoggerContract` objects representing the API Management loggers for the specified 
		/// resource group and service name.</returns>
		public List<LoggerContract> GetApiManagementServiceLoggers(string resourceGroupName, string serviceName)
		{
			var loggers = GetList<LoggerContract>($"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.ApiManagement/service/{serviceName}/loggers", ApiVersion.V_2022_08_01);

			return loggers;
		}

		/// <summary>
		/// Gets a specific API Management service logger by its ID within the specified resource group and service name.
		/// </summary>
		/// <remarks>
		/// This method retrieves information about an API Management service logger from Azure, using its ID. 
		/// The returned `LoggerContract` object contains details about the logger, including its name, type, and configuration settings.
		/// </remarks>
		/// <param name="resourceGroupName">The name of the resource group that contains the API Management service.</param>
		/// <param name="serviceName">The name of the API Management service that the logger is associated with.</param>
		/// <param name="loggerId">The ID of the logger to retrieve.</param>
		/// <returns>A `LoggerContract` object representing the API Management service logger with the specified ID.</returns>
		public LoggerContract GetApiManagementServiceLogger(string resourceGroupName, string serviceName, string loggerId)
		{
			var logger = Get<LoggerContract>($"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.ApiManagement/service/{serviceName}/loggers/{loggerId}", ApiVersion.V_2022_08_01);

			return logger;
		}

		/// <summary>
		/// Creates or updates an API Management service logger in the specified resource group and service.
		/// </summary>
		/// <remarks>
		/// This method calls the API Management service endpoint to create or update a logger with the specified ID and details.
		/// If successful, it returns the created or updated `LoggerContract` object. If unsuccessful, it throws an exception with the HTTP response details.
		/// </remarks>
		/// <param name="resourceGroupName">The name of the resource group that contains the API Management service.</param>
		/// <param name="serviceName">The name of the API Management service that the logger will be created or updated for.</param>
		/// <param name="loggerId">The ID of the logger to create or update.</param>
		/// <param name="loggerContract">The `LoggerContract` object containing the logger data to create or update.</param>
		/// <returns>A `LoggerContract` object representing the created or updated API Management service logger.</returns>
		public LoggerContract CreateOrUpdateApiManagementServiceLogger(string resourceGroupName, string serviceName, string loggerId, LoggerContract loggerContract)
		{
			// Construct the URI for the API Management service logger
			string uri = $"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.ApiManagement/service/{serviceName}/loggers/{loggerId}";

			// Define the headers for the API request
			var headers = new Dictionary<string, string>();

			// Serialize the logger contract object to a JSON string
			string body = JsonConvert.SerializeObject(loggerContract).ToString();

			// Call the API Management service endpoint to create or update the logger
			var response = _azureApiConnection.Managment.HttpPut(uri, null, headers, body, apiVersion: ApiVersion.V_2022_08_01);

			// If the request was successful, return the created or updated logger object
			if (response.StatusCode == System.Net.HttpStatusCode.OK || response.StatusCode == System.Net.HttpStatusCode.Created)
			{
				return JsonConvert.DeserializeObject<LoggerContract>(response.Body);
			}
			else
				throw new Exception($"Failed to create Logger with Id {loggerId} for Service {serviceName} in resource group {resourceGroupName}", response.Exception);
		}

		/// <summary>
		/// Deletes an API Management service logger with the specified ID in the specified resource group and service.
		/// </summary>
		/// <remarks>
		/// This method calls the API Management service endpoint to delete a logger with the specified ID in the specified resource group and service,
		/// and returns the `ApiResponse` object received from the endpoint.
		/// </remarks>
		/// <param name="resourceGroupName">The name of the resource group that contains the API Management service.</param>
		/// <param name="serviceName">The name of the API Management service that the logger will be deleted from.</param>
		/// <param name="loggerId">The ID of the logger to delete.</param>
		/// <returns>An `ApiResponse` object representing the HTTP response from the API Management service.</returns>
		public VALRITO.Libraries.Api.ApiResponse DeleteApiManagementServiceLogger(string resourceGroupName, string serviceName, string loggerId)
		{
			// The raw response is returned and nothing is checked or thrown, so callers must
			// inspect the status themselves.
			return _azureApiConnection.Managment.HttpDelete($"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.ApiManagement/service/{serviceName}/loggers/{loggerId}", ApiVersion.V_2022_08_01);
		}



		/// <summary>
		/// Queries all Azure APIs of the service instance by tag.
		/// </summary>
		/// <param name="resourceGroupName">The name of the resource group that contains the API Management service.</param>
		/// <param name="serviceName">The name of the API Management service.</param>
		/// <returns>A list of all the APIs of the service instance by tag.</returns>
		public List<APITag> GetApiManagementServiceApisWithTags(string resourceGroupName, string serviceName)
		{
			// This is the apisByTags listing, so one API can appear once for each tag it carries.
			var apis = GetList<APITag>($"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.ApiManagement/service/{serviceName}/apisByTags", ApiVersion.V_2022_08_01);

			return apis;
		}

		/// <summary>
		/// Queries all Azure Tags of the service instance.
		/// </summary>
		/// <param name="resourceGroupName">The name of the resource group that contains the API Management service.</param>
		/// <param name="serviceName">The name of the API Management service.</param>
		/// <returns>A list of all the tags in the service instance.</returns>
		public TagCollection GetApiManagementServiceTags(string resourceGroupName, string serviceName)
		{
			var tags = Get<TagCollection>($"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.ApiManagement/service/{serviceName}/tags", ApiVersion.V_2022_08_01);

			return tags;
		}

		/// <summary>
		/// Queries all Tags associated with a specified API.
		/// </summary>
		/// <param name="resourceGroupName">The name of the resource group that contains the API Management service.</param>
		/// <param name="serviceName">The name of the API Management service.</param>
		/// <param name="apiId">Identifier of the API within the service instance.</param>
		/// <returns>List of all tags associated with the API.</returns>
		public TagCollection GetApiTags(string resourceGroupName, string serviceName, string apiId)
		{
			// This call uses the 2021-08-01 API version, unlike the other API Management calls
			// here, which use 2022-08-01. Keep that in mind if the response shape of TagCollection
			// changes.
			var tags = Get<TagCollection>($"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.ApiManagement/service/{serviceName}/apis/{apiId}/tags", ApiVersion.V_2021_08_01);

			return tags;
		}



		/// <summary>
		/// Retrieves all the metadata about the API
		/// </summary>
		/// <param name="resourceGroupName">The name of the resource group that contains the API Management service.</param>
		/// <param name="serviceName">The name of the API Management service.</param>
		/// <param name="apiId">Identifier of the API within the service instance.</param>
		/// <returns>API </returns>
		public API GetApi(string resourceGroupName, string serviceName, string apiId)
		{
			var api = Get<API>($"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.ApiManagement/service/{serviceName}/apis/{apiId}", ApiVersion.V_2022_08_01);

			return api;
		}


		/// <summary>
		/// Retrieves all the APIs based on resource group name and service name.
		/// </summary>
		/// <param name="resourceGroupName">The name of the resource group that contains the API Management service.</param>
		/// <param name="serviceName">The name of the API Management service.</param>
		/// <returns></returns>
		public List<API> GetApis(string resourceGroupName, string serviceName, List<string> excludeFilters = null)
		{
			var apis = GetList<API>($"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.ApiManagement/service/{serviceName}/apis", ApiVersion.V_2022_08_01);

			if (apis != null && apis.Count > 0 && excludeFilters != null && excludeFilters.Count > 0)
			{
				var filteredApis = new List<API>();

				foreach (var api in apis)
				{
					if (excludeFilters != null && !excludeFilters.Any(x => Regex.IsMatch(api.Name, x)))
					{
						filteredApis.Add(api);
					}
				}
				return filteredApis;
			}
			else
			{
				return apis;
			}
		}
		/// <summary>
		/// Retrieves all the operations based on resource group name, service namae, and apiId
		/// </summary>
		/// <param name="resourceGroupName">The name of the resource group that contains the API Management service.</param>
		/// <param name="serviceName">The name of the API Management service.</param>
		/// <param name="apiId">Identifier of the API within the service instance.</param>
		/// <returns></returns>
		public List<Operation> GetOperations(string resourceGroupName, string serviceName, string apiId)
		{
			var operations = GetList<Operation>($"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.ApiManagement/service/{serviceName}/apis/{apiId}/operations", ApiVersion.V_2022_08_01);

			return operations;
		}

		/// <summary>	
		/// Invokes the API based on the URI template, body, method and headers.
		/// </summary>
		/// <param name="urlTemplate">URL of the API to be invoked</param>
		/// <param name="body">Body of the API to be invoked</param>
		/// <param name="method">HTTP Method of the API to be invoked</param>
		/// <param name="headers">Headers of the API to be invoked</param>
		/// <returns>API response</returns>
		public ApiResponse InvokeApi(string urlTemplate, string body, Api.Requests.ApiRequestMethod method, Dictionary<string, string> headers, Flurl.QueryParamCollection queryParameters)
		{
			var query = queryParameters?.ToString();
			Api.Requests.ApiRequest request = new Api.Requests.ApiRequest()
			{
				Uri = string.IsNullOrEmpty(query) ? urlTemplate : urlTemplate + (urlTemplate.Contains("?") ? "&" : "?") + query,
				Body = body,
				Headers = headers,
				Method = method
			};

			return _azureApiConnection.SendRequest(request, AzureApiType.None);
		}

		/// <summary>	
		/// Retrieves all the products that the API is part of.
		/// </summary>
		/// <param name="resourceGroupName">The name of the resource group that contains the API Management service.</param>
		/// <param name="serviceName">The name of the API Management service.</param>
		/// <param name="apiId">Identifier of the API within the service instance.</param>
		/// <returns>List of products</returns>
		public List<ProductContract> GetApiProduct(string resourceGroupName, string serviceName, string apiId)
		{
			var products = GetList<ProductContract>($"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.ApiManagement/service/{serviceName}/apis/{apiId}/products", ApiVersion.V_2022_08_01);


			return products;
		}

		/// <summary>	
		/// Retrieves all the subscriptions of the service instance.
		/// </summary>
		/// <param name="resourceGroupName">The name of the resource group that contains the API Management service.</param>
		/// <param name="serviceName">The name of the API Management service.</param>
		/// <returns></returns>
		public List<SubscriptionContract> GetAPIManagementserviceSubscriptions(string resourceGroupName, string serviceName)
		{
			var subscriptionList = GetList<SubscriptionContract>($"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.ApiManagement/service/{serviceName}/subscriptions", ApiVersion.V_2022_08_01);


			return subscriptionList;
		}

		/// <summary>
		/// Retrieves all the product subscriptions details
		/// </summary>
		/// <param name="resourceGroupName">The name of the resource group that contains the API Management service.</param>
		/// <param name="serviceName">The name of the API Management service.</param>
		/// <param name="productId">Identifier of the product within the service instance.</param>
		/// <returns></returns>
		public List<SubscriptionContract> ProductSubscriptions(string resourceGroupName, string serviceName,string productId)
		{
			var subscriptionList = GetList<SubscriptionContract>($"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.ApiManagement/service/{serviceName}/products/{productId}/subscriptions", ApiVersion.V_2022_08_01);
			return subscriptionList;
		}

		/// <summary>
		/// Retrieves the secret key and sends a http post method
		/// </summary>
		/// <param name="resourceGroupName">The name of the resource group that contains the API Management service.</param>
		/// <param name="serviceName">The name of the API Management service.</param>
		/// <param name="sid">Subscription entity Identifier. The entity represents the association between a user and a product in API Management.</param>
		/// <returns></returns>
		public SubscriptionKeysContract SubscriptionSecrets(string resourceGroupName, string serviceName, string sid)
		{
			var subscriptionkeyList = Post<SubscriptionKeysContract>($"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.ApiManagement/service/{serviceName}/subscriptions/{sid}/listSecrets", ApiVersion.V_2022_08_01);

			return subscriptionkeyList;
		}

		/// <summary>
		/// Retrieves the policies of a particular API.
		/// </summary>
		/// <param name="resourceGroupName">The name of the resource group that contains the API Management service.</param>
		/// <param name="serviceName">The name of the API Management service.</param>
		/// <param name="apiId">Identifier of the API within the service instance.</param>
		/// <returns>Policy</returns>
		public Policies GetPoliciesByAPI(string resourceGroupName, string serviceName, string apiId)
		{
			var policies = Get<Policies>($"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.ApiManagement/service/{serviceName}/apis/{apiId}/policies", ApiVersion.V_2022_08_01);

			return policies;
		}

		/// <summary>
		///  Retrieves a policy based on the operation of a particular API.
		/// </summary>
		/// <param name="resourceGroupName">The name of the resource group that contains the API Management service.</param>
		/// <param name="serviceName">The name of the API Management service.</param>
		/// <param name="apiId">Identifier of the API within the service instance.</param>
		/// <param name="operationId">Identifier of the operation.</param>
		/// <returns></returns>
		public Policies GetPoliciesByAPIOperation(string resourceGroupName, string serviceName, string apiId,string operationId)
		{
			var policies = Get<Policies>($"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.ApiManagement/service/{serviceName}/apis/{apiId}/operations/{operationId}/policies", ApiVersion.V_2022_08_01);

			return policies;
		}

		/// <summary>
		/// Retrieves all the certificates.
		/// </summary>
		/// <param name="resourceGroupName">The name of the resource group that contains the API Management service.</param>
		/// <param name="serviceName">The name of the API Management service.</param>
		/// <param name="excludeFilters">List of certificates to exclude.</param>
		/// <returns></returns>
		public List<Certificate> GetCertificatesByServiceName(string resourceGroupName, string serviceName, List<string> excludeFilters = null)
		{
			var certificate = GetList<Certificate>($"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.ApiManagement/service/{serviceName}/certificates", ApiVersion.V_2022_08_01);

			if (certificate != null && certificate.Count > 0 && excludeFilters != null && excludeFilters.Count > 0)
			{
				var certificates = new List<Certificate>();

				foreach (var ct in certificate)
				{
					if (excludeFilters != null && !excludeFilters.Any(x => Regex.IsMatch(ct.Name, x)))
					{
						certificates.Add(ct);
					}
				}
				return certificates;
			}
			else
			{
				return certificate;
			}

			
		}

		/// <summary>
		/// Retrieves a certificate based on the certificageId.
		/// </summary>
		/// <param name="resourceGroupName">The name of the resource group that contains the API Management service.</param>
		/// <param name="serviceName">The name of the API Management service.</param>
		/// <param name="certificateId">Identifier of the certificate entity.</param>
		/// <returns></returns>
		public Certificate GetCertificateByServiceName(string resourceGroupName, string serviceName, string certificateId)
		{
			var certificate = Get<Certificate>($"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.ApiManagement/service/{serviceName}/certificates/{certificateId}", ApiVersion.V_2022_08_01);

			return certificate;
		}
	}
}
