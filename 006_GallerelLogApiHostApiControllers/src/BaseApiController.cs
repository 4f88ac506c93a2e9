using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.IO;
using VALRITO.Libraries.Common.Generic;
using VALRITO.Libraries.Common.Validation;
using VALRITO.Libraries.Models.Generic.Api.Collection_Json;
using VALRITO.Libraries.Models.Generic.Validation;
using log4net;
using log4net.Core;
using System.Web.Http;
using System.Web.Http.Controllers;
using Newtonsoft.Json;

namespace Gallerel.LogApiHost.ApiControllers
{
    /// <summary>
    /// Shared base for the API controllers that builds JSON, text and file responses, logs failures
    /// and collects validation errors for posted objects.
    /// </summary>
    public abstract class BaseApiController : ApiController
    {
        /// <summary>
        /// One static logger named "LogAPI" serves every derived controller, so all their entries
        /// share that logger name.
        /// </summary>
        internal static readonly ILog log = LogManager.GetLogger("LogAPI");

        /// <summary>
        /// Create a Response based on JSON conversion of the object.
        /// </summary>
        /// <param name="statusCode"></param>
        /// <param name="request"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        internal HttpResponseMessage Response_Json_FromObject(HttpStatusCode statusCode, HttpRequestMessage request, object obj)
        {
            // The object is serialized with default JsonConvert settings and sent as raw bytes, so
            // Web API formatters and their settings are not applied.
            return Response(statusCode, request, Strings.GenerateStreamFromString(JsonConvert.SerializeObject(obj)), "application/json");
        }

        /// <summary>
        /// Get a response in "application/json" format.
        /// </summary>
        /// <param name="statusCode">Status code of the response.</param>
        /// <param name="request">Request that has Url to resource created/updated</param>
        /// <param name="data">Stream of data.</param>
        /// <returns></returns>
        internal HttpResponseMessage Response_Json(HttpStatusCode statusCode, HttpRequestMessage request, MemoryStream data)
        {
            return Response(statusCode, request, data, "application/json");
        }

        internal HttpResponseMessage Response(HttpRequestMessage request, MemoryStream data, string contentType, string filename = null, bool forceDownload = false)
        {
            return Response(HttpStatusCode.OK, request, data, contentType, filename, forceDownload);
        }

        /// <summary>
        /// The whole stream is copied with ToArray, so its current position does not matter and the
        /// caller still owns and disposes it.
        /// </summary>
        internal HttpResponseMessage Response(HttpStatusCode statusCode, HttpRequestMessage request, MemoryStream data, string contentType, string filename = null, bool forceDownload = false)
        {
            var response = request.CreateResponse(statusCode);
            // A null stream passes null to ByteArrayContent rather than producing an empty body.
            response.Content = new ByteArrayContent(data != null ? data.ToArray() : null);

            // With a null content type no Content-Type header is set on the content.
            if (contentType != null)
            {
                response.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(contentType);
            }

            // A filename is only used when forceDownload is also true; otherwise it is ignored and
            // no Content-Disposition header is added.
            if (filename != null)
            {
                if (forceDownload)
                {
                    // The disposition type is the literal "Filename" and the name goes into its
                    // FileName parameter.
                    response.Content.Headers.ContentDisposition = new System.Net.Http.Headers.ContentDispositionHeaderValue("Filename");
                    response.Content.Headers.ContentDisposition.FileName = filename;
                }
            }

            return response;

        }

        internal HttpResponseMessage Response_Exception(Exception exception, string message)
        {
            return Response_Exception(Request, exception, message);
        }

        /// <summary>
        /// The request is taken as a parameter so the logged Uri and the error Href come from the
        /// same request.
        /// </summary>
        private HttpResponseMessage Response_Exception(HttpRequestMessage request, Exception exception, string message)
        {
            //Log4Net
            string strMessage;

            // An empty or whitespace message is dropped, leaving only the exception text, e.g.
            // "Exception: Timeout".
            if (!string.IsNullOrWhiteSpace(message))
            {
                strMessage = "Error: " + message + ", Exception: " + exception.Message;
            }
            else
            {
                strMessage = "Exception: " + exception.Message;
            }

            // The full exception is passed to log4net so the stack trace is logged along with the
            // Uri.
            log.Error(string.Format("Uri: '{0}', {1}", request.RequestUri, strMessage), exception);

            // The returned Message holds only the caller's message; the exception, its inner
            // exceptions and stack traces stay in the log.
            return Response_InternalServerError("500", "Internal Server Error", message, request);
        }

        internal HttpResponseMessage Response_InternalServerError(string Code, string Title, string Message, HttpRequestMessage httpRequestMessage = null)
        {
            var internalError = new Error()
            {
                Code = Code,
                Title = Title,
                Message = Message
            };

            // Falls back to the controller's current Request when no request is passed.
            var request = httpRequestMessage ?? Request;

            // The error is wrapped in a collection whose Href is the request Uri, and the status
            // is always 500.
            return CollectionResponseError(HttpStatusCode.InternalServerError, request, new ApiCollection() { Collection = new Collection() { Href = request.RequestUri, Error = internalError } });
        }
        /// <summary>
        /// Create a response message containing the information that there is a problem with the message received from message sender, no additional data, or relationship.
        /// </summary>
        /// <param name="errorCode"></param>
        /// <param name="request"></param>
        /// <param name="apiCollection"></param>
        /// <returns></returns>
        private HttpResponseMessage CollectionResponseError(HttpStatusCode errorCode, HttpRequestMessage request, ApiCollection apiCollection)
        {
            return request.CreateResponse(errorCode, apiCollection);
        }

        /// <summary>
        /// Validate object.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        internal List<Error> ValidateItem<T>(T data) where T : class
        {
            List<Error> errors = new List<Error>();

            //Is object present?
            if (data == null)
            {
                // A null object yields a single error and annotation validation is skipped.
                errors.Add(new Error()
                {
                    Title = "No object was posted",
                    Message = "The posted (PUT/POST) object is missing or badly formatted!"
                });

                //Return Early! Don't Pass GO... Don't validate...
                return errors;
            }

            //Data annotation validation
            EntityValidationResult entityValidation = EntityValidator.Validate<T>(data);

            if (entityValidation.HasError)
            {
                foreach (var validationResult in entityValidation.Errors)
                {
                    // One error is added per member name, so a result without member names adds
                    // nothing and a result naming two members adds two errors with the same
                    // message.
                    foreach (string memberName in validationResult.MemberNames)
                    {
                        errors.Add(new Error()
                        {
                            Title = memberName,
                            Message = validationResult.ErrorMessage
                        });
                    }
                }
            }

            return errors;
        }


    }
}
