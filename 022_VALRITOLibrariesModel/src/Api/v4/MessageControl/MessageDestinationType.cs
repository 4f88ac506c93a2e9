/*
 * Unknown is -1; File through Webhook then count 0 to 3.
 */
namespace VALRITO.Libraries.Model.Api.v4.MessageControl
{
    public enum MessageDestinationType
    {
        Unknown = -1,
        File,
        MSMQ,
        ActiveMQ,
        Webhook,
    }
}
