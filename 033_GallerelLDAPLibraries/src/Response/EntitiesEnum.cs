/*
 * Entity kinds, each with an explicit number that stays fixed if members are reordered.
 */
namespace Gallerel.LDAP.Libraries.Response
{
    public enum EntitiesEnum
    {
        Group = 0,
        OrganizationalUnit = 1,
        AD = 2,
        Schema = 3,
        User = 4
    }
}
