namespace VALRITO.Libraries.Models.Generic.Base.SQL.AvailabilityGroups
{
	/// <summary>
	/// Byte-backed values; keep the numbers when adding members.
	/// </summary>
	public enum AllowConnection : byte
	{
		No = 0,
		ReadOnly = 1,
		All = 2,
		ReadWrite = 3
	}

	public enum AvailabilityMode : byte
	{
		AsynchronousCommit = 0,
		SynchronousCommit = 1,
		/// <summary>
		/// Value 4 is deliberate; 2 and 3 are unused.
		/// </summary>
		ConfigurationOnly = 4
	}

	public enum FailoverMode : byte
	{
		Automatic = 0,
		Manual = 1
	}

	/// <summary>
	/// Member names are upper-case, unlike the other enums here.
	/// </summary>
	public enum SeedingMode : byte
	{
		AUTOMATIC = 0,      //	SQL Server handles seeding.
		MANUAL = 1          //	You must initialize the secondary databases manually.
	}
}
