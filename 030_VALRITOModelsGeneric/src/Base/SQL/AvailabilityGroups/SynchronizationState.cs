/*
 * Synchronization states of a replica database as byte codes 0 to 4.
 */
namespace VALRITO.Models.Generic.Base.SQL.AvailabilityGroups
{
  public enum SynchronizationState : byte
  {
    NotSynchronizing = 0,

    Synchronizing = 1,

    Synchronized = 2,

    Reverting = 3,

    Initializing = 4
  }
}
