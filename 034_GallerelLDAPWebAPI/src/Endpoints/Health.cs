/*
 * Maps a GET health endpoint that reports the service as alive and whether any LDAP connections
 * are configured.
 */
using Gallerel.LDAP.WebAPI.DependencyInjection.Abstraction;
using Gallerel.LDAP.WebAPI.Models;

namespace Gallerel.LDAP.WebAPI.Endpoints;

public static class Health
{
    public static void MapHealthEndpoints(this WebApplication app)
    {
        app.MapGet("/api/Health", Get)
           .WithOpenApi();
    }

    public static HealthStatus Get(ILdapService ldapService)
    {
        var healthStatus = new HealthStatus
        {
            IsAlive = true,
            HasConnections = ldapService.GetLdapConnections().Connections.Count > 0
        };

        return healthStatus;
    }
}
