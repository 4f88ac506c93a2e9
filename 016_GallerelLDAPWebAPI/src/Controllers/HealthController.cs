/*
 * Answers health pings with a HealthStatus that always reports the service alive and says whether
 * any LDAP connections are configured.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using System;
using System.Web;
using Gallerel.LDAP.WebAPI.Models;
using Gallerel.LDAP.WebAPI.Models.Settings;
using System.DirectoryServices;
using System.Text.Json;
using Gallerel.LDAP.Libraries.Models;
using Gallerel.LDAP.Libraries.Services;

namespace Gallerel.LDAP.WebAPI.Controllers
{
    [Route("api/[controller]")]
    public class HealthController : BaseApiController
    {
        /// <summary>
        /// Do a health ping
        /// </summary>
        /// <returns></returns>
        /// <response code="200">Status</response>
        /// <response code="200">IsAlive = true, HasConnections = true</response>
        [HttpGet]
        [Produces("application/json")]
        public HealthStatus Get()
        {
            Logger.LogDebug("Start Health");
            // Both headers carry fixed values on every health response; nothing in this action
            // reads them.
            HttpContext.Response.Headers["Gallerel-no-log"] = "1";
            HttpContext.Response.Headers["Gallerel-Dependency-Type"] = "return-empty-200";

            var result = new HealthStatus();

            result.IsAlive = true;
            // With the null-conditional, a missing list gives null, and null > 0 is false. A null
            // or empty Connections list therefore yields false, while a list with one entry yields
            // true.
            result.HasConnections = (this.ldapSettings.Value.Connections?.Count > 0);           
            
            return result;
        }

    }
}
