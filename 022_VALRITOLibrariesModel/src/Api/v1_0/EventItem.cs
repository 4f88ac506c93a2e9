/*
 * Pairs an event id with a log database id plus a comment; the two-argument constructor sets only
 * the ids.
 */
using System;

namespace VALRITO.Libraries.Model.Api.v1_0
{
    public class EventItem
    {
        public EventItem()
        { }

        public EventItem(Guid eventId, int logDatabaseId)
        {
            EventId = eventId;
            LogDatabaseId = logDatabaseId;
        }

        public Guid EventId { get; set; }

        public int LogDatabaseId { get; set; }

        public string Comment { get; set; }
    }
}
