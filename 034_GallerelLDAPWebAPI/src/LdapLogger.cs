/*
 * Declares an empty class with no members in this namespace.
 */
namespace Gallerel.LDAP.WebAPI;

public class LdapLogger
{
}
