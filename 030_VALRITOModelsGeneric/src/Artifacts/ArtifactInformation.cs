/*
 * Pairs an artifact with a liveness flag and its Information details, such as type, version and
 * errors.
 */
using System;

namespace VALRITO.Models.Generic.Artifacts
{
  [Serializable]
  public class ArtifactInformation
  {
    #region Properties

    public Artifact Artifact { get; set; }

    public bool IsAlive { get; set; }

    public Information Information { get; set; }

    #endregion
    #region Constructors

    public ArtifactInformation() { }

    #endregion
  }
}
