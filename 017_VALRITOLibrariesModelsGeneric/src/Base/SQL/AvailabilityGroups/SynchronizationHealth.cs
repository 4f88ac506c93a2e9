namespace VALRITO.Libraries.Models.Generic.Base.SQL.AvailabilityGroups
{
	/// <summary>
	/// Ordered from worst to best; comparisons by number depend on this.
	/// </summary>
	public enum SynchronizationHealth : byte
	{
		NotHealthy = 0, //	None of the replicas are running and synchronized with the primary replica.
		PartiallyHealthy = 1, //At least one replica is running and synchronized with the primary.
		Healthy = 2		//	All replicas are running and synchronized with the primary.
	}
}
