/*
 * Database state codes 0 to 6, held in a byte, running from online to offline.
 */
namespace VALRITO.Models.Generic.Base.SQL.AvailabilityGroups
{
  public enum DatabaseState : byte
  {
    Online = 0,

    Restoring = 1,

    Recovering = 2,

    RecoveryPending = 3,

    Suspect = 4,

    Emergency = 5,

    Offline = 6
  }
}
