/*
 * Kinds of artifact: Windows service, web application or database, numbered 0 to 2.
 */
using System;

namespace VALRITO.Models.Generic.Artifacts
{
  [Serializable]
  public enum ArtifactType
  {
    WindowsService,
    WebApplication,
    Database
  }
}
