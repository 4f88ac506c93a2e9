/*
 * Adds the message body text to the fields inherited from Message.
 */
namespace VALRITO.Libraries.Azure.Models.Storage
{
    public class ReceivedMessage : Message
    {
        public string Body { get; set; }
    }
}
