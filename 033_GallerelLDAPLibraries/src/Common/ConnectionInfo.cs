/*
 * Holds what is needed to reach a directory server: the authentication type, the credentials, and
 * the server name and port, as a value type.
 */
using System.Xml.Schema;
using System.Xml.Serialization;
using System.DirectoryServices;

namespace Gallerel.LDAP.Libraries.Common
{
    using System.Xml.Serialization;

    public struct ConnectionInfo
    {
        public AuthenticationTypes AuthenticationType { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string DSAServer { get; set; }
        public int DSAServerPort {get; set;}
    }   
}
