/*
 * Typed form of the Ldap configuration section that Startup binds, holding the list of directory
 * connections.
 */
using VALRITO.Libraries.Models.Generic.Base.Data;
using System.Collections.Generic;
using System.DirectoryServices;

namespace Gallerel.LDAP.WebAPI.Models.Settings
{
    public class LdapSettings
    {

        public List<LdapConnection> Connections { get; set; }

    }

    public class LdapConnection
    {
        public System.Guid Id { get; set; }
        /// <summary>
        /// AuthenticationTypes is the System.DirectoryServices flags enum, so several values can be
        /// combined.
        /// </summary>
        public AuthenticationTypes AuthenticationType { get; set; }
        public string DSAServer { get; set; }
        public int DSAServerPort { get; set; }
        public string UserName { get; set; }
        public ProtectedString Password { get; set; }        
    }
}
