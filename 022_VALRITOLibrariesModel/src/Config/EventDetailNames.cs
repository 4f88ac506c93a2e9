/*
 * Event detail field names kept as string constants, one per detail such as sequence number,
 * endpoint, log time or processing data; each text matches its identifier exactly.
 */
namespace VALRITO.Libraries.Model.Config
{
    /// <summary>
    /// Being const, the values are copied into referencing assemblies at compile time, so a changed
    /// text takes effect there only after they are rebuilt.
    /// </summary>
    public static class EventDetailNames
    {
        /// <summary>
        /// All 27 texts are distinct, so a value maps back to one constant.
        /// </summary>
        public const string SequenceNo = "SequenceNo";
        public const string EndPointDirection = "EndPointDirection";
        public const string EventDirection = "EventDirection";
        public const string EndPointName = "EndPointName";
        public const string EndPointURI = "EndPointURI";
        public const string EventNumber = "EventNumber";
        public const string LocalInterchangeId = "LocalInterchangeId";
        public const string AgentSourceId = "AgentSourceId";
        public const string LogDateTime = "LogDateTime";
        public const string LogStatusId = "LogStatusId";
        public const string LogText = "LogText";
        public const string OriginalMessageTypeName = "OriginalMessageTypeName";
        public const string MessageTypeName = "MessageTypeName";
        public const string ProcessName = "ProcessName";
        public const string ProcessingMachineName = "ProcessingMachineName";
        public const string ProcessingModuleName = "ProcessingModuleName";
        public const string ProcessingState = "ProcessingState";
        public const string ProcessingTime = "ProcessingTime";
        public const string ProcessingModuleType = "ProcessingModuleType";
        public const string ProcessingUser = "ProcessingUser";
        public const string ServiceInstanceActivityId = "ServiceInstanceActivityId";
        public const string Size = "Size";
        public const string ApplicationInterchangeId = "ApplicationInterchangeId";
        public const string ServiceInstanceSequenceNo = "ServiceInstanceSequenceNo";
        public const string ReceiptStatusId = "ReceiptStatusId";
        public const string MessageGuid = "MessageGuid";
        public const string EventId = "EventId";
    }
}
