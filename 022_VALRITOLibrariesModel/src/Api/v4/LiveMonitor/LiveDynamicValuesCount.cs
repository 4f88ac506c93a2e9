/*
 * Number of values recorded for one resource dynamic value id.
 */
namespace VALRITO.Libraries.Model.Api.v4.LiveMonitor
{
	public class LiveDynamicValuesCount
	{
		public int ResourceDynamicValueId { get; set; }
		public int TotalNumberOfValues { get; set; }
	}
}
