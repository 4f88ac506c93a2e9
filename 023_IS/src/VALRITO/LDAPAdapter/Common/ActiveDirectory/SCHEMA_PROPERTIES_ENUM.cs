/*
 * Four schema property selections, with None, numbered zero, as the default value.
 */
namespace VALRITO.LDAPAdapter.Common.ActiveDirectory
{
   public enum SCHEMA_PROPERTIES_ENUM
    {
        None,
        All,
        Mandatory,
        Optional
    }
}
