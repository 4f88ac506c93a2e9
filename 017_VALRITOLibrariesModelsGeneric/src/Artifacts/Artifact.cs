using System;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Models.Generic.Artifacts
{
	/// <summary>
	/// Class Artifact.
	/// </summary>
	[Serializable]
	public class Artifact
	{
		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>The name.</value>
		public ArtifactName Name { get; set; }
		/// <summary>
		/// Gets or sets the URI.
		/// </summary>
		/// <value>The URI.</value>
		public string Uri { get; set; }
		/// <summary>
		/// Gets or sets the X API key.
		/// </summary>
		/// <value>The X API key.</value>
		public ApiKey XApiKey { get; set; }
	}
}
