namespace VALRITO.Libraries.Models.Update.IISAdministration
{
  using System;

  /// <summary>
  /// Settings for an IIS application pool, applied on the given server under Account.
  /// </summary>
  [Serializable]
  public class ApplicationPool
  {
    /// <summary>
    /// Gets or sets the pool name.
    /// </summary>
    /// <value>The pool name.</value>
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets the server.
    /// </summary>
    /// <value>The server.</value>
    public string Server { get; set; }
    /// <summary>
    /// Gets or sets a value indicating whether [32 bit application on win64].
    /// </summary>
    /// <value><c>true</c> if [enable32 bit application on win64]; otherwise, <c>false</c>.</value>
    public bool Enable32BitAppOnWin64 { get; set; }
    /// <summary>
    /// Gets or sets the managed runtime version.
    /// </summary>
    /// <value>The managed runtime version.</value>
    public string ManagedRuntimeVersion { get; set; }
    /// <summary>
    /// Gets or sets the managed pipeline mode.
    /// </summary>
    /// <value>The managed pipeline mode.</value>
    public ManagedPipelineMode ManagedPipelineMode { get; set; }
    /// <summary>
    /// Gets or sets the account.
    /// </summary>
    /// <value>The account.</value>
    public Account Account { get; set; }
  }
}
