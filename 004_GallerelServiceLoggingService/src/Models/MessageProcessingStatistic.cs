/*
 * Holds counters for a batch of processed messages; they are public fields, so callers can update
 * them by ref.
 */
namespace Gallerel.Service.LoggingService.Models
{
    public class MessageProcessingStatistic
    {
        public int NumberOfItems;
        public int NumberOfItemsFailed;
        public int TotalNumberOfSearchFieldValues;
        public long TotalSize;
    }
}
