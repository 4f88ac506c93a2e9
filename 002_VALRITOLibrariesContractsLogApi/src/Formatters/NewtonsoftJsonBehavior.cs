/*
 * Replaces WCF's JSON handling on WebHttp endpoints with Newtonsoft.Json, choosing a formatter per
 * operation. Requests that carry parameters in a body, and replies with a non-void value, go
 * through NewtonsoftJsonDispatchFormatter; the base WebHttpBehavior handles every other request
 * and reply. The formatter reads the body as raw bytes, so it depends on a content type mapper
 * that reports Raw. It builds its replies as JSON messages carrying the status and headers the
 * operation set on WebOperationContext.
 */
using System;
using System.IO;
using System.Net;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Runtime.Serialization.Json;
using System.ServiceModel.Web;
using System.Text;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace VALRITO.Libraries.Contracts.Formatters
{
    /// <summary>
    /// WebHttp behaviour that reads request bodies and writes replies with Newtonsoft.Json. GET
    /// operations keep the query-string formatter of the base behaviour. Use it together with
    /// NewtonsoftJsonContentTypeMapper, which hands every body over as raw bytes.
    /// </summary>
    public class NewtonsoftJsonBehavior : WebHttpBehavior
    {
        protected override IDispatchMessageFormatter GetRequestDispatchFormatter(OperationDescription operation, ServiceEndpoint endpoint)
        {
            var webInvoke = operation.Behaviors.Find<WebInvokeAttribute>();
            // WebGet operations have no WebInvokeAttribute. Those operations, GET invokes and
            // operations without parameters have no body to read, so the base formatter keeps
            // binding them from the URI and query string.
            if (webInvoke == null || webInvoke.Method == "GET" || operation.Messages[0].Body.Parts.Count == 0)
            {
                return base.GetRequestDispatchFormatter(operation, endpoint);
            }

            // A bare body can fill only one parameter, so more than one part forces wrapping. For
            // example, SaveConfiguration(string) in the default Bare style is unwrapped, and its
            // body is the JSON string itself.
            var wrapped = webInvoke.BodyStyle == WebMessageBodyStyle.Wrapped || webInvoke.BodyStyle == WebMessageBodyStyle.WrappedRequest
                || operation.Messages[0].Body.Parts.Count > 1;
            return new NewtonsoftJsonDispatchFormatter(operation, wrapped);
        }

        protected override IDispatchMessageFormatter GetReplyDispatchFormatter(OperationDescription operation, ServiceEndpoint endpoint)
        {
            // A one-way operation has only the request message, and a void operation has nothing
            // to serialize, so both keep the base reply formatter.
            if (operation.Messages.Count == 1 || operation.Messages[1].Body.ReturnValue.Type == typeof(void))
            {
                return base.GetReplyDispatchFormatter(operation, endpoint);
            }

            // The wrapped flag affects only request reading, so false is passed here and the
            // return value becomes the whole body.
            return new NewtonsoftJsonDispatchFormatter(operation, false);
        }
    }

    /// <summary>
    /// A JSON body is one bare parameter, or an object naming each parameter when wrapped; a
    /// wrapped parameter left out takes its declared default. A null result gives an empty body
    /// (used with 304 Not Modified).
    /// </summary>
    internal class NewtonsoftJsonDispatchFormatter : IDispatchMessageFormatter
    {
        private readonly OperationDescription _operation;
        /// <summary>
        /// True when the body is an object with one property per parameter; false when the body is
        /// the single parameter's value.
        /// </summary>
        private readonly bool _wrapped;

        public NewtonsoftJsonDispatchFormatter(OperationDescription operation, bool wrapped)
        {
            _operation = operation;
            _wrapped = wrapped;
        }

        public void DeserializeRequest(Message message, object[] parameters)
        {
            // This is null when the operation has no synchronous method, and then no declared
            // defaults are known.
            var methodParameters = _operation.SyncMethod?.GetParameters();
            var parts = _operation.Messages[0].Body.Parts;
            foreach (MessagePartDescription part in parts)
            {
                var info = methodParameters?[part.Index];
                // Every parameter starts at its declared default, or else at default(T): a zeroed
                // instance for value types and null for reference types, so int page becomes 0. A
                // wrapped body that leaves out a parameter keeps this value.
                parameters[part.Index] = info != null && info.HasDefaultValue ? info.DefaultValue
                    : part.Type.IsValueType ? Activator.CreateInstance(part.Type) : null;
            }

            // Mono records the template match only in its own formatter; the service reads the
            // request URI from it.
            var request = WebOperationContext.Current?.IncomingRequest;
            if (request != null && request.UriTemplateMatch == null)
            {
                request.UriTemplateMatch = new UriTemplateMatch { RequestUri = message.Headers.To };
            }

            // An empty message keeps the defaults set above.
            if (message.IsEmpty)
            {
                return;
            }

            string json;
            // Mono hands a raw body over as a message that carries it in a Stream property.
            if (message.GetType().GetProperty("Stream")?.GetValue(message) is Stream stream)
            {
                using (var streamReader = new StreamReader(stream, Encoding.UTF8))
                {
                    json = streamReader.ReadToEnd();
                }
            }
            else
            {
                using (XmlDictionaryReader reader = message.GetReaderAtBodyContents())
                {
                    // With the raw content format, the body bytes sit inside a Binary element as
                    // base64 and are decoded here as UTF-8 JSON.
                    reader.ReadStartElement("Binary");
                    json = Encoding.UTF8.GetString(reader.ReadContentAsBase64());
                }
            }

            if (!_wrapped)
            {
                // Unwrapped means the whole body is the first part's value.
                parameters[parts[0].Index] = JsonConvert.DeserializeObject(json, parts[0].Type);
                return;
            }

            var body = JObject.Parse(json);
            foreach (MessagePartDescription part in parts)
            {
                // Property names match parameter names in any case. A parameter with no property
                // keeps its default, and unknown properties are ignored.
                var token = body.GetValue(part.Name, StringComparison.OrdinalIgnoreCase);
                if (token != null)
                {
                    parameters[part.Index] = token.ToObject(part.Type);
                }
            }
        }

        public Message SerializeReply(MessageVersion messageVersion, object[] parameters, object result)
        {
            // The status, headers and content type the operation set on WebOperationContext go
            // with the reply.
            var response = WebOperationContext.Current?.OutgoingResponse;
            var httpResponse = new HttpResponseMessageProperty();
            if (response != null)
            {
                httpResponse.StatusCode = response.StatusCode;
                httpResponse.StatusDescription = response.StatusDescription;
                httpResponse.Headers.Add(response.Headers);
            }
            // A Content-Type copied from the response headers wins; otherwise the operation's
            // ContentType is used, and application/json is the last choice.
            if (string.IsNullOrEmpty(httpResponse.Headers[HttpResponseHeader.ContentType]))
            {
                httpResponse.Headers[HttpResponseHeader.ContentType] = response?.ContentType ?? "application/json";
            }

            Message reply;
            if (result == null)
            {
                // The message gets no body at all, so a 304 reply carries no content.
                reply = Message.CreateMessage(messageVersion, _operation.Messages[1].Action, new EmptyBodyWriter());
            }
            else
            {
                var json = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(result));
                // The Newtonsoft output is turned back into a JSON XML reader so the web encoder
                // writes it as JSON. Max quotas keep large replies within the reader's limits.
                reply = Message.CreateMessage(messageVersion, _operation.Messages[1].Action,
                    JsonReaderWriterFactory.CreateJsonReader(json, XmlDictionaryReaderQuotas.Max));
            }

            // Tells the web encoder to write this body as JSON rather than XML.
            reply.Properties.Add(WebBodyFormatMessageProperty.Name, new WebBodyFormatMessageProperty(WebContentFormat.Json));
            reply.Properties[HttpResponseMessageProperty.Name] = httpResponse;
            return reply;
        }

        private class EmptyBodyWriter : BodyWriter
        {
            /// <summary>
            /// Passing true marks the writer as buffered, so the empty body can be written more
            /// than once.
            /// </summary>
            public EmptyBodyWriter() : base(true)
            {
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
            }
        }
    }
}
