/*
 * Adds a Windows service controller status to the generic artifact information model.
 */
namespace VALRITO.Libraries.Models.Update.Artifacts
{
  using System;
  using System.ServiceProcess;
  using VALRITO.Libraries.Models.Generic.Artifacts;

  [Serializable]
  public class ExtendedArtifactInformation : ArtifactInformation
  {
    public ServiceControllerStatus ServiceStatus { get; set; }
  }
}
