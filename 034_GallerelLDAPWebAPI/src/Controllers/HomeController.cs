/*
 * Serves the default view for the conventional route mapped in startup.
 */
using Microsoft.AspNetCore.Mvc;
using Gallerel.LDAP.WebAPI.Models;

namespace Gallerel.LDAP.WebAPI.Controllers
{
    public class HomeController : Controller
    {
        public IActionResult Index()
        {
            return View();
        }
    }
}
