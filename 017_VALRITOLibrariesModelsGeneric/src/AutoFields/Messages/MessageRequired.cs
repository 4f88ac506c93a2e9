/*
 * Message that carries a Required text; the parameterless constructor leaves Required null, so it
 * serializes as null unless set.
 */
using VALRITO.Libraries.Models.Generic.AutoFields.Messages.Interfaces;

namespace VALRITO.Libraries.Models.Generic.AutoFields.Messages
{
    public class MessageRequired : IMessage
    {
        public MessageRequired()
        {
           
        }

        public MessageRequired(string messageToShow)
        {
            Required = messageToShow;
        }

        public string Required { get; set; }
    }
}
