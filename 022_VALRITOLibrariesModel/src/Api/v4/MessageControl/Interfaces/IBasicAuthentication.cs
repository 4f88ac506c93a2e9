/*
 * Contract for basic authentication settings: an enable flag plus username and password.
 */
namespace VALRITO.Libraries.Model.Api.v4.MessageControl.Interfaces
{
    public interface IBasicAuthentication
    {
        bool EnabledBasicAuthentication { get; set; }
        string Username { get; set; }
        string Password { get; set; }
    }
}
