namespace VALRITO.Libraries.Models.Update.Types
{
  using System;

  using VALRITO.Libraries.Models.Update.AppSettings;
  using VALRITO.Libraries.Models.Update.Types.Abstract;
  using VALRITO.Libraries.Models.Update.IISAdministration;

  /// <summary>
  /// Class WebApplication. (Microsoft IIS WEb Applications).
  /// Implements the <see cref="VALRITO.Libraries.Models.Update.Types.Abstract.BaseType" />
  /// </summary>
  /// <seealso cref="VALRITO.Libraries.Models.Update.Types.Abstract.BaseType" />
  [Serializable]
  public class WebApplication : BaseType
  {
    /// <summary>
    /// Gets or sets the server.
    /// </summary>
    /// <value>The server.</value>
    public string Server { get; set; }
    /// <summary>
    /// Gets or sets the path.
    /// </summary>
    /// <value>The path.</value>
    public string Path { get; set; }

    /// <summary>
    /// Gets or sets the folder.
    /// </summary>
    /// <value>The folder.</value>
    public string Folder { get; set; }
    /// <summary>
    /// Gets or sets the website.
    /// </summary>
    /// <value>The website.</value>
    public WebSite WebSite { get; set; }
    /// <summary>
    /// Gets or sets the virtual path.
    /// </summary>
    /// <value>The virtual path.</value>
    public string VirtualPath { get; set; }
    /// <summary>
    /// Gets or sets the impersonation account.
    /// </summary>
    /// <value>The impersonation account.</value>
    public Account ImpersonationAccount { get; set; }
    /// <summary>
    /// Gets or sets the database.
    /// </summary>
    /// <value>The database.</value>
    public Database Database { get; set; }
    /// <summary>
    /// Gets or sets the web config.
    /// </summary>
    /// <value>The web config.</value>
    public AppConfig WebConfig { get; set; }
    /// <summary>
    /// Gets or sets the application pool.
    /// </summary>
    /// <value>The application pool.</value>
    public ApplicationPool ApplicationPool { get; set; }
    /// <summary>
    /// Name of the backup file.
    /// </summary>
    public string BackupFileUniqueName { get; set; }
  }
}
