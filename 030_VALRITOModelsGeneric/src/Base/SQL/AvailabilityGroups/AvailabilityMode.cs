/*
 * Replica commit modes as byte codes; configuration-only is 4, skipping 2 and 3.
 */
namespace VALRITO.Models.Generic.Base.SQL.AvailabilityGroups
{
  public enum AvailabilityMode : byte
  {
    AsynchronousCommit = 0,

    SynchronousCommit = 1,

    ConfigurationOnly = 4
  }
}
