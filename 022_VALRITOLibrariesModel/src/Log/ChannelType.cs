/*
 * Names three channel kinds, File, MSMQ and ActiveMQ, with implicit values 0, 1 and 2.
 */
namespace VALRITO.Libraries.Model.Log
{
    public enum ChannelType
    {
        File,
        MSMQ,
        ActiveMQ
    }
}
