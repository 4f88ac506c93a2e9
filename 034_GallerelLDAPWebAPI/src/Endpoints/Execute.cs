/*
 * Runs an LDAP request received over HTTP. It passes the raw request body to the connection chosen
 * by connectionId and streams that connection's result back to the client. Post decides once, from
 * the Content-Type, whether the exchange is JSON or XML. That choice sets the log file extension,
 * the format passed to the connection and the shape of any error body. A tracking ID links the
 * request, response and error log entries. Request and response logging are optional, but failures
 * are always logged and answered with a 500.
 */
using VALRITO.Libraries.Common;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc.Formatters.Xml;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Primitives;
using Microsoft.Net.Http.Headers;
using Microsoft.OpenApi.Models;
using Gallerel.LDAP.Libraries;
using Gallerel.LDAP.WebAPI.DependencyInjection.Abstraction;
using Gallerel.LDAP.WebAPI.Extensions;
using Gallerel.LDAP.WebAPI.Models;
using Gallerel.LDAP.WebAPI.Models.AppSettings;
using Gallerel.LDAP.WebAPI.Models.Settings;
using System.Xml;

namespace Gallerel.LDAP.WebAPI.Endpoints
{
    /// <summary>
    /// Static holder for the route registration and its handler; it keeps no state between
    /// requests.
    /// </summary>
    public static class Execute
    {
        /// <summary>
        /// Call at startup on the built WebApplication; all three routes share the Post handler and
        /// differ only in their OpenAPI metadata.
        /// </summary>
        public static void MapExecuteEndpoints(this WebApplication app)
        {
            app.MapPost("/api/Execute", Post)
               .Accepts<object>("application/xml", "application/json")
               .Produces(StatusCodes.Status200OK, null, "application/xml", "text/xml")
               .WithOpenApi();

            // Both legacy paths are marked deprecated in the OpenAPI document but still run
            // requests exactly like /api/Execute.
            app.MapPost("/api/ExecuteXml", Post)
                   .Accepts<object>("application/xml", "application/json")
                   .Produces(StatusCodes.Status200OK, null, "application/xml", "text/xml")
                   .WithOpenApi(operation => new(operation) { Deprecated = true });

            app.MapPost("/ExecuteXml", Post)
                   .Accepts<object>("application/xml", "text/xml")
                   .Produces(StatusCodes.Status200OK, null, "application/xml", "text/xml")
                   .WithOpenApi(operation => new(operation) { Deprecated = true });
        }

        /// <summary>
        /// connectionId appears in no route template, so minimal APIs bind it from the query
        /// string; the remaining parameters come from the request and dependency injection.
        /// </summary>
        private static async Task<IResult> Post(Guid connectionId, HttpRequest request, ILdapService ldapService, IOptions<ProductKey> productKey, IOptions<LdapSettings> ldagSettings, Serilog.ILogger logger)
        {
            // The test ignores case and matches a substring, so "application/json" and
            // "application/problem+json" both select JSON; a missing or blank Content-Type falls
            // back to XML.
            var isJson = !string.IsNullOrWhiteSpace(request.ContentType) && request.ContentType.ToLower().Contains("json");
            var fileExtension = isJson ? ".json" : ".xml";

            var trackingId = Guid.NewGuid().ToString();
            // The first value of the client tracking header wins; without it, a new GUID keeps log
            // file names such as "{id}_Request.xml" distinct per call.
            if (request.Headers.TryGetValue("x-ms-client-tracking-id", out var trackingIds) && trackingIds.Count > 0)
            {
                trackingId = trackingIds[0];
            }

            try
            {
                var incomingMessage = string.Empty;
                // The body is buffered as a string because it is used twice: once for the log
                // entry and once, wrapped as a stream again, for the LDAP call.
                using (var reader = new StreamReader(request.Body))
                {
                    incomingMessage = await reader.ReadToEndAsync();
                }

                var lDAP = ldapService.GetLdapConnection(connectionId);

                // The customer name and the key are both required; if either is blank, the catch
                // block reports this message as a 500.
                if (productKey.Value == null || string.IsNullOrWhiteSpace(productKey.Value.Key) || string.IsNullOrWhiteSpace(productKey.Value.CustomerName))
                {
                    throw new Exception("No ProductKey settings found in appsettings.json");
                }

                var memoryStreamForRequest = VALRITO.Libraries.Common.Generic.Strings
                                                     .GenerateStreamFromString(incomingMessage);

                // Headers are added only when LogHttpHeaders is also enabled; the returned logger
                // replaces the injected one for the rest of the call.
                if (ldagSettings.Value.LogRequest)
                {
                    logger = LogHttpHeaders(request, ldagSettings, logger);

                    logger.ForContext("ApplicationInterchangeId", trackingId ?? "")
                          .ForContext("EndPointName", "Execute")
                          .ForContext("FileName", $"{trackingId}_Request{fileExtension}")
                          .ForContext("EndPointUri", request.GetEncodedUrl())
                          .ForContext("EndPointDirection", 11)
                          .ForContext("EventDirection", 22)
                          .ForContext("EndPointTypeId", 88)
                          .ForContext("OriginalMessageTypeName", "http://galdavia.se/BizTalk/Adapters/LDAP/Request/1.0")
                          .ForContext("Body", incomingMessage)
                          .Information("Request");
                }

                // The isJson flag tells the connection which format to expect and produce, so the
                // reply matches the request.
                var output = lDAP.Execute(productKey.Value.CustomerName, productKey.Value.Key, memoryStreamForRequest, isJson);
                // Rewinds the returned stream before reading it, because its position after
                // Execute is not assumed to be zero.
                output.Seek(0, SeekOrigin.Begin);

                var outgoingMessage = string.Empty;
                // leaveOpen keeps output open after the reader is disposed, since the same stream
                // is then passed to Results.Stream.
                using (var readerOutgoing = new StreamReader(output, leaveOpen: true))
                {
                    outgoingMessage = await readerOutgoing.ReadToEndAsync();

                    // The body is read even when response logging is off; only the log entry
                    // depends on this flag.
                    if (ldagSettings.Value.LogResponse)
                    {
                        logger = LogHttpHeaders(request, ldagSettings, logger);

                        logger.ForContext("ApplicationInterchangeId", trackingId ?? "")
                              .ForContext("EndPointName", "Execute")
                              .ForContext("FileName", $"{trackingId}_Response{fileExtension}")
                              .ForContext("EndPointUri", request.GetEncodedUrl())
                              .ForContext("EndPointDirection", 11)
                              .ForContext("EventDirection", 26)
                              .ForContext("EndPointTypeId", 88)
                              .ForContext("OriginalMessageTypeName", "http://galdavia.se/BizTalk/Adapters/LDAP/Response/1.0")
                              .ForContext("Body", outgoingMessage)
                              .Information("Response");
                    }

                    // Reading for the log left the position at the end; without this rewind the
                    // client would get an empty body.
                    output.Seek(0, SeekOrigin.Begin);

                    return isJson
                        ? Results.Stream(output, "application/json")
                        : Results.Stream(output, "application/xml");
                }
            }
            catch (Exception ex)
            {
                // The exception message becomes the error payload in both formats.
                var errorResponse = new LdapExceptionResponse(ex.Message);

                var memoryStreamForErrorResponse = new MemoryStream();

                // Fel
                if (isJson)
                {
                    var jsonResponse = Newtonsoft.Json.JsonConvert.SerializeObject(errorResponse);

                    memoryStreamForErrorResponse = VALRITO.Libraries.Common.Generic.Strings
                                                   .GenerateStreamFromString(jsonResponse);
                }
                else
                {
                    // Builds a single-element document, so the message "Timeout" yields
                    // <Exception>Timeout</Exception>.
                    var xmlResponse = new XmlDocument();
                    var root = (XmlElement)xmlResponse.AppendChild(xmlResponse.CreateElement("Exception"));
                    root.InnerText = ex.Message;

                    memoryStreamForErrorResponse = VALRITO.Libraries.Common.Generic.Strings
                                                   .GenerateStreamFromString(xmlResponse.OuterXml);
                }

                // Rewinds so the reader below sees the whole serialized error.
                memoryStreamForErrorResponse.Seek(0, SeekOrigin.Begin);

                var outgoingMessageError = string.Empty;
                using (var readerErrorOutgoing = new StreamReader(memoryStreamForErrorResponse, leaveOpen: true))
                {
                    outgoingMessageError = await readerErrorOutgoing.ReadToEndAsync();

                    //Logger
                    logger = LogHttpHeaders(request, ldagSettings, logger);

                    // Unlike the request and response entries, errors are logged whatever
                    // LogRequest and LogResponse say.
                    logger.ForContext("ApplicationInterchangeId", trackingId ?? "")
                          .ForContext("EndPointName", "Execute")
                          .ForContext("FileName", $"{trackingId}_Error{fileExtension}")
                          .ForContext("EndPointUri", request.GetEncodedUrl())
                          .ForContext("EndPointDirection", 11)
                          .ForContext("EventDirection", 26)
                          .ForContext("EndPointTypeId", 88)
                          .ForContext("OriginalMessageTypeName", "http://galdavia.se/BizTalk/Adapters/LDAP/Response/1.0")
                          .ForContext("Body", outgoingMessageError)
                          .Error(ex.Message);
                }

                // Reading for the log moved the stream to its end, so it is rewound before being
                // sent as the XML reply.
                memoryStreamForErrorResponse.Seek(0, SeekOrigin.Begin);

                // A JSON error is sent from the string already read, while an XML error goes out
                // as the rewound stream; both use status 500.
                if (isJson)
                {
                    return Results.Text(outgoingMessageError, "application/json", statusCode: StatusCodes.Status500InternalServerError);
                }
                else
                {
                    return Results.Extensions.StreamXml(memoryStreamForErrorResponse, StatusCodes.Status500InternalServerError);
                }
            }
        }

        /// <summary>
        /// If LogHttpHeaders is off, returns the logger unchanged. Otherwise returns a new logger
        /// with one property per header value, so callers must keep the returned instance.
        /// </summary>
        private static Serilog.ILogger LogHttpHeaders(HttpRequest request, IOptions<LdapSettings> ldagSettings, Serilog.ILogger logger)
        {
            if (ldagSettings.Value.LogHttpHeaders)
            {
                foreach (var header in request.Headers)
                {
                    foreach (var value in header.Value)
                    {
                        // A header with several values calls ForContext once per value, all under
                        // the same key.
                        logger = logger.ForContext(header.Key, value);
                    }
                }
            }

            return logger;
        }
    }
}
