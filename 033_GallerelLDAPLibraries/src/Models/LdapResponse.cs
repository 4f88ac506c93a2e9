namespace Gallerel.LDAP.Libraries.Models
{
    using Gallerel.LDAP.Libraries.Response;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Model handed to LDAPResponse to build the XML response.
    /// </summary>
    public class LdapResponse
    {
        /// <summary>
        /// Unique Id for the request
        /// </summary>
        public Guid RequestId { get; set; }

        /// <summary>
        /// A list of ldap-batches to execute (with its responses)
        /// </summary>
        public List<Batch> Batches { get; set; }

        /// <summary>
        /// Container for PassThru-XML content
        /// </summary>
        public object PassThruContent { get; set; }

        /// <summary>
        /// Copied into the response as is; a null here leaves the XML response without a Summary.
        /// </summary>
        public Summary Summary { get; set; }
    }
}
