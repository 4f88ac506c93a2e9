/*
 * Pairs an attribute name with a string Value, and ContentType tells how that Value is to be read.
 */
namespace Gallerel.LDAP.Libraries.Common
{
    public class ActiveDirectoryProperty
    {
        public string Name { get; set; }

        public string Value { get; set; }

        public ActiveDirectoryPropertyTypeEnum ContentType { get; set; }
    }
}
