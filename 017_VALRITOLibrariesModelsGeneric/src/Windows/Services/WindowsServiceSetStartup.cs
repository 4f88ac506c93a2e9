/*
 * Startup settings for a Windows service, numbered 0 to 5 by position.
 */
namespace VALRITO.Libraries.Models.Generic.Windows.Services
{
	public enum WindowsServiceSetStartup
    {
        boot,
        system,
        auto,
        demand,
        disabled,
        delayed_auto
    }
}
