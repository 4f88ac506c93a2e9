namespace VALRITO.Libraries.Models.Update
{
  /// <summary>
  /// Source defaults to false and Target to true, so a new Database still adds
  /// TrustServerCertificate=true.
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
    public bool TargetTrustServerCertificate { get; set; } = true;
  }
}
