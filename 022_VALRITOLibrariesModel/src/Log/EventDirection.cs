/*
 * Flag bits for an event's direction: Incoming 1, Outgoing 2, Request 4, Response 8. The scope
 * bits are External 16, Internal 32 and Process 64, and a high range starts at Receive 2048. Every
 * named combination is a bitwise OR of these.
 */
using System;

namespace VALRITO.Libraries.Model.Log
{
    [Flags]
    public enum EventDirection
    {
        /// <summary>
        /// Default and Unknown are 0, so HasFlag(Default) is true for every value; only an equality
        /// test detects them.
        /// </summary>
        Default = 0,
        Unknown = Default,

        Incoming = 1,
        Outgoing = 2,
        Request = 4,
        Response = 8,

        IncomingRequest = Incoming | Request,
        OutgoingRequest = Outgoing | Request,
        IncomingResponse = Incoming | Response,
        OutgoingResponse = Outgoing | Response,

        External = 16,
        ExternalIncoming = External | Incoming,
        ExternalIncomingRequest = External | Incoming | Request,
        ExternalIncomingResponse = External | Incoming | Response,
        ExternalOutgoing = External | Outgoing,
        ExternalOutgoingRequest = External | Outgoing | Request,
        ExternalOutgoingResponse = External | Outgoing | Response,

        Internal = 32,
        InternalIncoming = Internal | Incoming,
        InternalOutgoing = Internal | Outgoing,

        Process = 64,
        ProcessIncoming = Process | Incoming,
        ProcessOutgoing = Process | Outgoing,

        Receive = 2048,
        Send = 4096,
        Transmission_FailureToBeRetried = 8192,
        Transmission_Failure = 16384,
        /// <summary>
        /// 32 &lt;&lt; 14 is 524288 (bit 19), above Transmission_Failure at 16384, so
        /// BizTalk_Receive is 524288 | 2048 = 526336.
        /// </summary>
        BizTalk = 32 << 14,
        BizTalk_Receive = BizTalk | Receive,
        BizTalk_Send = BizTalk | Send,
        BizTalk_Transmission_FailureToBeRetried = BizTalk | Transmission_FailureToBeRetried,
        BizTalk_Transmission_Failure = BizTalk | Transmission_Failure,
    }
}
