using VALRITO.Libraries.Common.Generic;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using Gallerel.LDAP.WebAPI.DependencyInjection.Abstraction;
using Gallerel.LDAP.WebAPI.Extensions;
using Gallerel.LDAP.WebAPI.Models.AppSettings;
using Gallerel.LDAP.WebAPI.Models.SOAP;
using System;
using System.IO;
using System.Xml;

namespace Gallerel.LDAP.WebAPI.Endpoints
{
    public static class ExecuteXml
    {
        /// <summary>
        /// Both routes use the same handler and differ only in the extra request content type they
        /// declare.
        /// </summary>
        public static void MapExecuteXmlEndpoints(this WebApplication app)
        {
            // Legacy support: any incoming POST to this endpoint is deprecated and expected to migrate to v2/ExecuteXml as soon as possible
            app.MapPost("/api/ExecuteXml", Post)
                .Produces(200, null, "application/xml", ["text/xml"])
                .Accepts<object>("application/xml", ["application/json"])
                .WithOpenApi(operation => new(operation) { Deprecated = true });

            // Legacy support: any post to this endpoint is deprecated and expected to migrate to v2/ExecuteXml as soon as possible
            app.MapPost("/ExecuteXml", Post)
                .Produces(200, null, "application/xml", ["text/xml"])
                .Accepts<object>("application/xml", ["text/xml"])
                .WithOpenApi(operation => new(operation) { Deprecated = true });
        }

        /// <summary>
        /// Upstream XML-message endpoint is using "Post" as the method name and we are keeping it for compatibility reasons
        /// </summary>
        /// <param name="connectionId"></param>
        /// <param name="request"></param>
        /// <param name="ldapService"></param>
        /// <param name="productKey"></param>
        /// <returns></returns>
        private static IResult Post(Guid connectionId, HttpRequest request, ILdapService ldapService, IOptions<ProductKey> productKey)
        {
            // Every failure, including a failed connection lookup or execution, is returned as an
            // XML body with status 500.
            try
            {
                string xmlBody = string.Empty;

                // Disposing the reader also closes the request body, so it can be read only once.
                using (StreamReader reader = new(request.Body))
                {
                    xmlBody = reader.ReadToEndAsync().Result;
                }

                var ldap = ldapService.GetLdapConnection(connectionId);

                // Both the key and the customer name must be non-blank; the exception thrown here
                // is caught below, so the caller sees this message inside a 500 XML error
                // document.
                if (productKey.Value == null || string.IsNullOrWhiteSpace(productKey.Value.Key) || string.IsNullOrWhiteSpace(productKey.Value.CustomerName))
                {
                    throw new Exception("No ProductKey settings found in appsettings.json");
                }

                var streamEsbMessageBody = Strings.GenerateStreamFromString(xmlBody);

                Stream outputStream = ldap.Execute(productKey.Value.CustomerName, productKey.Value.Key, streamEsbMessageBody, false);

                return Results.Stream(outputStream, "application/xml");
            }
            catch (System.Exception ex)
            {
                XmlDocument xmlExceptionDocument = new();
                // Setting InnerText escapes the exception message, so characters such as '<' or
                // '&' in it cannot break the error document.
                XmlElement soapExceptionDocument = (XmlElement)xmlExceptionDocument.AppendChild(xmlExceptionDocument.CreateElement("Exception"));
                soapExceptionDocument.InnerText = ex.Message;

                Stream exceptionStream = Strings.GenerateStreamFromString(xmlExceptionDocument.OuterXml);

                return Results.Extensions.StreamXml(exceptionStream, 500);
            }
        }
    }
}
