/*
 * Plain holder for an Event Hubs consumer group's name and its created and updated times, all kept
 * as strings.
 */
namespace VALRITO.Libraries.Azure.Models.EventHubs
{
    public class ConsumerGroupDescription
    {
        public string Name { get; set; }
        
        public string CreatedAt { get; set; }

        public string UpdatedAt { get; set; }
    }
}
