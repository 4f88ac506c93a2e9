/*
 * Reports over GET whether the service responds and whether any LDAP connections are configured.
 * It reads the settings through the shared cache, so a health call can also load settings.json and
 * rewrite it.
 */
using LazyCache;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using Gallerel.LDAP.WebAPI.Models;
using Gallerel.LDAP.WebAPI.Models.AppSettings;

namespace Gallerel.LDAP.WebAPI.Controllers
{
    [Route("api/[controller]")]
    public class HealthController : BaseApiController
    {
       
        public HealthController(IAppCache appCache, IWebHostEnvironment webHostEnvironment, IOptions<ProductKey> productKey) : base(appCache, webHostEnvironment, productKey)
        {
          
        }

        [HttpGet]
        [Produces("application/json")]
        public HealthStatus Get()
        {
            var connections = GetLdapConnections();

            // No connections, including a file that lists none, gives HasConnections false.
            var hasLdapConnections = connections.Connections.Count > 0;

            return new HealthStatus
            {
                IsAlive = true,
                HasConnections = hasLdapConnections
            };
        }
    }
}
