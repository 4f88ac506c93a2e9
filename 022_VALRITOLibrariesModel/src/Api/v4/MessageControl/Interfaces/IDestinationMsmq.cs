/*
 * MSMQ destination adding a destination name, a label and a transactional flag.
 */
namespace VALRITO.Libraries.Model.Api.v4.MessageControl.Interfaces
{
    public interface IDestinationMsmq : IDestinationBase
    {
        string Label { get; set; }
        string Destination { get; set; }
        bool Transactional { get; set; }
    }
}
