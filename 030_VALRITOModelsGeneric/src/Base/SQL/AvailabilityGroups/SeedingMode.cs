/*
 * Seeding mode as a byte code, with uppercase member names.
 */
namespace VALRITO.Models.Generic.Base.SQL.AvailabilityGroups
{
  public enum SeedingMode : byte
  {
    AUTOMATIC = 0,

    MANUAL = 1
  }
}
