namespace VALRITO.Libraries.Models.Update.DatabaseServer
{
  /// <summary>
  /// Class TestConnection.
  /// </summary>
  public class TestConnection
  {
    /// <summary>
    /// Gets or sets a value indicating whether this instance is valid.
    /// </summary>
    /// <value><c>true</c> if this instance is valid; otherwise, <c>false</c>.</value>
    public bool IsValid { get; set; }
    /// <summary>
    /// Gets or sets a value indicating whether this instance is availability group.
    /// </summary>
    /// <value><c>true</c> if this instance is availability group; otherwise, <c>false</c>.</value>
    public bool IsAvailabilityGroup { get; set; }
    /// <summary>
    /// Gets or sets the name of the availability group.
    /// </summary>
    /// <value>The name of the availability group.</value>
    public string AvailabilityGroupName { get; set; }
    /// <summary>
    /// Gets or sets the backup path.
    /// </summary>
    /// <value>The backup path.</value>
    public string BackupPath { get; set; }
    /// <summary>
    /// Gets or sets a value indicating whether [seeding mode fully automatic].
    /// </summary>
    /// <value><c>true</c> if [seeding mode fully automatic]; otherwise, <c>false</c>.</value>
    public bool SeedingModeFullyAutomatic { get; set; }
  }
}
