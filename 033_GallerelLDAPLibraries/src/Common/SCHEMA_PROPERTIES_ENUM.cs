/*
 * Four choices of schema property set; None is first, so it is the default.
 */
namespace Gallerel.LDAP.Libraries.Common
{
    public enum SCHEMA_PROPERTIES_ENUM
    {
        None,
        All,
        Mandatory,
        Optional
    }
}
