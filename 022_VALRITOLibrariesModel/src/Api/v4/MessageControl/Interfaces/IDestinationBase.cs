/*
 * Common to the four destination contracts: message encoding and body bytes.
 */
using VALRITO.Libraries.Model.Config;

namespace VALRITO.Libraries.Model.Api.v4.MessageControl.Interfaces
{
    public interface IDestinationBase
    {
        MessageEncoding MessageEncoding { get; set; }
        byte[] Body { get; set; }
    }
}
