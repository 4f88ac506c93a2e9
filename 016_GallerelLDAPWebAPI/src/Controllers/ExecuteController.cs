/*
 * Runs a JSON-encoded LDAP request posted to api/Execute against the directory connection chosen
 * by connectionId. RawXmlRequestBodyInputFormatter delivers the body as raw text. ErrorInfoService
 * checks that text first, and then an LdapService built from the selected connection settings
 * executes it. Its result becomes the HTTP response.
 */
using VALRITO.Models.Generic.Models;
using Gallerel.LDAP.Libraries.Models;
using Gallerel.Protocols;
using LazyCache;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Gallerel.Models;
using Gallerel.LDAP.WebAPI.Models;
using Gallerel.LDAP.WebAPI.Models.Settings;
using Swashbuckle.AspNetCore.Filters;
using System;
using System.Collections.Generic;
using Gallerel.LDAP.Libraries.Services;
using Gallerel.LDAP.WebAPI.Models.Examples;

namespace Gallerel.LDAP.WebAPI.Controllers
{
    [ApiController]
    [Route("api/[controller]")]
    public class ExecuteController : BaseApiController
    {
        /// <summary>
        /// Execute request against a DSA.
        /// </summary>
        /// <param name="connectionId">GUID for the connection to use.</param>
        /// <param name="body">JSON request.</param>
        /// <returns>JSON payload</returns>
        /// <response code="200">Request executed OK</response>
        /// <response code="400">Malformed request.</response>
        /// <response code="404">No connection with requested Id exists.</response>
        [HttpPost]
        public IActionResult Post(Guid connectionId, [FromBody] string body)
        {
            List<ErrorInfo> myErrorInfo = new List<ErrorInfo>();
                        
            // body is passed by reference, so the text parsed below is whatever ErrorInfoService
            // leaves in it.
            myErrorInfo = ErrorInfoService(ref body);

            // Only ModelState decides whether a 400 is returned; the collected error list is just
            // its payload.
            if (ModelState.IsValid == false)
                return BadRequest(myErrorInfo);            
            
            var ldapService = new LdapService(Logger, this.ldapSettings.GetSpecifiedValueFromOptionsValueProvider(connectionId));            
            ldapService.SetRequestFromSource(InputType.JSON, body);           
            
            var result = ldapService.ExecuteRequestAsync();

            // Result blocks until the request has finished, and its action result is returned
            // unchanged.
            return (result.Result);
        }
    }
}
