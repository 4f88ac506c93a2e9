/*
 * IMessage type holding one required string, marked obsolete-as-error so any reference fails to
 * compile.
 */
namespace VALRITO.Libraries.Models.Generic.AutoFields.Messages
{
    using VALRITO.Libraries.Models.Generic.AutoFields.Messages.Interfaces;
    using System;

    [Obsolete("MessageRequierd is deprecated, use MessageRequired instead", true)]
    public class MessageRequierd : IMessage
    {
        public string required { get; set; }
    }
}
