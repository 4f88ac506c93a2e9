/*
 * Public description of one listening endpoint: its node, protocol name and port.
 */
using System;

namespace VALRITO.Libraries.RabbitMQ.Utils.Model
{
    [Serializable]
    public class Listener
    {
        public string Node { get; set; }
        public string Protocol { get; set; }
        public int Port { get; set; }
    }
}
