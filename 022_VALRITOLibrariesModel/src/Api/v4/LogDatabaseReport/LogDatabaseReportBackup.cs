/*
 * One database backup record: id, type, time and size, with an optional id of a last full backup.
 */
using System;

namespace VALRITO.Libraries.Model.Api.v4.LogDatabaseReport
{
	public class LogDatabaseReportBackup
	{
		public Guid LogDatabaseReportBackupId { get; set; }
		public string Type { get; set; }
		public DateTime Datetime { get; set; }
		public long Size { get; set; }
		public Guid? LastFull_LogDatabaseReportBackupId { get; set; }
	}
}
