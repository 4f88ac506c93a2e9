/*
 * Builds one log event through write-only properties and context entries, then serializes it to
 * JSON and saves it as a new file under OutputPath. Every setter writes into a single event
 * created with defaults at construction, so values carry over between Write calls until they are
 * overwritten. Clear empties the context, drops the body and restamps the time, but leaves all
 * other fields as they were.
 */
using VALRITO.Libraries.Contracts.LogRestApi;

using System;

namespace Gallerel.BizTalk.Logging
{
    public class BusinessLogger
    {
        /// <summary>
        ///     Base LogEvent class used for storing data..
        /// </summary>
        private GallerelLogEvent _gallerelLogEvent = new GallerelLogEvent();

        public BusinessLogger()
        {
            // Log Agent Value from Log Domain Portal (Log Agents)
            LogAgentValueId = 42;
        }

        public int LogAgentValueId { get; set; }

        public Guid LocalInterchangeId
        {
            set => _gallerelLogEvent.LogEvent.LocalInterchangeId = value;
        }

        public string Body
        {
            set
            {
                // A null, empty or whitespace value is ignored, so the previous body stays; for
                // example, setting "" after "abc" still writes the bytes of "abc". Only Clear sets
                // the body to null.
                if (!string.IsNullOrWhiteSpace(value))
                    _gallerelLogEvent.LogEvent.Body = System.Text.Encoding.UTF8.GetBytes(value);
            }
        }

        public string LogText
        {
            set => _gallerelLogEvent.LogEvent.LogText = value;
        }

        public string OrchestrationName
        {
            set => _gallerelLogEvent.LogEvent.ProcessingModuleName = value;
        }

        public string MessageTypeName
        {
            set => _gallerelLogEvent.LogEvent.OriginalMessageTypeName = value;
        }

        public string EndPointUri
        {
            set => _gallerelLogEvent.LogEvent.EndPointUri = value;
        }

        public string EndPointName
        {
            set => _gallerelLogEvent.LogEvent.EndPointName = value;
        }

        public LogEventEndPointDirection EndPointDirection
        {
            set => _gallerelLogEvent.LogEvent.EndPointDirection = value;
        }

        public LogEventEndPointType EndPointTypeId
        {
            set => _gallerelLogEvent.LogEvent.EndPointTypeId = value;
        }

        public LogEventEventDirection EventDirection
        {
            set => _gallerelLogEvent.LogEvent.EventDirection = value;
        }

        public int LogStatus
        {
            set => _gallerelLogEvent.LogEvent.LogStatus = value;
        }

        public void Clear()
        {
            ClearContextValues();

            _gallerelLogEvent.LogEvent.Body = null;

            // The time is set only here and when the logger is built, so without Clear every Write
            // carries that older time.
            _gallerelLogEvent.LogEvent.LogDateTime =
                DateTime.SpecifyKind(DateTime.Now, DateTimeKind.Local);
        }

        public void ClearContextValues()
        {
            _gallerelLogEvent.LogEvent.Context.Clear();
        }

        public void AddContextValue(string name, string value)
        {
            // The context is a Dictionary, so adding a name already present, or a null name,
            // throws. Call ClearContextValues or Clear before reusing names.
            _gallerelLogEvent.LogEvent.Context.Add(name, value);
        }

        /// <summary>
        /// LogAgentValueId is copied into the event here, so changes made to the property at any
        /// point before Write take effect.
        /// </summary>
        public void Write()
        {
            // Log Agent Value from Log Domain Portal (Log Agents)
            _gallerelLogEvent.LogEvent.LogAgentValueId = LogAgentValueId;

            // Validation only traces the errors; an invalid event is still serialized and written.
            ValidateLogEvent(_gallerelLogEvent.LogEvent);

            var eventBody = _gallerelLogEvent.LogEvent.ToJson();

            // A fresh Guid gives each Write its own file name. The folder must already exist,
            // because CreateText throws if it does not.
            using (var outputFile = System.IO.File.CreateText(System.IO.Path.Combine(OutputPath,
                       string.Format("LogEvent_{0}.json", Guid.NewGuid()))))
            {
                outputFile.WriteLine(eventBody);
            }
        }

        private void ValidateLogEvent(LogEvent logEvent)
        {
            //If not valid, write to trace
            if (!logEvent.IsValid(out var errors))
            {
                System.Diagnostics.Trace.WriteLine("Log Event is not valid!");
                foreach (var error in errors)
                {
                    System.Diagnostics.Trace.WriteLine(error.Title + "\t\t" + error.Message);
                }
            }
        }

        public string OutputPath { get; set; } = @"c:\temp\Gallerel\Logging";
    }
}
