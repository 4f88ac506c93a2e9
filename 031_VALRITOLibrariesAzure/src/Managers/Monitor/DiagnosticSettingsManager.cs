using VALRITO.Libraries.Api;
using VALRITO.Libraries.Api.Exceptions;
using VALRITO.Libraries.Azure.Connections.Interfaces;
using VALRITO.Libraries.Azure.Models;
using VALRITO.Libraries.Azure.Models.Monitor.DiagnosticSettings;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Net;

namespace VALRITO.Libraries.Azure.Managers.Monitor
{
    /// <summary>
    /// Manages diagnostics settings
    /// </summary>
    public class DiagnosticSettingsManager : _BaseResourceManager
    {
        public DiagnosticSettingsManager(IAzureApiConnection azureConnectionManager, string subscriptionId)
            : base(azureConnectionManager, subscriptionId) { }

        #region GetList
        /// <summary>
        /// Returns a list of diagnostic settings for the specified resource.
        /// </summary>
        /// <param name="resourceUri">The identifier of the resource.</param>
        public List<DiagnosticSettingsResource> GetDiagnosticSettingsByResourceId(string resourceUri)
        {
            // This uses the 2017-05-01-preview API with a lowercase provider segment, while the
            // other diagnostic settings calls use 2021-05-01-preview, so results may differ in
            // shape between the two list methods.
            return GetList<DiagnosticSettingsResource>($"{resourceUri}/providers/microsoft.insights/diagnosticSettings", ApiVersion.V_2017_05_01_preview);
        }

        /// <summary>
        /// Returns a list of diagnostic settings for the specified WebSite's resource.
        /// </summary>
        /// <param name="resourceGroupName">Name of the resource group.</param>
        /// <param name="webSiteName">Name of the webSite.</param>
        public List<DiagnosticSettingsResource> GetDiagnosticSettingsByWebSite(string resourceGroupName, string webSiteName)
        {
            // This reads the site's logs configuration under Microsoft.Web rather than the
            // Insights diagnostic settings, using its own API version, and maps the result onto
            // the same model.
            return GetList<DiagnosticSettingsResource>($"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.Web/sites/{webSiteName}/config/logs", ApiVersion.V_2022_03_01);
        }

        /// <summary>
        /// Gets a list of diagnostic settings for the specified resource used for logging.
        /// </summary>
        /// <param name="resourceUri">The identifier of the resource.</param>
        public List<DiagnosticSettingsResource> GetDiagnosticSettingsByResourceUri(string resourceUri)
        {
            // Same route as the resource-ID lookup but with the newer API version used by create
            // and delete.
            return GetList<DiagnosticSettingsResource>($"{resourceUri}/providers/Microsoft.Insights/diagnosticSettings", ApiVersion.V_2021_05_01_preview);
        }
        #endregion

        #region Create/Update
        /// <summary>
        /// Creates or updates the diagnostic setting for the resource.
        /// </summary>
        /// <param name="resourceUri">The identifier of the resource.</param>
        /// <param name="name">The name of the diagnostic setting.</param>
        /// <param name="body">json body.</param>
        public DiagnosticSettingsResource CreatesOrUpdatesDiagnosticsSettings(string resourceUri, string name, string body)
        {
            // The path gets a leading slash here, while the list methods pass the resource URI
            // without one; resourceUri is used as given and is not escaped.
            var path = $"/{resourceUri}/providers/Microsoft.Insights/diagnosticSettings/{name}";
            var response = _azureApiConnection.Managment.HttpPut(path, body, ApiVersion.V_2021_05_01_preview);
            ThrowExceptionIf(response);

            // The body of the 200 response is read back as the stored setting rather than echoing
            // the request body, so the returned object reflects what the service kept.
            return JsonConvert.DeserializeObject<DiagnosticSettingsResource>(response.Body);
        }
        #endregion

        #region Delete
        /// <summary>
        /// Deletes existing diagnostic settings for the specified resource.
        /// </summary>
        /// <param name="resourceUri">The identifier of the resource.</param>
        /// <param name="name">The name of the diagnostic setting.</param>
        public HttpStatusCode DeleteDiagnosticsSettings(string resourceUri, string name)
        {
            var path = $"/{resourceUri}/providers/Microsoft.Insights/diagnosticSettings/{name}";
            var response = _azureApiConnection.Managment.HttpDelete(path, ApiVersion.V_2021_05_01_preview);
            ThrowExceptionIf(response);

            // Because failures throw, this value can only be OK when the method returns normally.
            return response.StatusCode;
        }
        #endregion

        /// <summary>
        /// Throws the exception.
        /// </summary>
        /// <param name="apiResponse">response from network</param>
        private static void ThrowExceptionIf(ApiResponse apiResponse)
        {
            // Any status other than 200 OK is treated as failure, including other 2xx codes such
            // as 201 Created or 204 No Content, so callers only ever get a result after a 200
            // response.
            if (apiResponse.Exception != null || apiResponse.StatusCode != HttpStatusCode.OK)
            {
                throw new ApiResponseException(apiResponse);
            }
        }
    }
}
