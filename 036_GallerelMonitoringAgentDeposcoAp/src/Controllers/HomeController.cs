using System.Diagnostics;
using Gallerel.MonitoringAgent.Deposco.App.Models;
using Microsoft.AspNetCore.Mvc;

namespace Gallerel.MonitoringAgent.Deposco.App.Controllers
{
    /// <summary>
    /// The agent's start page and the error page of the exception handler; no API key needed.
    /// </summary>
    public class HomeController : Controller
    {
        public IActionResult Index()
        {
            return View();
        }

        [ResponseCache(Duration = 0, Location = ResponseCacheLocation.None, NoStore = true)]
        public IActionResult Error()
        {
            return View(new ErrorViewModel { RequestId = Activity.Current?.Id ?? HttpContext.TraceIdentifier });
        }
    }
}
