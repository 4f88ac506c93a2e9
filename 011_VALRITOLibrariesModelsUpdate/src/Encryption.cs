namespace VALRITO.Libraries.Models.Update
{
  /// <summary>
  /// Both flags default to true, so a new Database asks for an encrypted connection unless one is
  /// switched off.
  /// </summary>
  public class Encryption
  {
    /// <summary>
    /// true if the connection should be encrypted, otherwise false.
    /// </summary>
    public bool SourceEncryptConnection { get; set; } = true;

    /// <summary>
    /// true if the connection should be encrypted, otherwise false.
    /// </summary>
    public bool TargetEncryptConnection { get; set; } = true;
  }
}
