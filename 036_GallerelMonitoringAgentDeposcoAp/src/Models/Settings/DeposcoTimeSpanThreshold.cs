/*
 * A threshold that also carries a list of SpecificSalesOrders. The constructor starts the list
 * empty. AddSpecificSalesOrders recreates the list if it has been set to null, so appending never
 * fails on a null list.
 */
using System.Collections.Generic;
using Gallerel.MonitoringAgent.Deposco.App.Helpers.RemoteConfiguration;

namespace Gallerel.MonitoringAgent.Deposco.App.Models.Settings
{
    public class DeposcoTimeSpanThreshold : TimeSpanThreshold
    {
        public DeposcoTimeSpanThreshold()
        {
            this.SpecificSalesOrders = new List<SpecificSalesOrders>();
        }
        public List<SpecificSalesOrders> SpecificSalesOrders { get; set; }

        public void AddSpecificSalesOrders(SpecificSalesOrders specific)
        {
            if(this.SpecificSalesOrders == null)
            {
                this.SpecificSalesOrders = new List<SpecificSalesOrders>();
            }
            this.SpecificSalesOrders.Add(specific);
        }
    }
}
