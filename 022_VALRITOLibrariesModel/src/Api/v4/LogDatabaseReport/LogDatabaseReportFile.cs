/*
 * One database file's details. SpaceFree is derived: Size 500 with SpaceUsed 120 gives 380.
 */
namespace VALRITO.Libraries.Model.Api.v4.LogDatabaseReport
{
	public class LogDatabaseReportFile
	{
		public string Name { get; set; }
		public string Filename { get; set; }
		public string Filegroup { get; set; }
		public long Size { get; set; }
		public long SpaceUsed { get; set; }
		/// <summary>
		/// Goes negative if SpaceUsed exceeds Size; nothing clamps it.
		/// </summary>
		public long SpaceFree { get { return Size - SpaceUsed; } }
		public long? MaxSize { get; set; }
		public string AutoGrowth { get; set; }
		public string FileType { get; set; }
	}
}
