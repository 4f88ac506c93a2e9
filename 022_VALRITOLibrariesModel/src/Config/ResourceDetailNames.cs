/*
 * Resource detail names, each text matching its identifier; LogText equals the EventDetailNames
 * text, so the value alone doesn't show its set.
 */
namespace VALRITO.Libraries.Model.Config
{
    public static class ResourceDetailNames
    {
        public const string StatusCode = "StatusCode";
        public const string Name = "Name";
        public const string Description = "Description";
        public const string MonitorAgent = "MonitorAgent";
        public const string Category = "Category";
        public const string Application = "Application";
        public const string LogText = "LogText";
        public const string ErrorCode = "ErrorCode";
    }
}
