/*
 * Windows service start types from boot (0) to delayed_auto (5), named in lowercase.
 */
namespace VALRITO.Models.Generic.Windows.Services
{
  public enum WindowsServiceSetStartup
  {
    boot = 0,

    system,

    auto,

    demand,

    disabled,

    delayed_auto
  }
}
