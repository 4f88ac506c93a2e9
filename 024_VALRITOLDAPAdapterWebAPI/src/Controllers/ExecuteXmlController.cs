/*
 * Exposes a single POST endpoint that takes an XML request body as a raw string and resolves the
 * LDAP connection named by the connectionId value. It then passes the product key and the body, as
 * a stream, to BL.LDAP.Execute, and the returned stream becomes an application/xml 200 response.
 * Any exception along the way, including missing configuration, is caught and returned as a 500
 * whose body is a single Exception element holding the message.
 */
using VALRITO.LDAPAdapter.WebAPI.Controllers.Base;
using VALRITO.LDAPAdapter.WebAPI.Models.Settings;
using VALRITO.LDAPAdapter.WebAPI;
using VALRITO.Libraries.Common.Generic;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using Swashbuckle.AspNetCore.SwaggerGen;
using System;
using System.IO;
using Microsoft.Net.Http.Headers;
using Microsoft.AspNetCore.Mvc.Formatters;
using System.Xml;

namespace VALRITO.LDAPAdapter.WebAPI.Controllers
{
    public class ExecuteXmlController : BaseApiController
    {
        public ExecuteXmlController(IOptions<LdapSettings> settings, IOptions<ProductKey> productKey) : base(settings, productKey)
        {
        }

        /// <summary>
        /// Executes Ldap functions based upon the request object path/name
        /// </summary>
        /// <param name="connectionId">unique identifier of JSON connection settings</param>
        /// <response code="200">Status = OK<br/>connectionId must be of type GUID</response>
        [HttpPost]
        [SwaggerResponse(200, Description = "Status = OK<br/>connectionId must be of type GUID")]
        [SwaggerDefaultValue("bar", -1)]
        [Produces("application/xml", "text/xml")]
        public IActionResult Post(Guid connectionId, [FromBody] string body)
        {
            try
            {
                var blLdap = GetLdapConnection(connectionId);

                // This is checked after the connection lookup, so a missing connection entry is
                // reported before a missing product key.
                if (_productKey == null || String.IsNullOrWhiteSpace(_productKey.Key) || String.IsNullOrWhiteSpace(_productKey.CustomerName))
                    throw new Exception($"No ProductKey settings found in appsettings.json");

                Stream streamOutput = blLdap.Execute(_productKey.CustomerName, _productKey.Key, Strings.GenerateStreamFromString(body));

                // The stream is written as the response body, with the content type fixed to
                // application/xml.
                var result = new ObjectResult(streamOutput)
                {
                    StatusCode = 200,
                    ContentTypes = new MediaTypeCollection { new MediaTypeHeaderValue("application/xml") }
                };

                return result;

            }
            catch (System.Exception e)
            {
                var xmlDoc = new XmlDocument();
                var ex = (XmlElement)xmlDoc.AppendChild(xmlDoc.CreateElement("Exception"));
                // Setting InnerText escapes markup, so a message like a<b is serialized as
                // <Exception>a&lt;b</Exception>.
                ex.InnerText = e.Message;

                var result = new ObjectResult(Strings.GenerateStreamFromString(xmlDoc.OuterXml))
                {
                    StatusCode = 500,
                    ContentTypes = new MediaTypeCollection { new MediaTypeHeaderValue("application/xml") }
                };

                return result;
            }
        }
    }
}
