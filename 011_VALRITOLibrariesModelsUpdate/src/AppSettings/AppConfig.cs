namespace VALRITO.Libraries.Models.Update.AppSettings
{
  using System;
  using System.Collections.Generic;

  [Serializable]
  public class AppConfig
  {
    public AppConfig()
    {
      // AppSettings and Identity are not created here and may be null.
      this.ConnectionStrings = new List<ConnectionString>();
      this.EndPoints = new List<EndPoint>();
    }
    #region Properties

    /// <summary>
    /// Gets or sets the filename.
    /// </summary>
    public string Filename { get; set; }

    /// <summary>
    /// Gets or sets the connection strings.
    /// </summary>
    /// <value>
    /// The connection strings.
    /// </value>
    public List<ConnectionString> ConnectionStrings { get; set; }

    /// <summary>
    /// The endpoint items to write into the service model section.
    /// </summary>
    public List<EndPoint> EndPoints { get; set; }

    /// <summary>
    /// Gets or sets the application settings.
    /// </summary>
    /// <value>
    /// The application settings.
    /// </value>
    public List<Add> AppSettings { get; set; }

    /// <summary>
    /// Gets or sets the identity.
    /// </summary>
    /// <value>
    /// The identity.
    /// </value>
    public Identity Identity { get; set; }

    #endregion
  }
}
