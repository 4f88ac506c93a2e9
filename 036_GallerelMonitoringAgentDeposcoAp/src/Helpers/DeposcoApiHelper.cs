using Flurl;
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
        /// The tenant's new sales orders, e.g.
        /// https://host/integration/TENANT/api/v1/orders?type=Sales%20Order&amp;status=New
        /// </summary>
        public static Url NewSalesOrdersUrl(DeposcoConfiguration configuration)
        {
            return configuration.APIBaseUri
                .AppendPathSegments("integration", configuration.TenantCode, "api", "v1", "orders")
                .SetQueryParams(new { type = SalesOrderType, status = NewStatus });
        }
    }
}
