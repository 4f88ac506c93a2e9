/*
 * Page model for a list of sales orders. Both constructors start Order as an empty list, SortIcon
 * defaults to an empty string, and IncludeAllSalesOrders defaults to false.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Gallerel.MonitoringAgent.Deposco.App.Models.DeposcoApiResponses;

namespace Gallerel.MonitoringAgent.Deposco.App.Models.ViewModels
{

    #region Responses
    public class SalesOrdersView : BaseViewModels
    {       
        public SalesOrdersView(string modalTitle) : base(modalTitle)
        {
            Order = new List<Order>();
        }
        public List<Order> Order { get; set; }

        public SalesOrdersView()
        {
            Order = new List<Order>();
        }
        public string SortIcon { get; set; } = "";

        public bool IncludeAllSalesOrders { get; set; }
    }
}
#endregion
