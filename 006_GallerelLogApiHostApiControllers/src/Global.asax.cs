using log4net.Config;
using System.Web;
using System.Web.Http;

namespace Gallerel.LogApiHost
{
    /// <summary>
    /// The Log API's web application (Global.asax): configures log4net from Web.config and
    /// registers the controllers' attribute routes.
    /// </summary>
    public class WebApiApplication : HttpApplication
    {
        protected void Application_Start()
        {
            XmlConfigurator.Configure();
            GlobalConfiguration.Configure(Register);
        }

        /// <summary>
        /// Maps the [RoutePrefix]/[Route] attributes of the controllers in this assembly. The
        /// controllers write their own JSON, and Web API's JSON formatter reads the posted Log Events.
        /// </summary>
        public static void Register(HttpConfiguration config)
        {
            config.MapHttpAttributeRoutes();
        }
    }
}
