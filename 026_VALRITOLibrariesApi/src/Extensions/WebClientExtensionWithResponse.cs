/*
 * A WebClient subclass that applies a millisecond timeout to each request and buffers each HTTP
 * response body so it can be read twice. GetWebRequest sets Timeout on every request the base
 * class creates. GetWebResponse copies the body into ResponseStream and hands WebClient a
 * BufferedWebResponse that reads from a separate copy. ResponseStream holds only the most recent
 * HTTP response body and is replaced on each call.
 */
using System;
using System.IO;
using System.Net;

namespace VALRITO.Libraries.Api.Extensions
{
    public class WebClientExtensionWithResponse : WebClient
    {
        public int Timeout { get; set; }

        /// <summary>
        /// The default of 120000 milliseconds is two minutes.
        /// </summary>
        public WebClientExtensionWithResponse()
            : this(120000)
        {

        }

        public WebClientExtensionWithResponse(int timeout)
        {
            Timeout = timeout;
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            var result = base.GetWebRequest(address);
            if (result != null)
            {
                // Timeout is read for each request, so changing the property affects only later
                // requests.
                result.Timeout = Timeout;
            }

            return result;
        }

        /// <summary>
        /// Retrieves the response stream from HttpRequest
        /// </summary>
        public MemoryStream ResponseStream
        {
            get; 
            private set;
        }

        protected override WebResponse GetWebResponse(WebRequest request)
        {
            var webResponse = base.GetWebResponse(request);

            var httpWebResponse = webResponse as HttpWebResponse;
            // Responses that are not HTTP pass through unbuffered and leave ResponseStream
            // unchanged.
            if (httpWebResponse != null)
            {
                using (var stream = httpWebResponse.GetResponseStream())
                {
                    this.ResponseStream = new MemoryStream();

                    // After CopyTo the stream's position is at its end, so readers must rewind it
                    // before reading.
                    stream.CopyTo(this.ResponseStream);
                }

                // ToArray copies the whole buffer whatever the position, so the body WebClient
                // reads starts at zero and doesn't share a position with ResponseStream.
                webResponse = new BufferedWebResponse(httpWebResponse, new MemoryStream(this.ResponseStream.ToArray()));
            }

            return webResponse;
        }

        private class BufferedWebResponse : WebResponse
        {
            private readonly WebResponse inner;
            private readonly Stream body;

            public BufferedWebResponse(WebResponse inner, Stream body)
            {
                this.inner = inner;
                this.body = body;
            }

            public override Stream GetResponseStream()
            {
                return body;
            }

            public override long ContentLength
            {
                // This reports the buffered byte count, not the length from the response headers.
                get { return body.Length; }
            }

            public override string ContentType
            {
                get { return inner.ContentType; }
            }

            public override Uri ResponseUri
            {
                get { return inner.ResponseUri; }
            }

            public override WebHeaderCollection Headers
            {
                get { return inner.Headers; }
            }

            public override void Close()
            {
                // Close releases both the buffered copy and the original response.
                body.Dispose();
                inner.Close();
            }
        }
    }
}
