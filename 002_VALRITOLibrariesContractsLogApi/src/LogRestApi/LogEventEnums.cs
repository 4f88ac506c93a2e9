namespace VALRITO.Libraries.Contracts.LogRestApi
{
    /// <summary>
    /// Same numbers as VALRITO.Libraries.Model.Config.Direction (Receive 0, Send 1).
    /// </summary>
    public enum LogEventEndPointDirection
    {
        Incoming = 0,
        Outgoing = 1
    }

    /// <summary>
    /// Id of the endpoint type row.
    /// </summary>
    public enum LogEventEndPointType
    {
        File = 1,
        AzureFunction = 2
    }

    /// <summary>
    /// Cast by number to VALRITO.Libraries.Model.Log.EventDirection, so each value is a
    /// combination of its flags (Incoming 1, Outgoing 2, External 16, Process 64, Receive 2048,
    /// Send 4096, Transmission_Failure 16384, BizTalk 524288).
    /// </summary>
    public enum LogEventEventDirection
    {
        Received = 16 | 1,
        ReceivedSuccess = Received | 2048,
        ReceivedFailure = Received | 16384,
        Sent = 16 | 2,
        SentSuccess = Sent | 4096,
        SentFailure = Sent | 16384,
        ProcessingStart = 64 | 1,
        ProcessingEnd = 64 | 2,
        ProcessingEndSuccess = ProcessingEnd | 4096,
        ProcessingEndFailure = ProcessingEnd | 16384,
        BizTalkInbound = 524288 | 2048
    }

    /// <summary>
    /// Names of context properties with a meaning of their own.
    /// </summary>
    public static class DefaultContextProperties
    {
        public const string Filename = "Filename";
        public const string MessageTypeNameFromBizTalk = "http://schemas.microsoft.com/BizTalk/2003/system-properties#MessageType";
    }
}
