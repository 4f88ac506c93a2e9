/*
 * Serves the default view at the site root through the conventional route.
 */
using Microsoft.AspNetCore.Mvc;

namespace VALRITO.LDAPAdapter.WebAPI.Controllers
{
    public class HomeController : Controller
    {
        public IActionResult Index()
        {
            return View();
        }
    }
}
