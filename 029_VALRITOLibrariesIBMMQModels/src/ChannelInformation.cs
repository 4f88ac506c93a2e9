/*
 * Snapshot of one channel: its name, its status, and whether it is a server or client channel.
 */
namespace VALRITO.Libraries.IBM.MQ.Models
{
    public class ChannelInformation
    {                
        public string Name { get; set; }
        public ChannelInformationStatus Status { get; set; }
        public ChannelType ChannelType { get; set; }
    }
}
