namespace VALRITO.Libraries.Models.Update.Types
{
  using System;

  using VALRITO.Libraries.Models.Update.AppSettings;
  using VALRITO.Libraries.Models.Update.Types.Abstract;

  /// <summary>
  /// A Windows service to install or update, with its account, files, database and config.
  /// </summary>
  [Serializable]
  public class WindowsService : BaseType
  {
    /// <summary>
    ///  Gets or sets the server.
    /// </summary>
    /// <value>The server.</value>
    public string Server { get; set; }
    /// <summary>
    /// Gets or sets the path.
    /// </summary>
    /// <value>The path.</value>
    public string Path { get; set; }
    /// <summary>
    /// Gets or sets the name of the service.
    /// </summary>
    /// <value>The name of the service.</value>
    public string ServiceName { get; set; }

    /// <summary>
    /// Gets or sets the service account.
    /// </summary>
    /// <value>The service account.</value>
    public Account ServiceAccount { get; set; }

    /// <summary>
    /// Gets or sets the database.
    /// </summary>
    /// <value>The database.</value>
    public Database Database { get; set; }
    /// <summary>
    /// Gets or sets the folder.
    /// </summary>
    /// <value>The folder.</value>
    public string Folder { get; set; }
    /// <summary>
    /// Gets or sets the executable.
    /// </summary>
    /// <value>The executable.</value>
    public string Executable { get; set; }
    /// <summary>
    /// Passed to the executable as it stands; nothing here checks it.
    /// </summary>
    public string ExecutableArguments { get; set; }
    /// <summary>
    /// Gets or sets the application configuration.
    /// </summary>
    /// <value>The application configuration.</value>
    public AppConfig AppConfig { get; set; }

    /// <summary>
    /// Name of the backup file.
    /// </summary>
    public string BackupFileUniqueName { get; set; }
  }
}
