/*
 * Four content kinds for a property value, with String, numbered zero, as the default.
 */
namespace VALRITO.LDAPAdapter.Common.ActiveDirectory
{
   public enum ActiveDirectoryPropertyTypeEnum
    {
        String,
        RAW,
        LoadFromByteArray,
        LoadFromFilePath
    }
}
