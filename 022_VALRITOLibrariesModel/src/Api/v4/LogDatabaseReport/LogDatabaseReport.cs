/*
 * A log database report that bundles backup history, database information, server details, index
 * statistics and event counts per message type.
 */
using System.Collections.Generic;

namespace VALRITO.Libraries.Model.Api.v4.LogDatabaseReport
{
	public class LogDatabaseReport
	{
		public List<LogDatabaseReportBackup> Backups { get; set; }
		public LogDatabaseReportInformation Information { get; set; }
		public LogDatabaseReportServer Server { get; set; }
		public List<LogDatabaseReportIndex> Indexes { get; set; }
		public List<LogDatabaseReportEventCount> EventCount { get; set; }
	}
}
