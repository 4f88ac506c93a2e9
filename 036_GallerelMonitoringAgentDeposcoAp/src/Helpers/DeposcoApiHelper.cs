using System;
using System.Linq;
using Gallerel.MonitoringAgent.Deposco.App.Models.Settings;

namespace Gallerel.MonitoringAgent.Deposco.App.Helpers
{
    /// <summary>
    /// Addresses of the Deposco REST API calls the agent makes.
    /// </summary>
    public static class DeposcoApiHelper
    {
        public const string SalesOrderType = "Sales Order";
        public const string NewStatus = "New";

        /// <summary>
        /// The tenant's new sales orders, with those of the further query parameters that have a
        /// value, e.g. https://host/integration/TENANT/api/v1/orders?type=Sales%20Order&amp;status=New&amp;tradingPartner=ACME
        /// </summary>
        public static string NewSalesOrdersUrl(DeposcoConfiguration configuration, params (string Name, object Value)[] query)
        {
            var parameters = new (string Name, object Value)[] { ("type", SalesOrderType), ("status", NewStatus) }
                .Concat(query)
                .Where(parameter => parameter.Value != null)
                .Select(parameter => $"{parameter.Name}={Uri.EscapeDataString(parameter.Value.ToString())}");

            return $"{configuration.APIBaseUri.TrimEnd('/')}/integration/{Uri.EscapeDataString(configuration.TenantCode)}/api/v1/orders?{string.Join("&", parameters)}";
        }
    }
}
