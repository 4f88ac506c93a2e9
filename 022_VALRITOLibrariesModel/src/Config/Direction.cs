namespace VALRITO.Libraries.Model.Config
{
    public enum Direction
    {
        /// <summary>
        /// Negative values are markers; real directions start at 0.
        /// </summary>
        None = -2,
        Unknown = -1,
        Receive = 0,
        Send = 1,
        ReceiveFirst = 2,
        SendLast = 3,
        ReceiveLast = 4,
        SendFirst = 5,
        All = 6,
        /// <summary>
        /// Two-way values begin at 10, apart from one-way values.
        /// </summary>
        TwoWayReceive = 10,
        TwoWaySend = 11,
        /// <summary>
        /// Search-only directions: events at receive (In) or send (Out) endpoints.
        /// </summary>
        InReceive = 20,
        InSend = 21,
        OutReceive = 22,
        OutSend = 23,
    }
}
