/*
 * Plain data shapes for a SQL availability group: the group owns listeners and replicas, each
 * replica owns its databases, and the group's two helpers split the replicas by IsPrimary.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VALRITO.Models.Generic.Base.SQL.AvailabilityGroups
{
    public class AvailabilityGroup
    {
        public Guid AvailabilityGroupId { get; set; }
        public string Name { get; set; }
        public bool DtcSupport { get; set; }
        public List<Listener> Listeners { get; set; }
        public List<Replica> Replicas { get; set; }

        /// <summary>
        /// Single throws InvalidOperationException when no replica, or more than one, is marked
        /// primary, and Replicas must not be null.
        /// </summary>
        public Replica GetPrimaryReplica()
        {
            return Replicas.Single(ag => ag.IsPrimary);
        }
        /// <summary>
        /// Builds a new list on each call; it is empty when every replica is primary or Replicas is
        /// empty.
        /// </summary>
        public List<Replica> GetSecondaryReplicas()
        {
            return Replicas.Where(ag => ag.IsPrimary == false).ToList();
        }
    }

    public class Database
    {
        public Guid DatabaseId { get; set; }
        public string DatabaseName { get; set; }
        public bool IsLocal { get; set; }
        public SynchronizationState SynchronizationState { get; set; }
        public SynchronizationHealth SynchronizationHealth { get; set; }
        /// <summary>
        /// DatabaseState and SuspendedReason are nullable and can be left null, while
        /// SynchronizationState and SynchronizationHealth always hold an enum value.
        /// </summary>
        public DatabaseState? DatabaseState { get; set; }
        public bool IsSuspended { get; set; }
        public SuspendedReason? SuspendedReason { get; set; }
    }
    public class Listener
    {
        public Guid ListenerId { get; set; }
        public string DnsName { get; set; }
        public int Port { get; set; }
    }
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
