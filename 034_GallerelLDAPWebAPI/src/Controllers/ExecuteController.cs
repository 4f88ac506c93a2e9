/*
 * Exposes a POST endpoint that runs an LDAP request body against one configured connection and
 * answers in JSON or XML, chosen from the request's content type. It finds the connection through
 * the base controller and checks that a product key and a customer name are configured. It then
 * wraps the body in a stream and passes it, with those values, to the connection's Execute method,
 * returning the resulting stream with status 200. Any exception along that path becomes an
 * ExceptionResponse, serialized in the same format and returned with status 500.
 */
using LazyCache;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Gallerel.LDAP.WebAPI.Models;
using Gallerel.LDAP.WebAPI.Models.AppSettings;
using System;
using System.IO;
using VALRITO.Libraries.Common.Generic;
using System.Xml.Serialization;
using Microsoft.Net.Http.Headers;
using Microsoft.AspNetCore.Http;

namespace Gallerel.LDAP.WebAPI.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class ExecuteController : BaseApiController
    {
        public ExecuteController(IAppCache appCache, IWebHostEnvironment webHostEnvironment, IOptions<ProductKey> productKey) : base(appCache, webHostEnvironment, productKey)
        {
        }
        [HttpPost]
        public IActionResult Post(Guid connectionId,  [FromBody] string body)
        {
            
            var isJson = false;

            // The match is loose and ignores case: "application/json; charset=utf-8" or
            // "text/json" selects JSON, while a missing header or "application/xml" leaves XML.
            if (!string.IsNullOrWhiteSpace(Request.ContentType) && Request.ContentType.ToLower().Contains("json")) { 
                isJson = true; 
            }

            try
            {
                // This lookup runs before the product key check, so an unknown connectionId is the
                // error reported even when the key is also missing.
                var ldap = GetLdapConnection(connectionId);

                if (_productKey == null || string.IsNullOrWhiteSpace(_productKey.Key) || string.IsNullOrWhiteSpace(_productKey.CustomerName))
                {
                    throw new Exception($"No ProductKey settings found in appsettings.json");
                }

                // To Stream
                MemoryStream ls = Strings.GenerateStreamFromString(body);

                // Execute
                System.IO.Stream resultLdapResponse = ldap.Execute(_productKey.CustomerName, _productKey.Key, ls, isJson);

                // Prepare the Response
                var contentType = isJson ? "application/json" : "application/xml";
                var retObj = new ObjectResult(resultLdapResponse)
                {
                    StatusCode = StatusCodes.Status200OK,
                    ContentTypes = new Microsoft.AspNetCore.Mvc.Formatters.MediaTypeCollection
                    {
                        new MediaTypeHeaderValue(contentType)
                    }
                };

                return retObj;
            }
            catch (Exception ex)
            {
                // Only the exception message goes back to the client, in the same shape whichever
                // format is chosen.
                var exceptionResponse = new ExceptionResponse(ex.Message);
                string contentType = "";
                string responseContent = "";
                var dataStream = new MemoryStream();

                if (isJson)
                {
                    responseContent = JsonConvert.SerializeObject(exceptionResponse);
                    contentType = "application/json";
                    dataStream = Strings.GenerateStreamFromString(responseContent);
                }
                else
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(ExceptionResponse));
                    TextWriter textWriter = new StreamWriter(dataStream);
                    serializer.Serialize(textWriter, exceptionResponse);
                    contentType = "application/xml";
                }

                // Rewinds the stream so the response is read from its first byte.
                dataStream.Seek(0, System.IO.SeekOrigin.Begin);

                // Prepare the Response
                var retObj = new ObjectResult(dataStream)
                {
                    StatusCode = StatusCodes.Status500InternalServerError,
                    ContentTypes = new Microsoft.AspNetCore.Mvc.Formatters.MediaTypeCollection
                    {
                        new MediaTypeHeaderValue(contentType)
                    }
                };

                return retObj;
            }
        }

    }
}
