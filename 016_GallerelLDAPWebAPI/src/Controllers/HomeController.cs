/*
 * Sends requests for Index to the relative path swagger with a redirect response.
 */
using Microsoft.AspNetCore.Mvc;

namespace Gallerel.LDAP.WebAPI.Controllers
{
	/// <summary>
	///		Redirects to the Swagger UI
	/// </summary>
	public class HomeController : Controller
	{
		public IActionResult Index()
		{
			return Redirect("swagger");
		}		
	}		
}
