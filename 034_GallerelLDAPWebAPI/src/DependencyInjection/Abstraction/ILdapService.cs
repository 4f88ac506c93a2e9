/*
 * Declares the contract for looking up configured LDAP connections by ID.
 */
using Gallerel.LDAP.Libraries;
using Gallerel.LDAP.WebAPI.Models.Settings;

namespace Gallerel.LDAP.WebAPI.DependencyInjection.Abstraction;

public interface ILdapService
{
    Libraries.LDAP GetLdapConnection(Guid connectionId);

    LdapSettings GetLdapConnections();
}
