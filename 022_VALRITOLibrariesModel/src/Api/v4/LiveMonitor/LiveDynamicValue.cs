/*
 * One dynamic value, linked to its resource dynamic value by id.
 */
namespace VALRITO.Libraries.Model.Api.v4.LiveMonitor
{
	public class LiveDynamicValue
	{
		public int ResourceDynamicValueId { get; set; }
		public string Value { get; set; }
	}
}
