/*
 * Marks a property as optional or required; Optional is first, so it is the default.
 */
namespace Gallerel.LDAP.Libraries.Common
{
    public enum ActiveDirectoryPropertyIntendedUsage
    {
        Optional,
        Required
    }
}
