/*
 * Binding targets for the LdapSettings configuration section, which GetLdapConnection searches by
 * Id.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;

namespace VALRITO.LDAPAdapter.WebAPI.Models.Settings
{
    //"LdapSettings": {
    //    "Settings": [
    //      {
    //        "Id": "10f171a8-8db8-44c0-9e9c-ffa98c8127fb",
    //        "AuthenticationType": "Anonymous",
    //        "DSAServer": "",
    //        "DSAServerPort": 389,
    //        "UserName": "",
    //        "Password": ""
    //      }
    //        ]
    //  }

    public class LdapSetting
    {
        public Guid Id { get; set; }
        /// <summary>
        /// Typed as the System.DirectoryServices AuthenticationTypes enum, so a config value such
        /// as Anonymous is matched by enum name.
        /// </summary>
        public AuthenticationTypes AuthenticationType { get; set; }
        public String DSAServer { get; set; }
        public int DSAServerPort { get; set; }
        public String UserName { get; set; }
        public String Password { get; set; }
    }
    public class LdapSettings
    {
        /// <summary>
        /// Stays null when the section is absent, which GetLdapConnection reports as an error.
        /// </summary>
        public List<LdapSetting> Settings { get; set; }
    }
}
