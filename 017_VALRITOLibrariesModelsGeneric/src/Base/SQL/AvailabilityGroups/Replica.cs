/*
 * One server's replica within a group: its primary flag, availability and failover modes, allowed
 * connections for each role, seeding mode and hosted databases. AvailabilityGroup uses IsPrimary
 * to pick the primary replica.
 */
using System;
using System.Collections.Generic;

namespace VALRITO.Libraries.Models.Generic.Base.SQL.AvailabilityGroups
{
    public class Replica
    {
        public Guid ReplicaId { get; set; }
        public string ServerName { get; set; }
        public bool IsPrimary { get; set; }
        public AvailabilityMode AvailabilityMode { get; set; }
        public FailoverMode FailoverMode { get; set; }
        public AllowConnection PrimaryRoleAllowConnections { get; set; }
        public AllowConnection SecondaryRoleAllowConnections { get; set; }
        public SeedingMode SeedingMode { get; set; }
        public List<Database> Databases { get; set; }
    }
}
