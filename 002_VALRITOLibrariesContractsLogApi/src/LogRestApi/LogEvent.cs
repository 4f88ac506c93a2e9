/*
 * JSON shape of a log event posted to the Log API, with a serializer and a validator. ToJson
 * writes every public property through Json.NET, including both the single Body and the Bodies
 * list. IsValid is independent of serialization and can be called before or after it. It checks
 * only the date range and whether each enum field holds a named value, and collects every failure
 * instead of stopping at the first.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using VALRITO.Libraries.Models.Generic.Api.Collection_Json;

namespace VALRITO.Libraries.Contracts.LogRestApi
{
    /// <summary>
    /// A log event as posted to the Log API (JSON). Body, and each entry of Bodies, is a message
    /// body; Context holds the message's context properties by name.
    /// </summary>
    public class LogEvent
    {
        public int LogAgentValueId { get; set; }
        public DateTimeOffset LogDateTime { get; set; }
        public string EndPointName { get; set; }
        public string EndPointUri { get; set; }
        public LogEventEndPointDirection EndPointDirection { get; set; }
        public LogEventEndPointType EndPointTypeId { get; set; }
        public string OriginalMessageTypeName { get; set; }
        /// <summary>
        /// Nullable, so an event may omit its direction; IsValid then skips that check.
        /// </summary>
        public LogEventEventDirection? EventDirection { get; set; }
        public string ProcessingUser { get; set; }
        public int SequenceNo { get; set; }
        public int EventNumber { get; set; }
        public string LogText { get; set; }
        public string ApplicationInterchangeId { get; set; }
        public Guid LocalInterchangeId { get; set; }
        public int LogStatus { get; set; }
        public string ProcessName { get; set; }
        public string ProcessingMachineName { get; set; }
        public string ProcessingModuleName { get; set; }
        public string ProcessingModuleType { get; set; }
        public Guid? ServiceInstanceActivityId { get; set; }
        public int ProcessingTime { get; set; }
        public byte[] Body { get; set; }
        public List<byte[]> Bodies { get; set; }
        public IDictionary<string, string> Context { get; set; }

        /// <summary>
        /// Serializes the whole object with Json.NET's default settings; byte arrays come out as
        /// base64 strings, and null properties are written as null.
        /// </summary>
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// The checks the Log API makes on a posted event: the date range and defined enum values.
        /// </summary>
        public bool IsValid(out List<Error> errors)
        {
            // A fresh list on every call, so errors never carry over between validations.
            errors = new List<Error>();

            // Both bounds are inclusive because the tests are strict < and >. A default
            // DateTimeOffset (year 1) falls below 1990 and is reported, which is how a missing
            // date is caught.
            if (LogDateTime < new DateTimeOffset(1990, 1, 1, 0, 0, 0, TimeSpan.Zero) || LogDateTime > new DateTimeOffset(9999, 12, 12, 23, 59, 59, TimeSpan.Zero))
                errors.Add(new Error { Title = "LogDateTime", Message = "The LogDateTime field is required and the value provided must be between 1990-01-01 00:00:00Z and 9999-12-12 23:59:59Z" });

            // Enum.IsDefined accepts only values that equal a named member, so a value cast from
            // an out-of-range number, e.g. 99, is reported.
            if (!Enum.IsDefined(typeof(LogEventEndPointDirection), EndPointDirection))
                errors.Add(new Error { Title = "EndPointDirection", Message = $"{EndPointDirection} is not a valid EndPointDirection" });

            if (EventDirection.HasValue && !Enum.IsDefined(typeof(LogEventEventDirection), EventDirection.Value))
                errors.Add(new Error { Title = "EventDirection", Message = $"{EventDirection} is not a valid EventDirection" });

            if (!Enum.IsDefined(typeof(LogEventEndPointType), EndPointTypeId))
                errors.Add(new Error { Title = "EndPointTypeId", Message = $"{EndPointTypeId} is not a valid EndPointTypeId" });

            // Valid only when no check added an error; the list is returned through errors either
            // way.
            return errors.Count == 0;
        }
    }
}
