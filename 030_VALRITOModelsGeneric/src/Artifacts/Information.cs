/*
 * Describes an artifact by type and version, plus free-form string properties and errors keyed by
 * name; both dictionaries are null until assigned.
 */
using System;
using System.Collections.Generic;

namespace VALRITO.Models.Generic.Artifacts
{
  [Serializable]
  public class Information
  {
    #region Properties

    public ArtifactType Type { get; set; }

    public string Version { get; set; }

    public Dictionary<string, string> Properties { get; set; }

    public Dictionary<string, string> Errors { get; set; }

    #endregion
    #region Constructors

    public Information() { }

    #endregion
  }
}
