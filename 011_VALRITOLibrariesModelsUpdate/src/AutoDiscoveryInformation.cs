namespace VALRITO.Libraries.Models.Update
{
  using System;
  using System.Collections.Generic;

  /// <summary>
  /// Not marked Serializable, unlike most models here, so binary serialization will reject it.
  /// </summary>
  public class AutoDiscoveryInformation
  {
    /// <summary>
    /// Gets or sets the machine name.
    /// </summary>
    public string MachineName { get; set; }
    /// <summary>
    /// Put the UTC time on Server instance.
    /// </summary>
    public DateTime UtcNow { get; set; }
    /// <summary>
    /// Gets or sets the locations.
    /// </summary>
    public List<AutoDiscoveryInformationLocation> Locations { get; set; }
  }

  /// <summary>
  /// ConnectionType is a plain int with no enum; its meaning is set by whoever fills it.
  /// </summary>
  public class AutoDiscoveryInformationLocation
  {
    /// <summary>
    /// Gets or sets the URI.
    /// </summary>
    /// <value>
    /// The URI.
    /// </value>
    public string Uri { get; set; }
    /// <summary>
    /// Gets or sets the type of the connection.
    /// </summary>
    /// <value>
    /// The type of the connection.
    /// </value>
    public int ConnectionType { get; set; }
  }
}
