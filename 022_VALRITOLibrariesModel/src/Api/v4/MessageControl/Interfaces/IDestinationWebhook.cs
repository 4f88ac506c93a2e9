/*
 * Webhook destination: adds a target URI, kept as a string.
 */
namespace VALRITO.Libraries.Model.Api.v4.MessageControl.Interfaces
{
    public interface IDestinationWebhook : IDestinationBase
    {
        string Uri { get; set; }
    }
}
