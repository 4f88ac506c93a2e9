/*
 * Per-database state within a replica: identity, whether it is local, synchronization state and
 * health, and suspension. DatabaseState and SuspendedReason are nullable, so absent values stay
 * null.
 */
using System;

namespace VALRITO.Libraries.Models.Generic.Base.SQL.AvailabilityGroups
{
    public class Database
    {
        public Guid DatabaseId { get; set; }
        public string DatabaseName { get; set; }
        public bool IsLocal { get; set; }
        public SynchronizationState SynchronizationState { get; set; }
        public SynchronizationHealth SynchronizationHealth { get; set; }
        public DatabaseState? DatabaseState { get; set; }
        public bool IsSuspended { get; set; }
        public SuspendedReason? SuspendedReason { get; set; }
    }
}
