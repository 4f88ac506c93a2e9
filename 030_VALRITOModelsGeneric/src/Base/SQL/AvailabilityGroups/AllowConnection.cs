/*
 * Which connections a replica allows, stored as byte codes 0 to 3.
 */
namespace VALRITO.Models.Generic.Base.SQL.AvailabilityGroups
{
  public enum AllowConnection : byte
  {
    No = 0,

    ReadOnly = 1,

    All = 2,

    ReadWrite = 3
  }
}
