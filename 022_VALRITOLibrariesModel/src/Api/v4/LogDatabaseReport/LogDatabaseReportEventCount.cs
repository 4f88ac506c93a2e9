/*
 * Event statistics for one message type: count, first and last event times, processing time and
 * size figures, and counts per processing state.
 */
using System;

namespace VALRITO.Libraries.Model.Api.v4.LogDatabaseReport
{
	public class LogDatabaseReportEventCount
	{
		/// <summary>
		/// Config.MessageType resolves through the enclosing VALRITO.Libraries.Model namespace, so
		/// no using directive is needed.
		/// </summary>
		public Config.MessageType MessageType { get; set; }
		public long Count { get; set; }
		public long AverageProcessingTime { get; set; }
		public DateTimeOffset FirstEvent { get; set; }
		public DateTimeOffset LastEvent { get; set; }
		public long MinSize { get; set; }
		public long MaxSize { get; set; }
		public long AverageSize { get; set; }
		public long TotalSize { get; set; }
		public long ReindexingCount { get; set; }
		public long UnprocessedCount { get; set; }
		public long CountedCount { get; set; }
		public long ProcessedCount { get; set; }
		public long CompletedWithWarningsCount { get; set; }
		public long FailedCount { get; set; }
	}
}
