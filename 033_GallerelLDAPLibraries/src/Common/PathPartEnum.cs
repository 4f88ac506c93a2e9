namespace Gallerel.LDAP.Libraries.Common
{
    /// <summary>
    /// Member names match the attribute prefixes of distinguished name parts, e.g. "CN=".
    /// </summary>
    public enum PathPartEnum
    {
        /// <summary>Common Name.</summary>
        CN,
        /// <summary>Organizational Unit.</summary>
        OU,
        /// <summary>Domain Component.</summary>
        DC
    }
}
