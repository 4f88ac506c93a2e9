/*
 * ActiveMQ destination kinds, permanent or temporary, numbered 0 to 3.
 */
namespace VALRITO.Libraries.Model.Api.v4.MessageControl.Interfaces
{
    public enum ActiveMqDestinationType
    {
        Queue,
        Topic,
        TemporaryQueue,
        TemporaryTopic
    }
}
