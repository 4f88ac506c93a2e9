using System;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Models.Generic.Artifacts
{
	/// <summary>
	/// Class ArtifactInformation.
	/// </summary>
	[Serializable]
	public class ArtifactInformation
	{
		/// <summary>
		/// Gets or sets the artifact.
		/// </summary>
		/// <value>The artifact.</value>
		public Artifact Artifact { get; set; }
		/// <summary>
		/// Gets or sets a value indicating whether this instance is alive.
		/// </summary>
		/// <value><c>true</c> if this instance is alive; otherwise, <c>false</c>.</value>
		public bool IsAlive { get; set; }
		/// <summary>
		/// Gets or sets the information.
		/// </summary>
		/// <value>The information.</value>
		public Information Information { get; set; }
	}
}
