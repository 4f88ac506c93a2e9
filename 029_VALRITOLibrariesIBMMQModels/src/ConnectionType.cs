/*
 * Connection modes numbered 0 to 7. BuildFromShortString parses them by name, and GetConnection
 * switches on them, with branches for only some of the modes.
 */
using System.Runtime.Serialization;

namespace VALRITO.Libraries.IBM.MQ.Models
{
    public enum ConnectionType
    {
        [EnumMember]
        None = 0,
        [EnumMember]
        Server = 1,
        [EnumMember]
        Client = 2,
        [EnumMember]
        DefaultClient = 3,
        [EnumMember]
        ClientXA = 4,
        [EnumMember]
        DefaultClientXA = 5,
        [EnumMember]
        ManagedClient = 6,
        [EnumMember]
        ManagedServer = 7,
    }
}
