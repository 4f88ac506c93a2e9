using System.Collections.Generic;
using System.Linq;
using VALRITO.Libraries.Models.Generic.Artifacts;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Models.Generic.Artifacts.Extensions
{
	/// <summary>
	/// Class ArtifactExtension.
	/// </summary>
	public static class ArtifactExtension
	{
		/// <summary>
		/// Gets the artifact from json string.
		/// </summary>
        /// <param name="jsonValue">The json value.</param>
		/// <param name="artifactName">Name of the artifact.</param>
		/// <returns>Artifact.</returns>
		public static Artifact GetArtifactFromJsonString(this string jsonValue, string artifactName)
        {
            // The lookup is case-sensitive, unlike the replace below, which ignores case. A null
            // or "null" JSON throws.
            return JsonConvert.DeserializeObject<List<Artifact>>(jsonValue).Where(a => a.Name == artifactName).FirstOrDefault<Artifact>();
        }

        /// <summary>
        /// Sets the artifact to json string.
        /// </summary>
        /// <param name="jsonValue">The json value.</param>
        /// <param name="artifact">The artifact.</param>
        public static string SetArtifactToJsonString(this string jsonValue, Artifact artifact)
        {
            //Trim current artifact
            List<Artifact> tmpList = JsonConvert.DeserializeObject<List<Artifact>>(jsonValue).Where(a => string.Compare(a.Name, artifact.Name, true) != 0).ToList();

            //Add New
            tmpList.Add(artifact);

            //serialize
            jsonValue = JsonConvert.SerializeObject(tmpList);

            // Returns the new JSON; the caller must store it, since strings are immutable.
            return jsonValue;
        }
    }
}
