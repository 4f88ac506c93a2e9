/*
 * Contract exposing just the action to take on a setting.
 */
namespace VALRITO.Libraries.Models.Update.AppSettings.Interface
{
  public interface IAppSetting
  {
    SettingsAction Action { get; set; }
  }
}
