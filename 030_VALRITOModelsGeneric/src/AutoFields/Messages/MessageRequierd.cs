/*
 * Marked obsolete with the error flag set, so any use fails to compile; MessageRequired replaces
 * it.
 */
using VALRITO.Models.Generic.AutoFields.Messages.Interfaces;

namespace VALRITO.Models.Generic.AutoFields.Messages
{
    [System.Obsolete("MessageRequierd is deprecated, use MessageRequired instead", true)]
    public class MessageRequierd : IMessage
    {
        public string required { get; set; }
    }
}
