using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Models.Generic.Artifacts
{
	/// <summary>
	/// Class ArtifactCollection.
	/// </summary>
	[Serializable]
	public class ArtifactCollection
	{
		/// <summary>
		/// The values
		/// </summary>
		private List<Artifact> _values;

		/// <summary>
		/// Initializes a new instance of the <see cref="ArtifactCollection"/> class.
		/// </summary>
		public ArtifactCollection()
		{
			// Starts empty so lookups before an import return nothing instead of throwing.
			_values = new List<Artifact>();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ArtifactCollection"/> class.
		/// </summary>
		/// <param name="jsonString">The json string.</param>
		public ArtifactCollection(string jsonString)
		{
			// The JSON argument is not parsed here; the collection starts empty.
			_values = new List<Artifact>();
		}

		/// <summary>
		/// Gets all.
		/// </summary>
		/// <returns>List&lt;Artifact&gt;.</returns>
		public List<Artifact> GetAll()
		{
			return _values;
		}

		/// <summary>
		/// Gets the artifact.
		/// </summary>
		/// <param name="artifactName">Name of the artifact.</param>
		/// <returns>Artifact.</returns>
		public Artifact GetArtifact(string artifactName)
		{
			// Comparison uses the string conversion, so it is case-sensitive; the first match
			// wins.
			return _values.Where(a => a.Name == artifactName).FirstOrDefault<Artifact>();
		}

		/// <summary>
		/// Sets the artifact.
		/// </summary>
		/// <param name="artifact">The artifact.</param>
		public void SetArtifact(Artifact artifact)
		{
			// Removes any case-sensitive same-name entry before appending, so each name appears
			// once and the replaced artifact moves to the end.
			List<Artifact> tmpList = _values.Where(a => string.Compare(a.Name, artifact.Name, false) != 0).ToList();
			tmpList.Add(artifact);
			_values = tmpList;
		}

		/// <summary>
		/// Imports the artifacts.
		/// </summary>
		/// <param name="jsonString">The json string.</param>
		public void ImportArtifacts(string jsonString)
		{
			// Replaces the whole list; the JSON text "null" leaves _values null and later calls
			// throw.
			_values = JsonConvert.DeserializeObject<List<Artifact>>(jsonString);
		}

		/// <summary>
		/// Exports the artifacts.
		/// </summary>
		public string ExportArtifacts()
		{
			return JsonConvert.SerializeObject(_values);
		}
	}
}
