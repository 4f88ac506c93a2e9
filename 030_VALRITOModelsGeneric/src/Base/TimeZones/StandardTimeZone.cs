/*
 * Describes a time zone by Id, description and one fixed UtcOffset. There is no daylight-saving
 * rule, and every property stays settable after construction.
 */
using System;

namespace VALRITO.Models.Generic.Base.TimeZones
{
    public class StandardTimeZone
    {
        public StandardTimeZone(string id, TimeSpan utcOffset, string description)
        {
            Id = id;
            UtcOffset = utcOffset;
            Description = description;
        }

        public string Id { get; set; }

        public string Description { get; set; }

        public TimeSpan UtcOffset { get; set; }

    } // END public class StandardTimeZone
}

//END namespace VALRITO.Models.Generic.Base.TimeZones
