/*
 * Describes a service endpoint by name and address; the constructor points XmlPath at
 * system.serviceModel service endpoints.
 */
namespace VALRITO.Libraries.Models.Update.AppSettings
{
  using System;

  [Serializable]
  public class EndPoint : AppSetting
  {
    public EndPoint()
    {
      this.XmlPath = "//system.serviceModel/services/service/endpoint";
    }
    public string Name { get; set; }
    public string Address { get; set; }
  }
}
