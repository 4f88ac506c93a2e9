namespace Gallerel.LDAP.Libraries.Common
{
    /// <summary>
    /// Members are numbered explicitly because enums serialize as integers by default; renumbering
    /// would change the meaning of stored or sent data.
    /// </summary>
    public enum ActiveDirectoryPropertyTypeEnum
    {
        /// <summary>Value is just transferred to request.</summary>
        String = 0,
        /// <summary>Convert value from string to Byte-Array.</summary>
        RAW = 1,
        /// <summary>Uses Value as Byte[]</summary>
        LoadFromByteArray = 2,
        /// <summary>Loads value as a file using a path to a file.</summary>
        LoadFromFilePath = 3
    }
}
