// Stand-in for the log4net.Ext.Json package's SerializedLayout (the package is not served): each
// logging event as one line of JSON with the members date, level, appname, logger, thread, ndc,
// message and exception, the lines a service's DiagnosticsSearch reads back from its
// diagnostic.log.json. Configured as <layout type="log4net.Layout.SerializedLayout, log4net.Ext.Json" />.
using System.IO;
using log4net.Core;
using Newtonsoft.Json;

namespace log4net.Layout
{
    public class SerializedLayout : LayoutSkeleton
    {
        public SerializedLayout()
        {
            IgnoresException = false;
        }

        public override void ActivateOptions()
        {
        }

        public override void Format(TextWriter writer, LoggingEvent loggingEvent)
        {
            writer.WriteLine(JsonConvert.SerializeObject(new
            {
                date = loggingEvent.TimeStamp,
                level = loggingEvent.Level?.Name,
                appname = loggingEvent.Domain,
                logger = loggingEvent.LoggerName,
                // The logging thread's number, as the event holds it (a named thread's name is no number: 0).
                thread = int.TryParse(loggingEvent.ThreadName, out var threadId) ? threadId : 0,
                ndc = loggingEvent.LookupProperty("NDC")?.ToString(),
                message = loggingEvent.RenderedMessage,
                exception = loggingEvent.ExceptionObject?.ToString()
            }));
        }
    }
}
