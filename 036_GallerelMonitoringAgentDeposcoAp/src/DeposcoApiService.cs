using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Gallerel.Agent.Core.Services;
using Gallerel.MonitoringAgent.Deposco.App.Helpers;
using Gallerel.MonitoringAgent.Deposco.App.Helpers.Actions;
using Gallerel.MonitoringAgent.Deposco.App.Helpers.Authentication;
using Gallerel.MonitoringAgent.Deposco.App.Models.Deposco;
using Gallerel.MonitoringAgent.Deposco.App.Models.DeposcoApiResponses;
using Gallerel.MonitoringAgent.Deposco.App.Models.Settings;
using log4net;
using Newtonsoft.Json;
using VALRITO.Libraries.Api.Requests;

namespace Gallerel.MonitoringAgent.Deposco.App
{
    /// <summary>
    /// Reads new sales orders from the Deposco REST API of one configuration, through the agent's
    /// REST client helper. A failed call is logged and returned as a response with no orders and its
    /// Exception set.
    /// </summary>
    public class DeposcoApiService
    {
        private static readonly ILog _logger = LogManager.GetLogger("Gallerel Monitoring Agent - (Deposco Api Service)");

        private readonly DeposcoConfiguration _configuration;
        private readonly ISettingsService<SettingsModel> _settingsService;
        private readonly IRestClientHelper _restClientHelper;

        public DeposcoApiService(DeposcoConfiguration configuration, ISettingsService<SettingsModel> settingsService, IHttpClientFactory httpClientFactory)
        {
            _configuration = configuration;
            _settingsService = settingsService;
            _restClientHelper = new RestClientHelper(httpClientFactory);
        }

        /// <summary>
        /// All new sales orders of the trading partner; a null partner gives those of every partner.
        /// </summary>
        public Task<PartnerSalesOrdersResponse> GetAllNewSalesOrders(string tradingPartner)
        {
            return GetNewSalesOrders(tradingPartner, DeposcoApiHelper.NewSalesOrdersUrl(_configuration, ("tradingPartner", tradingPartner)));
        }

        /// <summary>
        /// At most maxNumberOfOrders new sales orders of the trading partner that are older than its
        /// new-orders warning time span (its own, else the configuration's).
        /// </summary>
        public Task<PartnerSalesOrdersResponse> GetNewSalesOrdersOlderThanWarningTimeSpan(string tradingPartner, int maxNumberOfOrders)
        {
            var threshold = ActionsHelper.GetTimeSpanThreshold(_settingsService, _configuration.Name, tradingPartner, CategoryTypes.NEWSALESORDERS.CategoryId, out _);
            var url = DeposcoApiHelper.NewSalesOrdersUrl(_configuration, ("tradingPartner", tradingPartner),
                ("createdBefore", (DateTimeOffset.UtcNow - threshold.WarningTimeSpan).ToString("o")), ("pageSize", maxNumberOfOrders));

            return GetNewSalesOrders(tradingPartner, url);
        }

        /// <summary>
        /// New sales orders of every trading partner planned to ship before the given time.
        /// </summary>
        public Task<PartnerSalesOrdersResponse> GetNewSalesOrdersToShipBy(DateTimeOffset shipBy)
        {
            return GetNewSalesOrders(null, DeposcoApiHelper.NewSalesOrdersUrl(_configuration, ("plannedShipBefore", shipBy.ToString("o"))));
        }

        private async Task<PartnerSalesOrdersResponse> GetNewSalesOrders(string tradingPartner, string url)
        {
            var response = new PartnerSalesOrdersResponse { PartnerName = tradingPartner };
            try
            {
                var apiResponse = await _restClientHelper.SendRequest(new ApiRequest
                {
                    Uri = url,
                    Method = ApiRequestMethod.Get,
                    Headers = new Dictionary<string, string>
                    {
                        ["Authorization"] = "Basic " + new DeposcoAuthentication(_configuration.UserName, _configuration.Password).CreateAuthorizationHeader(),
                        ["Accept"] = "application/json"
                    }
                });
                if (apiResponse.Exception != null)
                {
                    ExceptionDispatchInfo.Throw(apiResponse.Exception);
                }

                var orders = JsonConvert.DeserializeObject<PartnerSalesOrdersResponse>(apiResponse.Body, new JsonSerializerSettings { DateParseHandling = DateParseHandling.DateTimeOffset });
                response.Order = orders?.Order ?? new List<Order>();
            }
            catch (Exception exception)
            {
                _logger.Error($"Could not get new sales orders from the Deposco configuration '{_configuration.Name}'. Exception: {exception}");
                response.Exception = exception;
                response.ExceptionMessage = exception.Message;
            }

            return response;
        }
    }
}
