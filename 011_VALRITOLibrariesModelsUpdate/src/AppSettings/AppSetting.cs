/*
 * Shared base for config-file settings: an XmlPath locating the element and the SettingsAction to
 * apply.
 */
namespace VALRITO.Libraries.Models.Update.AppSettings
{
  using System;
  using Interface;

  [Serializable]
  public abstract class AppSetting : IAppSetting
  {
    #region Properties

    public string XmlPath { get; set; }
    public SettingsAction Action { get; set; }

    #endregion
  }
}
