/*
 * Holds the system.web identity element as an unparsed XmlNode instead of typed fields.
 */
namespace VALRITO.Libraries.Models.Update.AppSettings
{
  using System;
  using System.Xml;

  [Serializable]
  public class IdentityRaw : AppSetting
  {
    public IdentityRaw()
    {
      this.XmlPath = "//configuration/system.web/identity";
    }
    public XmlNode XmlNode { get; set; }
  }
}
