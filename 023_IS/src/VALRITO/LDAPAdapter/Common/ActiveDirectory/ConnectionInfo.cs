/*
 * Holds the settings for reaching a directory server: authentication type, credentials, server
 * name and port. Being a struct, it is copied on assignment.
 */
using System.DirectoryServices;

namespace VALRITO.LDAPAdapter.Common.ActiveDirectory
{
    public struct ConnectionInfo
    {
        public AuthenticationTypes AuthenticationType { get; set; } //enum
        public string UserName { get; set; }
        public string Password { get; set; }
        public string DSAServer { get; set; }
        public int DSAServerPort { get; set; }
    }
}
