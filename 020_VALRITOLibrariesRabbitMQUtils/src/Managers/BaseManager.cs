/*
 * Base for managers that keep one shared connection manager, set in the constructor and used by
 * subclasses for HTTP calls.
 */
namespace VALRITO.Libraries.RabbitMQ.Utils.Managers
{
    public abstract class BaseManager
    {
        protected RabbitMQConnectionManager RabbitMQConnectionManager;

        public BaseManager(ref RabbitMQConnectionManager RabbitMQConnectionManager)
        {
            this.RabbitMQConnectionManager = RabbitMQConnectionManager;
        }
    }
}
