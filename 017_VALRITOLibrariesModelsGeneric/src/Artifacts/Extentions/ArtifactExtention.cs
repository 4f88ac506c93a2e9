/*
 * Looks up or replaces an Artifact by name inside a JSON array string via Newtonsoft.Json; the
 * obsolete-as-error attribute makes any use fail to compile.
 */
namespace VALRITO.Libraries.Models.Generic.Artifacts.Extentions
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Newtonsoft.Json;

    [Obsolete("Use VALRITO.Libraries.Models.Generic.Artifacts.Extensions.ArtifactExtension instead", true)]
    public static class ArtifactExtention
    {
        public static Artifact GetArtifactFromJsonString(this string jsonValue, string artifactName)
        {
            // Name match is exact and case-sensitive; yields null when no artifact matches.
            return JsonConvert
                .DeserializeObject<List<Artifact>>(jsonValue)
                .Where(a => a.Name == artifactName)
                .FirstOrDefault();
        }

        public static string SetArtifactToJsonString(this string jsonValue, Artifact artifact)
        {
            // Removes every case-insensitive name match, then appends the new artifact last, so it
            // replaces rather than duplicates.
            var artifacts = JsonConvert
                .DeserializeObject<List<Artifact>>(jsonValue)
                .Where(a => string.Compare(a.Name, artifact.Name, true) != 0)
                .ToList();

            artifacts.Add(artifact);
            jsonValue = JsonConvert.SerializeObject(artifacts);
            return jsonValue;
        }
    }
}
