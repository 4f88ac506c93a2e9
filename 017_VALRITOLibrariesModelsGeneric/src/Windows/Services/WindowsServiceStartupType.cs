/*
 * Windows service startup types automatic, disabled and manual, numbered 0 to 2.
 */
namespace VALRITO.Libraries.Models.Generic.Windows.Services
{
	public enum WindowsServiceStartupType
	{
		Automatic,
		Disabled,
		Manual
	}
}
