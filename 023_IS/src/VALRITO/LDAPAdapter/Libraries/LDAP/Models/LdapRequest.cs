/*
 * Carries one LDAP request: its identifier, its batches, opaque pass-through content and a
 * ReturnResponseOnExceptions flag.
 */
using IS.BizTalk.Adapters.LDAP;
using System;
using System.Collections.Generic;

namespace VALRITO.LDAPAdapter.Libraries.LDAP.Models
{
    public class LdapRequest
    {
        public System.Guid RequestId { get; set; }
        public List<Batch> Batches { get; set; }
        public object PassThruContent { get; set; }
        public bool ReturnResponseOnExceptions { get; set; }
    }
}
