/*
 * Marks a property as Optional, the zero default, or as Required.
 */
namespace VALRITO.LDAPAdapter.Common.ActiveDirectory
{
   public enum ActiveDirectoryPropertyIntendedUsage
    {
        Optional,
        Required
    }
}
