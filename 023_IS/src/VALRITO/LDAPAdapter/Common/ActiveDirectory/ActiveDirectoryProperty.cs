/*
 * Holds one property as a name, a string value and a content-type tag; a new instance has null
 * strings and ContentType String.
 */
namespace VALRITO.LDAPAdapter.Common.ActiveDirectory
{
   public class ActiveDirectoryProperty
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public ActiveDirectoryPropertyTypeEnum ContentType { get; set; }
    }
}
