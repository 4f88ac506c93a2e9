/*
 * Names an artifact and carries its Uri string and XApiKey; it is marked serializable.
 */
using System;

namespace VALRITO.Models.Generic.Artifacts
{
  [Serializable]
  public class Artifact
  {
    #region Properties

    public ArtifactName Name { get; set; }

    public string Uri { get; set; }

    public ApiKey XApiKey { get; set; }

    #endregion
    #region Constructors

    public Artifact() { }

    #endregion
  }
}
