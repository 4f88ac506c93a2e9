/*
 * Synchronization health as byte codes: 0 is not healthy, 1 partially healthy, 2 healthy.
 */
namespace VALRITO.Models.Generic.Base.SQL.AvailabilityGroups
{
  public enum SynchronizationHealth : byte
  {
    NotHealthy = 0,

    PartiallyHealthy = 1,

    Healthy = 2
  }
}
