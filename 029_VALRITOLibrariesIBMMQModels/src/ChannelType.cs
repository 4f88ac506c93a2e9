/*
 * Two channel kinds, server at 0 and client at 1.
 */
namespace VALRITO.Libraries.IBM.MQ.Models
{
    public enum ChannelType
    {
        Server = 0,
        Client = 1
    }
}
