namespace VALRITO.Libraries.Models.Update
{
  /// <summary>
  /// Both default to false, so a new Database validates the server certificate unless one is
  /// switched on.
  /// </summary>
  public class TrustServerCertificate
  {
    /// <summary>
    /// true if the trust server certificate should be on, otherwise false.
    /// </summary>
    public bool SourceTrustServerCertificate { get; set; }

    /// <summary>
    /// true if the trust server certificate should be on, otherwise false.
    /// </summary>
    public bool TargetTrustServerCertificate { get; set; }
  }
}
