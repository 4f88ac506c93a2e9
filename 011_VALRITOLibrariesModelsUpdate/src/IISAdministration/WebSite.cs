namespace VALRITO.Libraries.Models.Update.IISAdministration
{
  using System;

  /// <summary>
  /// State is an ObjectState whose default 0 is Starting, not Unknown.
  /// </summary>
  [Serializable]
  public class WebSite
  {
    /// <summary>
    /// Gets or sets the identifier.
    /// </summary>
    /// <value>The identifier.</value>
    public long Id { get; set; }
    /// <summary>
    /// Gets or sets the name.
    /// </summary>
    /// <value>The name.</value>
    public string Name { get; set; }
    /// <summary>
    /// Gets or sets a value indicating whether [server automatic start].
    /// </summary>
    /// <value><c>true</c> if [server automatic start]; otherwise, <c>false</c>.</value>
    public bool ServerAutoStart { get; set; }
    /// <summary>
    /// Gets or sets the state.
    /// </summary>
    /// <value>The state.</value>
    public ObjectState State { get; set; }
    /// <summary>
    /// Gets or sets the server.
    /// </summary>
    /// <value>The server.</value>
    public string Server { get; set; }
    /// <summary>
    /// Gets or sets the number of applications.
    /// </summary>
    /// <value>The number of applications.</value>
    public int NumberOfApplications { get; set; }
  }
}
