/*
 * Runs an XML-serialized LdapRequest against the directory connection chosen by connectionId. It
 * follows the same steps as ExecuteController but parses the body as XML. The two Route attributes
 * make the action reachable under both api/ExecuteXml and ExecuteXml, and it declares XML response
 * types. The body arrives as plain text through RawXmlRequestBodyInputFormatter, which accepts
 * application/xml and text/xml.
 */
using Gallerel.LDAP.Libraries.Models;
using Gallerel.Protocols;
using LazyCache;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Gallerel.Models;
using Gallerel.LDAP.WebAPI.Models;
using Gallerel.LDAP.WebAPI.Models.AppSettings;
using Gallerel.LDAP.WebAPI.Models.Settings;
using Swashbuckle.AspNetCore.Filters;
using System;
using System.Xml.Serialization;
using Microsoft.Extensions.Options;
using VALRITO.Models.Generic.Models;
using System.Collections.Generic;
using Gallerel.LDAP.Libraries.Services;
using Gallerel.LDAP.WebAPI.Models.Examples;

namespace Gallerel.LDAP.WebAPI.Controllers
{
    [ApiController]
    [Route("api/[controller]")]
    [Route("[controller]")]
    public class ExecuteXmlController : BaseApiController
    {
        /// <summary>
        /// Execute .NET serialized LDAP Request towards a DSA.
        /// </summary>
        /// <param name="connectionId">GUID for the connection to use.</param>
        /// <param name="body">XML serialized LdapRequest.</param>
        /// <returns>JSON payload</returns>
        /// <response code="200">Request executed OK</response>
        /// <response code="400">Malformed request.</response>
        /// <response code="404">No connection with requested Id exists.</response>
        /// <response code="401">Missing or wrong Gallerel Api key in header parameter "gallerel-apikey".</response>
        [HttpPost]
        [Produces("application/xml", "text/xml")]
        public IActionResult Post(Guid connectionId, [FromBody] string body)
        {
            List<ErrorInfo> myErrorInfo = new List<ErrorInfo>();

            // ErrorInfoService may replace body through the ref parameter before it is parsed.
            myErrorInfo = ErrorInfoService(ref body);

            if (ModelState.IsValid == false)
                return BadRequest(myErrorInfo);
            
            var ldapService = new LdapService(Logger, this.ldapSettings.GetSpecifiedValueFromOptionsValueProvider(connectionId));
            // InputType.XML is the only difference from the JSON action; the same text sent to
            // api/Execute would be read as JSON.
            ldapService.SetRequestFromSource(InputType.XML, body);

            var result = ldapService.ExecuteRequestAsync();

            return (result.Result);
        }
    }
}
