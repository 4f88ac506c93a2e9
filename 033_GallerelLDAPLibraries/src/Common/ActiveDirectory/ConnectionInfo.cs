/*
 * Groups the authentication flags, user name, password, DSAServer host and DSAServerPort for a
 * directory connection.
 */
using System.DirectoryServices;

namespace Gallerel.LDAP.Libraries.Common.ActiveDirectory
{
    /// <summary>
    /// Being a struct, each assignment copies it, so changing a copy leaves the original unchanged.
    /// </summary>
    public struct ConnectionInfo
    {
        public AuthenticationTypes AuthenticationType { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string DSAServer { get; set; }
        public int DSAServerPort { get; set; }
    }
}
