/*
 * A mutable value type that carries the default context values of one log entry. These include the
 * interchange and integration identifiers, the message type, the log text and status, the
 * endpoints, processing details and the processing state.
 */
using System;

namespace VALRITO.Libraries.DAL.Base
{
    public struct DefaultContextPropertyValues
    {
        public Guid InterchangeIdGuid;
        /// <summary>
        /// Nullable identifiers can stay unset. Each copy of the struct has its own field values.
        /// </summary>
        public int? InterchangeId;
        public int? IntegrationId;
        public int? ApplicationId;
        public int MessageTypeId;
        public string LogText;
        public long? LogStatus;
        public int? SourceId;
        public int? DestinationId;
        public string ApplicationInterchangeId;
        public string ProcessingServerName;
        public string ProcessName;
        public string ProcessingModuleName;
        public string ProcessingModuleType;
        public int? ProcessingTime;
        public Guid ServiceInstanceActivityId;
        public int EndPointId;
        public Model.Log.ProcessingState ProcessingState;
    }
}
