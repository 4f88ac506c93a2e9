/*
 * The LDAPResponse constructor turns this result into XML. RequestId becomes the Batches guid,
 * PassThruContent must hold an XElement, and Summary is taken over as is.
 */
using IS.BizTalk.Adapters.LDAP.Response;
using System;
using System.Collections.Generic;

namespace VALRITO.LDAPAdapter.Libraries.LDAP.Models
{
    public class LdapResponse
    {
        public LdapResponse()
        {
        }
        public System.Guid RequestId { get; set; }
        public List<IS.BizTalk.Adapters.LDAP.Response.Batch> Batches { get; set; }
        public object PassThruContent { get; set; }
        public Summary Summary { get; set; }
    }
}
