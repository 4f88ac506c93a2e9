/*
 * Replica failover mode as a byte: automatic is 0 and manual is 1.
 */
namespace VALRITO.Models.Generic.Base.SQL.AvailabilityGroups
{
  public enum FailoverMode : byte
  {
    Automatic = 0,

    Manual = 1
  }
}
