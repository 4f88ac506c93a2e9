/*
 * Pairs a DateTime with a DateTimeZone; nothing here converts one or checks it against the other.
 */
using System;

namespace VALRITO.Models.Generic.Base.Time
{
    public class ZonedDateTime
    {
        public DateTime DateTime { get; set; }

        public DateTimeZone Zone { get; set; }
    }
}
