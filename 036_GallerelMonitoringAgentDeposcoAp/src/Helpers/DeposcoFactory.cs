using System.Net.Http;
using Gallerel.Agent.Core.Services;
using Gallerel.MonitoringAgent.Deposco.App.Models.Settings;

namespace Gallerel.MonitoringAgent.Deposco.App.Helpers
{
    /// <summary>
    /// Builds the DeposcoInternal of a configuration, calling Deposco through the host's HTTP
    /// client factory.
    /// </summary>
    public static class DeposcoFactory
    {
        private static IHttpClientFactory _httpClientFactory;

        public static void SetHttpClientFactory(IHttpClientFactory httpClientFactory)
        {
            _httpClientFactory = httpClientFactory;
        }

        /// <summary>
        /// A null httpClientFactory takes the one set by SetHttpClientFactory.
        /// </summary>
        public static DeposcoInternal Create(DeposcoConfiguration configuration, ISettingsService<SettingsModel> settingsService, IHttpClientFactory httpClientFactory = null)
        {
            return new DeposcoInternal(configuration, new DeposcoApiService(configuration, settingsService, httpClientFactory ?? _httpClientFactory));
        }
    }
}
