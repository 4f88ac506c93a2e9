/*
 * Supplies the sample LdapRequest body that Swagger shows for the request model, found through the
 * assembly scan registered in startup. The sample holds one batch with a user search under a fixed
 * OU and DC and a Select operation. Every other field is empty or zero, left for a caller to fill
 * in.
 */
using Gallerel.LDAP.Libraries;
using Gallerel.LDAP.Libraries.Models;
using Swashbuckle.AspNetCore.Filters;
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Transactions;
using System.Xml.Linq;

namespace Gallerel.LDAP.WebAPI.Models.Examples
{
    public class LdapRequestJsonExample : IExamplesProvider<LdapRequest>
    {
        public LdapRequest GetExamples()
        {
            return new LdapRequest()
            {

                Batches = new List<Batch>()
                {
                    new Batch()
                    {
                        // Each field is set explicitly, so the rendered example lists every
                        // property of the batch.
                        transactionScopeOption = TransactionScopeOption.Suppress,
                        continueOnError = false,
                        guid = Guid.Empty,
                        User = new User()
                        {
                            With = new With()
                            {
                                CN = string.Empty,
                                OU = @"OU=Users,OU=Karlstad",
                                DC = @"DC=exampledev,DC=example",
                                searchScope = SearchScope.Subtree,
                                returnProperties = string.Empty,
                                sizeLimit = 0,
                                searchFilter = string.Empty
                            },
                            Operations = new XElement("Select")
                        }
                    }
                },
                RequestId = Guid.Empty,
                ReturnResponseOnExceptions = true,
                PassThruContent = null
            };
        }
    }
}
