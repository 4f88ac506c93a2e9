using System;
using System.Net;
using Swagger.Net.Annotations;
using System.Web.Http;
using Newtonsoft.Json;
using VALRITO.Libraries.Common.Generic;
using VALRITO.Libraries.Models.Generic.Api.Collection_Json;

namespace Gallerel.LogApiHost.ApiControllers
{
    [RoutePrefix("api/IsAlive")]
    public class IsAliveController : BaseApiController
    {
        /// <summary>
        /// This method is used to tell callers if the API endpoint is alive (operational).
        /// </summary>
        /// <returns></returns>
        [SwaggerResponse(HttpStatusCode.OK, Description = "true, if this API is operational; otherwise, false", Type = typeof(bool))]
        [HttpGet(), Route("")]
        public System.Net.Http.HttpResponseMessage True()
        {
            // The body is the lowercase literal true, which is valid JSON; this endpoint has no
            // path that returns false.
            return Response_Json(HttpStatusCode.OK, Request, Strings.GenerateStreamFromString(Boolean.TrueString.ToLower()));
        }
    }
}
