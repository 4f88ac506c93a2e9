/*
 * File destination: adds just a path to encoding and body.
 */
namespace VALRITO.Libraries.Model.Api.v4.MessageControl.Interfaces
{
    public interface IDestinationFile : IDestinationBase
    {
        string Path { get; set; }
    }
}
