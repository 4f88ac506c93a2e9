/*
 * Extends Artifact with a description and an optional polling interval, which is null when unset.
 */
namespace VALRITO.Models.Generic.Artifacts
{
  public class ArtifactQuickConnect : Artifact
  {
    #region Properties

    public string Description { get; set; }

    public int? PollingInterval { get; set; }

    #endregion
  }
}
