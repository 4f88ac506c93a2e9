/*
 * Empty class that the message classes derive from, giving them a common type.
 */
namespace VALRITO.Models.Generic.AutoFields.Messages.Interfaces
{
  public class IMessage
  {
  }
}
