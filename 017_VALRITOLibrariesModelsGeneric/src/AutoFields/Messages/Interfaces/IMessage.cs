/*
 * Empty message base that other message types derive from; with no properties it serializes as an
 * empty JSON object.
 */
using Newtonsoft.Json;

namespace VALRITO.Libraries.Models.Generic.AutoFields.Messages.Interfaces
{
    public class IMessage
    {
        public IMessage()
        {
        }
    }
}
