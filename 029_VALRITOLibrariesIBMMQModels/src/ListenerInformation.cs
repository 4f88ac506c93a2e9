/*
 * Snapshot of one listener: its name, its description, and whether it is running.
 */
namespace VALRITO.Libraries.IBM.MQ.Models
{
    public class ListenerInformation
    {
        
        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsRunning { get; set; }
    }
}
