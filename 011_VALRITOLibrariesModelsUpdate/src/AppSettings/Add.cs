/*
 * Models one appSettings key/value entry; the constructor presets XmlPath to the appSettings add
 * elements.
 */
namespace VALRITO.Libraries.Models.Update.AppSettings
{
  using System;

  [Serializable]
  public class Add : AppSetting
  {
    public Add()
    {
      this.XmlPath = "//configuration/appSettings/add";
    }

    public string Key { get; set; }

    public string Value { get; set; }
  }
}
