/*
 * Serializable result of an action: a success flag plus a message text.
 */
using System;

namespace VALRITO.Libraries.Service.Models
{
    [Serializable]
    public class ExecutedActionMessage
    {
        public bool StatusOk { get; set; }

        public string Message { get; set; }

        public ExecutedActionMessage() { }
    }
}
