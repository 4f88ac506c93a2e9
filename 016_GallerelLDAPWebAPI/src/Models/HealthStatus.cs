/*
 * The two flags that HealthController.Get fills in and returns as JSON.
 */
namespace Gallerel.LDAP.WebAPI.Models
    {
        public class HealthStatus
        {
            public bool IsAlive { get; set; }
            public bool HasConnections { get; set; }
        }
    }
