using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Gallerel.MonitoringAgent.Deposco.App.Models.DeposcoApiResponses;
using Gallerel.MonitoringAgent.Deposco.App.Models.Settings;

namespace Gallerel.MonitoringAgent.Deposco.App
{
    /// <summary>
    /// One configured Deposco tenant as last read: its new sales orders per trading partner and,
    /// of those, the ones planned to ship by the end of today (SLA today).
    /// </summary>
    public class DeposcoInternal
    {
        private readonly DeposcoApiService _deposcoApiService;
        private List<PartnerSalesOrdersResponse> _newSalesOrders = new();
        private List<PartnerSalesOrdersResponse> _newSalesOrdersSlaToday = new();

        public DeposcoInternal(DeposcoConfiguration configuration, DeposcoApiService deposcoApiService)
        {
            Configuration = configuration;
            _deposcoApiService = deposcoApiService;
        }

        public DeposcoConfiguration Configuration { get; }

        /// <summary>
        /// Why the last read failed; null when it succeeded.
        /// </summary>
        public Exception Exception { get; private set; }

        /// <summary>
        /// Reads the new sales orders again from the Deposco API.
        /// </summary>
        public async Task Init()
        {
            var newSalesOrders = await _deposcoApiService.GetAllNewSalesOrders(null);
            var slaToday = await _deposcoApiService.GetNewSalesOrdersToShipBy(new DateTimeOffset(DateTime.Today.AddDays(1)));

            Exception = newSalesOrders.Exception ?? slaToday.Exception;
            _newSalesOrders = ByTradingPartner(newSalesOrders);
            _newSalesOrdersSlaToday = ByTradingPartner(slaToday);
        }

        public List<PartnerSalesOrdersResponse> GetTradingPartnersNewSalesOrdersResponse()
        {
            return _newSalesOrders;
        }

        public List<PartnerSalesOrdersResponse> GetTradingPartnersNewSalesOrdersSlaTodayResponse()
        {
            return _newSalesOrdersSlaToday;
        }

        private static List<PartnerSalesOrdersResponse> ByTradingPartner(PartnerSalesOrdersResponse response)
        {
            return response.Order.GroupBy(order => order.TradingPartner)
                .Select(partner => new PartnerSalesOrdersResponse { PartnerName = partner.Key, Order = partner.ToList() })
                .ToList();
        }
    }
}
