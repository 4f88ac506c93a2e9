/*
 * Offers the same LDAP execution as the general endpoint, but always in XML. The request body is
 * streamed to the connection's Execute method with the JSON flag set to false, and the result is
 * returned with status 200. On any failure it builds a small XML document whose root Exception
 * element holds the error message, and returns it with status 500.
 */
using LazyCache;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Options;
using Gallerel.LDAP.WebAPI.Models.AppSettings;
using System.IO;
using System.Xml;
using VALRITO.Libraries.Common.Generic;
using Microsoft.AspNetCore.Mvc;
using System;
using Microsoft.Net.Http.Headers;
using Microsoft.AspNetCore.Http;

namespace Gallerel.LDAP.WebAPI.Controllers
{
    /// <summary>
    /// The two routes make the same action answer at both api/ExecuteXml and ExecuteXml.
    /// </summary>
    [ApiController]
    [Route("api/[controller]")]
    [Route("[controller]")]
    public class ExecuteXmlController : BaseApiController
    {
        public ExecuteXmlController(IAppCache appCache, IWebHostEnvironment webHostEnvironment, IOptions<ProductKey> productKey) : base(appCache, webHostEnvironment, productKey)
        {
        }
        /// <summary>
        /// The Produces attribute limits the declared response types to application/xml and
        /// text/xml, for content negotiation and for the API description.
        /// </summary>
        [HttpPost]
        [Produces("application/xml", new[] { "text/xml" })]
        public IActionResult Post(Guid connectionId, [FromBody] string body)
        {
            try
            {
                var ldap = GetLdapConnection(connectionId);

                if (_productKey == null || string.IsNullOrWhiteSpace(_productKey.Key) || string.IsNullOrWhiteSpace(_productKey.CustomerName))
                {
                    throw new Exception($"No ProductKey settings found in appsettings.json");
                }

                // To Stream
                MemoryStream ls = Strings.GenerateStreamFromString(body);

                // Execute
                System.IO.Stream resultLdapResponse = ldap.Execute(_productKey.CustomerName, _productKey.Key, ls, false);

                // Prepare the Response
                var retObj = new ObjectResult(resultLdapResponse)
                {
                    StatusCode = StatusCodes.Status200OK,
                    ContentTypes = new Microsoft.AspNetCore.Mvc.Formatters.MediaTypeCollection
                    {
                        new MediaTypeHeaderValue("application/xml")
                    }
                };

                return retObj;
            }
            catch (Exception ex)
            {
                XmlDocument retDoc = new XmlDocument();

                XmlElement root = (XmlElement)retDoc.AppendChild(retDoc.CreateElement("Exception"));
                // Setting InnerText escapes the message, so characters such as < or & cannot break
                // the XML.
                root.InnerText = ex.Message;

                var returnStream = Strings.GenerateStreamFromString(retDoc.OuterXml);

                // Prepare the Response
                var retObj = new ObjectResult(returnStream)
                {
                    StatusCode = StatusCodes.Status500InternalServerError,
                    ContentTypes = new Microsoft.AspNetCore.Mvc.Formatters.MediaTypeCollection
                    {
                        new MediaTypeHeaderValue("application/xml")
                    }
                };

                return retObj;
            }
        }
    }
}
