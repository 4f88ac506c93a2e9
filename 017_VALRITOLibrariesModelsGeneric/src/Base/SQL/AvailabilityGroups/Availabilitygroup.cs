/*
 * Availability group with its id, name, DTC flag, listeners and replicas.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VALRITO.Libraries.Models.Generic.Base.SQL.AvailabilityGroups
{
    public class AvailabilityGroup
    {
        public Guid AvailabilityGroupId { get; set; }
        public string Name { get; set; }
        public bool DtcSupport { get; set; }
        public List<Listener> Listeners { get; set; }
        public List<Replica> Replicas { get; set; }

        public Replica GetPrimaryReplica()
        {
            // Single throws unless exactly one replica is primary, so both zero and two primaries
            // fail.
            return Replicas.Single(ag => ag.IsPrimary);
        }

        public List<Replica> GetSecondaryReplicas()
        {
            // Returns a new list of every non-primary replica; the list is empty when no replica
            // is secondary.
            return Replicas.Where(ag => !ag.IsPrimary).ToList();
        }
    }
}
