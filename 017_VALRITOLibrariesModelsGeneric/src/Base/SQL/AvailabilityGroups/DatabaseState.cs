namespace VALRITO.Libraries.Models.Generic.Base.SQL.AvailabilityGroups
{
	/// <summary>
	/// Byte values map to numeric database state codes, so they must not be renumbered.
	/// </summary>
	public enum DatabaseState : byte
	{
		Online = 0,     //	The database is online.
		Restoring = 1,  //	The secondary database is being restored. This state occurs only on secondary databases. (ALWAYS_ON_SECONDARY_PENDING)
		Recovering = 2, //	The database is being recovered. A database is not available while it is recovering. When the recovery process is finished, the database state changes to ONLINE. (ALWAYS_ON_SECONDARY_PENDING)
		RecoveryPending = 3, //	SQL Server has encountered a resource-related error during recovery. The database is not recovered. (ALWAYS_ON_SECONDARY_PENDING)
		Suspect = 4, // The database is in suspect state and is not ready for the recovery process. In certain cases, the database might remain in suspect state even after a successful recovery. For more information, see Error Recovering and Marking SQL Server Databases as SUSPECT (https://go.microsoft.com/fwlink/?LinkId=737130). (ALWAYS_ON_SECONDARY_PENDING)
		Emergency = 5, //	Indicates that the user has changed the database and set the status to EMERGENCY. For example, a salvage, in which rows might be missing or transactionally inconsistent. This state can occur only on primary.
		Offline = 6  //The secondary database is currently offline in the availability group because the secondary replica is disconnected or has an unknown status. When the database is in the OFFLINE state, the database is not synchronizing. As a result, no redo is occurring. In addition, no positions, such as last_commit_lsn and end_of_log_lsn, are being sent by the offline secondary database. This value is included in the output of thesys.dm_hadr_database_replica_states dynamic management view.
	}
}
