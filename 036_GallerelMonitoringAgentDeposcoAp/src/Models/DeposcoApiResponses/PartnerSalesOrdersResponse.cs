/*
 * Holds one partner's sales orders read from JSON, where the "order" array maps onto Order. The
 * constructor starts Order empty, so a reply without that array leaves an empty list rather than
 * null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Gallerel.MonitoringAgent.Deposco.App.Models.DeposcoApiResponses
{
    public class PartnerSalesOrdersResponse : DeposcoApiServiceBaseResponse
    {
        public string PartnerName { get; set; }

        [JsonProperty(PropertyName = "order")]
        public List<Order> Order { get; set; }

        public PartnerSalesOrdersResponse() 
        {
            this.Order = new List<Order>();
        }
    }

}
