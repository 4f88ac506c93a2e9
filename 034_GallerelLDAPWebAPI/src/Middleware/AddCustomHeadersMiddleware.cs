/*
 * Adds a response time header and an API version header to every response that passes through it.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Gallerel.LDAP.WebAPI.Middleware
{
    public class AddCustomHeadersMiddleware
    {
        private readonly RequestDelegate _next;

        public AddCustomHeadersMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        public async Task Invoke(HttpContext context)
        {
            var watch = new Stopwatch();
            watch.Start();

            // OnStarting runs just before the headers are sent. The elapsed time therefore covers
            // the rest of the pipeline up to that point, but not the writing of the body.
            context.Response.OnStarting(state =>
            {
                var httpContext = (HttpContext)state;
                httpContext.Response.Headers.Add("X-Response-Time-Milliseconds", new[] { watch.ElapsedMilliseconds.ToString() });
                httpContext.Response.Headers.Add("X-Api-Version", new StringValues("2.0"));

                return Task.CompletedTask;
            }, context);

            await _next.Invoke(context);
        }
    }
}
