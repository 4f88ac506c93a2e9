namespace VALRITO.Libraries.Models.Update.AppSettings
{
  using System;

  [Serializable]
  public class Identity : AppSetting
  {
    /// <summary>
    /// Same XmlPath as IdentityRaw; this one holds the separate flags and the account.
    /// </summary>
    public Identity()
    {
      this.XmlPath = "//configuration/system.web/identity";
    }

    #region Properties

    /// <summary>
    /// Gets or sets a value indicating whether encrypt.
    /// </summary>
    /// <value>
    /// true if encrypt, false if not.
    /// </value>
    public bool Encrypt { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the windows authentication.
    /// </summary>
    /// <value>
    /// true if windows authentication, false if not.
    /// </value>
    public bool WindowsAuthentication { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the anonymous authentication.
    /// </summary>
    /// <value>
    /// true if anonymous authentication, false if not.
    /// </value>
    public bool AnonymousAuthentication { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is impersonate.
    /// </summary>
    /// <value>
    /// true if impersonate, false if not.
    /// </value>
    public bool Impersonate { get; set; }

    /// <summary>
    /// Gets or sets the account.
    /// </summary>
    /// <value>
    /// The account.
    /// </value>
    public Account Account { get; set; }

    #endregion
  }
}
