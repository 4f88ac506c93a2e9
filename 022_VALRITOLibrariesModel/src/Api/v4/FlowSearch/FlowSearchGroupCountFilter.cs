/*
 * Gives the base group count filter a flow search name and adds nothing.
 */
using GroupCountFilter = VALRITO.Libraries.Model.Config.GroupCountFilter;
namespace VALRITO.Libraries.Model.Api.v4.FlowSearch
{
	public class FlowSearchGroupCountFilter : GroupCountFilter
	{
	}
}
