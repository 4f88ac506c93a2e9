using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace VALRITO.Models.Generic.Artifacts.Extentions
{
  /// <summary>
  /// Deprecated, use VALRITO.Models.Generic.Artifacts.Extensions.ArtifactExtension instead
  /// </summary>
  [Obsolete("Use VALRITO.Models.Generic.Artifacts.Extensions.ArtifactExtension instead", true)]
  public static class ArtifactExtention
  {
    /// <summary>
    /// Get an Artifact from jsonValue
    /// </summary>
    /// <param name="jsonValue">The value to be "converted".</param>
    /// <param name="artifactName">Artifact name</param>
    /// <example>["jsonValue" text].GetArtifactFromJsonString(ArtifactName.Gallerel)</example>
    public static VALRITO.Models.Generic.Artifacts.Artifact GetArtifactFromJsonString(this string jsonValue, string artifactName)
    {
      // Parses the whole JSON array on every call. The match is case-sensitive, and the result is
      // null when absent.
      return JsonConvert.DeserializeObject<List<Artifact>>(jsonValue).Where(a => (string)a.Name == artifactName).FirstOrDefault();
    }

    /// <summary>
    /// Set Artifact to Json string.
    /// </summary>
    /// <param name="jsonValue">The current Json string.</param>
    /// <param name="artifact">The Artifact object to be set</param>
    /// <example>["jsonValue" text].SetArtifactToJsonString(artifact object</example>
    public static string SetArtifactToJsonString(this string jsonValue, Artifact artifact)
    {
      // Removal here ignores case, unlike the lookup, so "Foo" replaces "foo". The new artifact is
      // always appended last, and the result is a fresh JSON string.
      var artifacts = JsonConvert.DeserializeObject<List<Artifact>>(jsonValue).Where(a => string.Compare((string)a.Name, (string)artifact.Name, true) != 0).ToList();
      artifacts.Add(artifact);
      jsonValue = JsonConvert.SerializeObject(artifacts);

      return jsonValue;
    }
  }
}
