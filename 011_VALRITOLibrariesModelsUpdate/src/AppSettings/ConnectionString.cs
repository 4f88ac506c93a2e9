namespace VALRITO.Libraries.Models.Update.AppSettings
{
  using System;

  [Serializable]
  public class ConnectionString : AppSetting
  {
    public ConnectionString()
    {
      // Selects connectionStrings add nodes in the config file.
      this.XmlPath = "//configuration/connectionStrings/add";
    }

    #region Properties

    /// <summary>
    /// Gets or sets the name.
    /// </summary>
    /// <value>
    /// The name.
    /// </value>
    public String Name { get; set; }

    /// <summary>
    /// Gets or sets the connection string.
    /// </summary>
    /// <value>
    /// The connection string.
    /// </value>
    public String Value { get; set; }

    /// <summary>
    /// Gets or sets the name of the provider.
    /// </summary>
    /// <value>
    /// The name of the provider.
    /// </value>
    public String ProviderName { get; set; }

    #endregion
  }
}
