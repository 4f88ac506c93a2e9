/*
 * Fragmentation statistics for one table index: type, average fragmentation percent, fragment
 * count, average fragment size in pages and page count.
 */
namespace VALRITO.Libraries.Model.Api.v4.LogDatabaseReport
{
	public class LogDatabaseReportIndex
	{
		public string Table { get; set; }
		public string Index { get; set; }
		public string IndexType { get; set; }
		public double AvgFragInPercent { get; set; }
		public long FragmentCount { get; set; }
		public double AvgFragmentSizeInPages { get; set; }
		public long PageCount { get; set; }
	}
}
