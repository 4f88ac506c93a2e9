namespace VALRITO.Libraries.Models.Generic.Base.SQL.AvailabilityGroups
{
	/// <summary>
	/// Numeric codes of replica synchronization state; keep values fixed.
	/// </summary>
	public enum SynchronizationState : byte
	{
        NotSynchronizing = 0,   //	This secondary database is disconnected from the primary database, or the primary database is not sending wal to this to the secondary database.
        Synchronizing = 1,      //	Data synchronization is in progress on the data synchronization thread. The data synchronization thread is primarily responsible for pushing the data in the primary data to the secondary replica and transforming the synchronization state to Synchronized. 
        Synchronized = 2,       //	The data is synchronized between the primary and the secondary replicas. If the availability mode is synchronous commit, any update made to the primary database data is synchronously updated in the primary and secondary replica.
        Reverting = 3,          //	The database replica is inactive and the secondary replica is getting a fresh snapshot of the database from the primary replica.
        Initializing = 4        //	The database replica is waiting for the synchronization data transfer to begin and establish to communicate with another database replica.
	}
}
