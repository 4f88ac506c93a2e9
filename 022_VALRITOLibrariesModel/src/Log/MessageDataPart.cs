using System;

namespace VALRITO.Libraries.Model.Log
{
    /// <summary>
    /// Points at the stored body of a logged message by its message guid.
    /// </summary>
    [Serializable]
    public class MessageDataPart
    {
        public MessageDataPart(Guid messageId)
        {
            MessageId = messageId;
        }

        public Guid MessageId { get; set; }
    }
}
