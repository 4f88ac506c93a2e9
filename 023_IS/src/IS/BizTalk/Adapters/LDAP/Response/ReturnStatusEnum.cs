/*
 * Four outcome states, and an unset value defaults to NotExecuted, which is numbered zero.
 */
namespace IS.BizTalk.Adapters.LDAP.Response
{
    public enum ReturnStatusEnum
    {
        NotExecuted,
        Success,
        Warning,
        Failed
    }
}
