/*
 * Plain model keyed by Id; its nullable times and length tell an unset value apart from zero or a
 * real date.
 */
using System;

namespace VALRITO.Libraries.Azure.Models.Storage
{
    public class Message
    {
        public string Id { get; set; }
        public DateTimeOffset? FirstMessageInsertionTime { get; set; }
        public DateTimeOffset? FirstMessageExpirationTime { get; set; }
        public int? Length { get; set; }
    }
}
