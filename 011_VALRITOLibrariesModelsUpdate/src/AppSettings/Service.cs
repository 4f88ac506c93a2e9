/*
 * Configuration setting with a private constructor and a private endpoint list, which starts empty
 * on construction.
 */
namespace VALRITO.Libraries.Models.Update.AppSettings
{
  using System;
  using System.Collections.Generic;

  [Serializable]
  public class Service : AppSetting
  {
    private Service()
    {
      this.EndPoints = new List<EndPoint>();
    }

    #region Properties

    private List<EndPoint> EndPoints { get; set; }

    #endregion
  }
}
