using Newtonsoft.Json;

namespace VALRITO.Libraries.Models.Generic.Artifacts
{
	/// <summary>
	/// Class ArtifactQuickConnect.
	/// </summary>
	/// <seealso cref="Artifact" />
	public class ArtifactQuickConnect : Artifact
	{
		/// <summary>
		/// Gets or sets the description.
		/// </summary>
		/// <value>The description.</value>
		public string Description { get; set; }
		/// <summary>
		/// Gets or sets the interval of the polling.
		/// </summary>
		/// <value>The polling interval.</value>
		public int? PollingInterval { get; set; }
	}
}
