namespace Gallerel.LDAP.Libraries.Models
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Helper Class for LDAP Requests
    /// </summary>
    public class LdapRequest
    {
        /// <summary>
        /// Unique Id for the request
        /// </summary>
        public Guid RequestId { get; set; }

        /// <summary>
        /// A list of ldap-batches to execute
        /// </summary>
        public List<Batch> Batches { get; set; }

        /// <summary>
        /// Passthru XML-content that will passthru
        /// the operation and be part of the response XML.
        /// </summary>
        public object PassThruContent { get; set; }

        /// <summary>
        /// True if the adapter should try to return a response on error
        /// </summary>
        public bool ReturnResponseOnExceptions { get; set; }
    }
}
