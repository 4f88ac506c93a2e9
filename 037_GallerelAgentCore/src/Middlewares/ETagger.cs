/*
 * ETagMiddleware buffers a GET response in memory so it can hash the whole body before anything
 * reaches the client. UseETagger adds it to the pipeline; only what runs after it is buffered and
 * tagged.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Gallerel.Agent.Core.Middlewares
{
    /// <summary>
    /// Gives each successful GET answer an ETag (a hash of its body) and answers 304 without a
    /// body when the request's If-None-Match holds the same tag.
    /// </summary>
    public class ETagMiddleware
    {
        private readonly RequestDelegate _next;

        public ETagMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        public async Task InvokeAsync(HttpContext context)
        {
            // Other methods stream straight through, untagged.
            if (!HttpMethods.IsGet(context.Request.Method))
            {
                await _next(context);
                return;
            }

            var originalBody = context.Response.Body;
            using var buffer = new MemoryStream();
            context.Response.Body = buffer;
            try
            {
                await _next(context);
            }
            finally
            {
                // Restored even when the rest of the pipeline throws. The exception then skips the
                // copy below, so nothing buffered is sent.
                context.Response.Body = originalBody;
            }

            if (context.Response.StatusCode == StatusCodes.Status200OK && buffer.Length > 0)
            {
                // Base64 of the SHA-1 of the body bytes, wrapped in the quotes an HTTP entity-tag
                // needs. Equal bodies always get equal tags.
                var etag = "\"" + Convert.ToBase64String(SHA1.HashData(buffer.ToArray())) + "\"";
                context.Response.Headers.ETag = etag;

                // Only an If-None-Match of exactly this single tag matches. A list of tags, a weak
                // W/ form or * falls through to a normal 200.
                if (context.Request.Headers.IfNoneMatch == etag)
                {
                    context.Response.StatusCode = StatusCodes.Status304NotModified;
                    context.Response.ContentLength = null;
                    return;
                }
            }

            // Rewound because the pipeline left the position at the end of what it wrote.
            buffer.Position = 0;
            await buffer.CopyToAsync(originalBody);
        }
    }

    public static class ETaggerExtensions
    {
        public static IApplicationBuilder UseETagger(this IApplicationBuilder app)
        {
            return app.UseMiddleware<ETagMiddleware>();
        }
    }
}
