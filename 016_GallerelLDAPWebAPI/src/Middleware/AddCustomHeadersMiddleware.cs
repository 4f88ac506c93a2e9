/*
 * Invoke only awaits the next delegate with the same HttpContext, doing no work of its own before
 * or after it.
 */
using Microsoft.AspNetCore.Http;
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;
using Microsoft.AspNetCore.Routing;

namespace Gallerel.LDAP.WebAPI.Middleware
{
    public partial class AddCustomHeadersMiddleware
    {
        public async Task Invoke(HttpContext context)
        {
            await next(context);
        }
    }
}
