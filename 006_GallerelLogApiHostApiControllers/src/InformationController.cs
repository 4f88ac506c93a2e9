/*
 * Serves GET api/Information/Version by reading the file version of the running assembly and
 * returning it as a text body through the base controller's Response helper; any failure is logged
 * and turned into the base controller's 500 error collection.
 */
using System;
using System.Net;
using Swagger.Net.Annotations;
using System.Web.Http;
using System.Reflection;
using VALRITO.Libraries.Common.Generic;
using System.Diagnostics;

namespace Gallerel.LogApiHost.ApiControllers
{
    [RoutePrefix("api/Information")]
    public class InformationController : BaseApiController
    {
        /// <summary>
        /// Version information about this instance is returned
        /// </summary>
        /// <returns>Version information</returns>
        [SwaggerResponse(HttpStatusCode.OK, Description = "get the installed LogApi version", Type = typeof(string))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unknown error")]
        [HttpGet(), Route("Version")]
        public System.Net.Http.HttpResponseMessage Get()
        {
            try
            {
                // FileVersionInfo reads the version resource of the assembly file on disk.
                var version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;

                return Response(HttpStatusCode.OK, Request, Strings.GenerateStreamFromString(version), "application/text");
            }
            catch (Exception Ex)
            {
                log.Error(string.Format("There is a problem fetching the Version info"), Ex);
                // Response_Exception writes its own log entry with the request Uri, then returns a
                // 500 whose message is just this text.
                return Response_Exception(Ex, "Get LogApi version");
            }
        }

    }
}
