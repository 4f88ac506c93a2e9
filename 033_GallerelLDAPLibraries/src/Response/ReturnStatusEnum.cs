/*
 * Outcome states; NotExecuted is zero, so an unset field of this type reads as NotExecuted.
 */
namespace Gallerel.LDAP.Libraries.Response
{
    public enum ReturnStatusEnum
    {
        NotExecuted = 0,
        Success = 1,
        Warning = 2,
        Failed = 3
    }
}
