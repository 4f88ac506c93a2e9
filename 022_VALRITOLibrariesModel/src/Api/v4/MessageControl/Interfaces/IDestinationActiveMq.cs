/*
 * ActiveMQ target adding connection string, destination and its kind to encoding and body.
 */
namespace VALRITO.Libraries.Model.Api.v4.MessageControl.Interfaces
{
    public interface IDestinationActiveMq : IDestinationBase
    {
        string ConnectionString { get; set; }
        string Destination { get; set; }
        ActiveMqDestinationType DestinationType { get; set; }
    }
}
