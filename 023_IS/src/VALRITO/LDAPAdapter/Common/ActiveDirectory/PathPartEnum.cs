/*
 * Names the three path part prefixes CN, OU and DC, with CN as the zero default.
 */
namespace VALRITO.LDAPAdapter.Common.ActiveDirectory
{
   public enum PathPartEnum
    {
        CN,
        OU,
        DC
    }

}
