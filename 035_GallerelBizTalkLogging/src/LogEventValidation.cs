using VALRITO.Libraries.Contracts.LogRestApi;
using VALRITO.Libraries.Models.Generic.Api.Collection_Json;

using System;
using System.Collections.Generic;

namespace Gallerel.BizTalk.Logging
{
    /// <summary>
    /// The checks the Log API makes on a posted event (date range and defined enum values), run
    /// before the event is written to file.
    /// </summary>
    public static class LogEventValidation
    {
        public static bool IsValid(this LogEvent logEvent, out List<Error> errors)
        {
            errors = new List<Error>();

            if (logEvent.LogDateTime < new DateTimeOffset(1990, 1, 1, 0, 0, 0, TimeSpan.Zero) || logEvent.LogDateTime > new DateTimeOffset(9999, 12, 12, 23, 59, 59, TimeSpan.Zero))
                errors.Add(new Error { Title = "LogDateTime", Message = "The LogDateTime field is required and the value provided must be between 1990-01-01 00:00:00Z and 9999-12-12 23:59:59Z" });

            if (!Enum.IsDefined(typeof(LogEventEndPointDirection), logEvent.EndPointDirection))
                errors.Add(new Error { Title = "EndPointDirection", Message = $"{logEvent.EndPointDirection} is not a valid EndPointDirection" });

            if (logEvent.EventDirection.HasValue && !Enum.IsDefined(typeof(LogEventEventDirection), logEvent.EventDirection.Value))
                errors.Add(new Error { Title = "EventDirection", Message = $"{logEvent.EventDirection} is not a valid EventDirection" });

            if (!Enum.IsDefined(typeof(LogEventEndPointType), logEvent.EndPointTypeId))
                errors.Add(new Error { Title = "EndPointTypeId", Message = $"{logEvent.EndPointTypeId} is not a valid EndPointTypeId" });

            return errors.Count == 0;
        }
    }
}
