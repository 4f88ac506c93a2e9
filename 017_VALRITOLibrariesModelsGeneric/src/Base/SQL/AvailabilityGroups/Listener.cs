/*
 * Network endpoint of a listener: its id, DNS name and port.
 */
using System;

namespace VALRITO.Libraries.Models.Generic.Base.SQL.AvailabilityGroups
{
    public class Listener
    {
        public Guid ListenerId { get; set; }
        public string DnsName { get; set; }
        public int Port { get; set; }
    }
}
