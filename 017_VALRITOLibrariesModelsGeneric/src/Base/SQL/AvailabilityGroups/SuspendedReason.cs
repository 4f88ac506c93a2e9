namespace VALRITO.Libraries.Models.Generic.Base.SQL.AvailabilityGroups
{
	/// <summary>
	/// Numbers are stored codes; renumbering breaks mapping of stored or received values.
	/// </summary>
	public enum SuspendedReason : byte
	{
		SuspendFromUser = 0,        //	Indicates the data synchronization suspended by user. For SQL Agent Jobs, it indicates suspension due to errors coming from the API running those jobs. For information about resuming data movement after you resolve the issue that caused the suspension, see Manually Resume a Secondary Database (SQL Server) (https://docs.microsoft.com/en-us/sql/database-engine/availability-groups/windows/manually-resume-a-secondary-database-sql-server).
		SuspendFromPartner = 1,     //	Indicates the partner suspended the data synchronization. For information about resuming data movement after you resolve the issue that caused the suspension, see Manually Resume a Secondary Database (SQL Server) (https://docs.microsoft.com/en-us/sql/database-engine/availability-groups/windows/manually-resume-a-secondary-database-sql-server).
		SuspendFromRedo = 2,        //	Indicates the failure in the redo process caused the data movement to be suspended. For information about resuming data movement after you resolve the issue that caused the suspension, see Manually Resume a Secondary Database (SQL Server) (https://docs.microsoft.com/en-us/sql/database-engine/availability-groups/windows/manually-resume-a-secondary-database-sql-server).
		SuspendFromCapture = 3,     //	Indicates the primary database is under a condition that could cause data loss during failover, for example when a primary database enters RESOLVING state during primary database role change or failover. It is automatically resumed after the database recovery is finished or secondary database is reinitialized.
		SuspendFromApply = 4,       //	Data synchronization is suspended when there is an apply failure. For information about resuming data movement after you resolve the issue that caused the suspension, see Manually Resume a Secondary Database (SQL Server) (https://docs.microsoft.com/en-us/sql/database-engine/availability-groups/windows/manually-resume-a-secondary-database-sql-server).
		SuspendFromRestart = 5,     //	Indicates that the data synchronization is suspended when the secondary database restarts. For information about resuming data movement after you resolve the issue that caused the suspension, see Manually Resume a Secondary Database (SQL Server) (https://docs.microsoft.com/en-us/sql/database-engine/availability-groups/windows/manually-resume-a-secondary-database-sql-server).
		SuspendFromUndo = 6,        //	Indicates the data movement is suspended when a database is waiting for the undo process to complete on the secondary database. You might be waiting a long time to resolve this state. It is automatically resumed after the undo operation is complete. 
		SuspendFromRevalidation = 7,//	Indicates data movement is suspended when some internal operation is in progress requiring data movement to be temporarily stopped. It is automatically resumed after the operation is complete.This is a new value available with SQL Server 2016.
		SuspendFromXrfUpdate = 8    //	Indicates data movement is suspended when some internal operation is in progress requiring data movement to be temporarily stopped. It is automatically resumed after the operation is complete.This is a new value available with SQL Server 2016 Service Pack 1.
	}
}
