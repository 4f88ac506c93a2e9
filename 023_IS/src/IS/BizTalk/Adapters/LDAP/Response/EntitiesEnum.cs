/*
 * Lists five directory entity kinds, with Group, numbered zero, as the default value.
 */
namespace IS.BizTalk.Adapters.LDAP.Response
{
    public enum EntitiesEnum
    {
        Group,
        OrganizationalUnit,
        AD,
        Schema,
        User
    }
}
