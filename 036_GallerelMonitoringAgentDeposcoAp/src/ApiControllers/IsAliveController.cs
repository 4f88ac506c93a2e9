using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Gallerel.Agent.Core.Services;
using Gallerel.MonitoringAgent.Deposco.App.Models.Settings;

namespace Gallerel.MonitoringAgent.Deposco.App.ApiControllers
{
    /// <summary>
    /// Endpoint that the product Gallerel uses to verify that the endpoint is up and running
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    [Authorize]
    public class IsAliveController : BaseController
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IsAliveController" /> class.
        /// </summary>
        public IsAliveController(ISettingsService<SettingsModel> settingsService, IViewRenderService viewRenderService) :
            base(settingsService, viewRenderService)
        {
        }

        /// <summary>
        /// Gets a value that indicates if the endpoint is up and running.
        /// </summary>
        /// <returns>Always true</returns>
        [HttpGet]
        public bool Get()
        {
            // Reaching this line already proves the host is running and the caller passed
            // authorization; no settings or remote calls are checked.
            return true;
        }
    }
}
