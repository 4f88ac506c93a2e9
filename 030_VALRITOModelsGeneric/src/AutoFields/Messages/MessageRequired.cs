/*
 * Message holding the text shown for a required field; the parameterless constructor leaves it
 * null.
 */
using VALRITO.Models.Generic.AutoFields.Messages.Interfaces;

namespace VALRITO.Models.Generic.AutoFields.Messages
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
