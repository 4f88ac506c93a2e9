using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace VALRITO.Models.Generic.Artifacts.Extensions
{
  public static class ArtifactExtension
  {
    /// <summary>
    /// Get an Artifact from jsonValue
    /// </summary>
    /// <param name="jsonValue">The value to be "converted".</param>
    /// <param name="artifactName">Artifact name</param>
    /// <example>["jsonValue" text].GetArtifactFromJsonString(ArtifactName.Gallerel)</example>
    public static VALRITO.Models.Generic.Artifacts.Artifact GetArtifactFromJsonString(this string jsonValue, string artifactName)
    {
      // Parses the full JSON array on each call. The match is exact and case-sensitive, returning
      // null when nothing matches.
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
      // Any entry whose name equals the new one ignoring case is removed, then the artifact is
      // appended at the end.
      var artifacts = JsonConvert.DeserializeObject<List<Artifact>>(jsonValue).Where(a => string.Compare((string)a.Name, (string)artifact.Name, true) != 0).ToList();
      artifacts.Add(artifact);
      jsonValue = JsonConvert.SerializeObject(artifacts);

      return jsonValue;
    }
  }
}
