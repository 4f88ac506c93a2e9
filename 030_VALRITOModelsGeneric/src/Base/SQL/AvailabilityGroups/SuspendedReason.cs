/*
 * Byte codes 0 to 8 naming what suspended a replica database: the user, the partner, redo,
 * capture, apply, restart, undo, revalidation or XRF update.
 */
namespace VALRITO.Models.Generic.Base.SQL.AvailabilityGroups
{
  /// <summary>
  /// from sys.dm_hadr_database_replica_states
  /// </summary>
  public enum SuspendedReason : byte
  {
    SuspendFromUser = 0,

    SuspendFromPartner = 1,

    SuspendFromRedo = 2,

    SuspendFromCapture = 3,

    SuspendFromApply = 4,

    SuspendFromRestart = 5,

    SuspendFromUndo = 6,

    SuspendFromRevalidation = 7,

    SuspendFromXrfUpdate = 8
  }
}
