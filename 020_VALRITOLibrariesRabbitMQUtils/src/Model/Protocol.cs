/*
 * Gives fixed lowercase protocol names, clustering, http and amqp, through static read-only
 * properties.
 */
namespace VALRITO.Libraries.RabbitMQ.Utils.Model
{
    public static class Protocol
    {
        public static string Cluster { get { return "clustering"; } }
        public static string HTTP { get { return "http"; } }
        public static string AMQP { get { return "amqp"; } }
    }
}
