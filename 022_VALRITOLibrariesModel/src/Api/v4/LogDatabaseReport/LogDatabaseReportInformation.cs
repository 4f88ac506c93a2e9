/*
 * General facts about a log database, with two derived values: SpaceFree is Size minus SpaceUsed,
 * and DaysLeft is DaysToSplitDatabaseOn minus Days.
 */
using System;
using System.Collections.Generic;

namespace VALRITO.Libraries.Model.Api.v4.LogDatabaseReport
{
	public class LogDatabaseReportInformation
	{
		public string Name { get; set; }
		public string Owner { get; set; }
		public string RecoveryModel { get; set; }
		public DateTime Created { get; set; }
		public DateTime StartDate { get; set; }
		public DateTime EndDate { get; set; }
		public long Size { get; set; }
		public long SpaceUsed { get; set; }
		public long SpaceFree { get { return Size - SpaceUsed; } }
		public long SizeToSplitDatabaseOn { get; set; }
		public long Days { get; set; }
		/// <summary>
		/// For example, 30 split days and Days of 12 give 18; once Days passes the limit, the
		/// result is negative.
		/// </summary>
		public long DaysLeft { get { return DaysToSplitDatabaseOn - Days; } }
		public long DaysToSplitDatabaseOn { get; set; }
		public int CompatibilityLevel { get; set; }
		public List<LogDatabaseReportFile> Files { get; set; }
	}
}
