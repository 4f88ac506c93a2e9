/*
 * Builds a sample LdapRequest for Swagger's example filters through IExamplesProvider, showing the
 * JSON shape a request takes.
 */
using Gallerel.LDAP.Libraries.Common;
using Gallerel.LDAP.Libraries.Models;
using Swashbuckle.AspNetCore.Filters;
using System;
using System.Collections.Generic;

namespace Gallerel.LDAP.WebAPI.Models.Examples
{
    public class LdapRequestJsonExample : IExamplesProvider<LdapRequest>
    {
        public LdapRequest GetExamples()
        {
            // The sample names two directories by key and distinguished name, gives an LDAP filter
            // with subtree scope, and lists four attribute names in Properties.
            var queryRequest = new LdapRequest()
            {

                Directories = new Dictionary<string, string>() { 
					{ "People" , "OU=People,OU=General,O=Company,C=SE" },
					{ "Employees" , "OU=Employees,OU=General,O=Company,C=SE" } 
				},
                Filter = "(&(objectClass=User)(l =New York))",
                Scope = System.DirectoryServices.Protocols.SearchScope.Subtree,
                Type = System.DirectoryServices.Protocols.SearchRequestType.MaxResult,
                Properties = new List<string> { "Mail", "DisplayName", "SamAccountName", "ObjectGUID" }
            };


            return queryRequest;
        }
    }
}
