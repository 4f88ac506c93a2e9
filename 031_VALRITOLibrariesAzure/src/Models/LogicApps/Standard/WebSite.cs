/*
 * Logic App Standard site model that uses SiteProperties and adds nothing.
 */
using VALRITO.Libraries.Azure.Models.AppServices.WebSites;

namespace VALRITO.Libraries.Azure.Models.LogicApps.Standard
{
	public class WebSite : SiteProperties
	{

	}
}
