/*
 * Stored time zone: a required name of at most 256 characters, a description, a UTC offset kept as
 * text, and a byte-array timestamp.
 */
using System.ComponentModel.DataAnnotations;

namespace VALRITO.Libraries.Models.Generic.Metrics.Storage
{
    public class TimeZone
    {
        public int? TimeZoneId { get; set; }

        [Required]
        [StringLength(256)]
        public string Name { get; set; }

        public string Description { get; set; }

        public string UtcOffset { get; set; }

        public byte[] Timestamp { get; set; }
    }
}
