/*
 * Fixed names for artifact kinds, held as static readonly strings rather than constants, so they
 * cannot be used as switch cases or attribute arguments.
 */
namespace VALRITO.Libraries.Model.Core
{
    public static class ArtifactTypes
    {
        public static readonly string WebClient = "WebClient";
        public static readonly string WebAPI = "WebAPI";
        public static readonly string LogAPI = "LogAPI";
        public static readonly string LoggingService = "LoggingService";
        public static readonly string MonitoringService = "MonitoringService";
    }
}
