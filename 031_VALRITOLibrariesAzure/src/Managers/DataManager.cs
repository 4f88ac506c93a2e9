/*
 * Performs a synchronous GET with the process's default credentials and packs the status, headers
 * and decoded body into an ApiResponse. A WebException does not escape: the error response's
 * status, headers and body are captured and the exception is stored on the result. Other
 * exceptions, such as an invalid URI, still reach the caller. The body is decoded with the charset
 * named in Content-Type, or UTF-8 when none can be used.
 */
using System.Net.Mime;
using VALRITO.Libraries.Api;
using VALRITO.Libraries.Api.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace VALRITO.Libraries.Azure.Managers
{
    public static class DataManager
    {
        public static ApiResponse GetData(string requestUri)
        {
            // OK stays unless an error response with a status arrives.
            var apiResponse = new ApiResponse { StatusCode = HttpStatusCode.OK };

            Stream? responseStream = null;
            ContentType? contentType = null;

            using (var webclient = new WebClientExtension())
            {
                // Sends the credentials of the security context the process runs under.
                webclient.UseDefaultCredentials = true;
                webclient.Encoding = System.Text.Encoding.UTF8;

                try
                {
                    webclient.Headers.Add("Content-Type", "application/json");

                    var data = webclient.DownloadData(new Uri(requestUri));

                    apiResponse.Headers = GetResponseHeaders(webclient.ResponseHeaders);
                    contentType = TryGetContentType(webclient);

                    if (data != null)
                    {
                        responseStream = new MemoryStream(data);
                    }
                }
                catch (WebException webException)
                {
                    apiResponse.Exception = webException;

                    // Response is null when no HTTP reply came, such as on a name-resolution
                    // failure. In that case Exception is set but StatusCode remains OK.
                    var webresponse = (HttpWebResponse)webException.Response;

                    contentType = TryGetContentType(webclient);

                    // The body is read only when a positive Content-Length was reported; a length
                    // of -1, meaning unknown, skips it.
                    if (webresponse != null && webresponse.ContentLength > 0)
                    {
                        try
                        {
                            using (var networkStream = webresponse.GetResponseStream())
                            {
                                // Copying to memory keeps the body after the network stream is
                                // disposed; the position is reset before decoding.
                                var memoryStream = new MemoryStream();
                                networkStream.CopyTo(memoryStream);
                                responseStream = memoryStream;
                            }
                        }
                        catch (Exception e)
                        {
                        }
                    }

                    if(webresponse != null)
                    {
                        apiResponse.Headers = GetResponseHeaders(webresponse.Headers);
                        apiResponse.StatusCode = webresponse.StatusCode;
                    }
                }
                finally
                {
                    webclient.Dispose();
                }
            }

			// An empty or missing body leaves Body unset.
			if(responseStream != null && responseStream.Length > 0) {
                var encoding = Encoding.UTF8;

                try {
                    // For "text/plain; charset=iso-8859-1", GetEncoding("iso-8859-1") is used. An
                    // unknown charset throws, and UTF-8 is kept.
                    if(contentType != null && !String.IsNullOrWhiteSpace(contentType.CharSet)) {
                        encoding = System.Text.Encoding.GetEncoding(contentType.CharSet);
                    }
                }
                catch {
                }

                responseStream.Position = 0;
				StreamReader reader = new StreamReader(responseStream, encoding);
                apiResponse.Body = reader.ReadToEnd();
				reader.Close();
			}

            return apiResponse;
        }

        /// <summary>
        /// AllKeys holds each header name once, and a header with several values comes back as one
        /// comma-joined string.
        /// </summary>
        private static Dictionary<string, string> GetResponseHeaders(WebHeaderCollection responseHeaders)
        {
            var dict = new Dictionary<string, string>();

            foreach (var key in responseHeaders.AllKeys)
            {
                dict.Add(key, responseHeaders[key]);
            }

            return dict;
        }

        /// <summary>
        /// Returns null when the header is absent, blank or cannot be parsed, because a malformed
        /// value makes ContentType throw.
        /// </summary>
        private static ContentType? TryGetContentType(WebClientExtension webclient)
        {
            ContentType? contentType = null;
            try
            {
				string? header = webclient.ResponseHeaders["Content-Type"];
                if (!String.IsNullOrWhiteSpace(header))
                {
                    contentType = new ContentType(header);
                }
			}
            catch { }

			return contentType;
        }
    }
}
